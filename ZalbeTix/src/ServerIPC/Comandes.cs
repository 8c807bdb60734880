/*
 * Parses and runs the text commands that arrive over the named pipe. A command is a set of fields
 * joined by '|', and the first field is an integer code. processarComanda logs each command,
 * masking the configuration command, and dispatches it to the handler for its code. The
 * configuration command (0) sets the manager path, language and Jalrotor instance that the scanner
 * and open-file handlers rely on, so it has to come first. Most other fields arrive Base64-encoded
 * and are decoded here. Any exception, including one from too few fields, is logged by
 * processarComanda's catch.
 */
using System;
using BridaRel;
using ZalbeTix.Utils;
using ZalbeTix.Classes;

namespace ZalbeTix.ServerIPC
{
    class Comandes
    {
        public Comandes()
        {
        }

        public void processarComanda(string textRebut)
        {
            try
            {
                string[] comandaRebuda = textRebut.Split('|');

                //la comanda de configurar porta la clau en pla i no s'ha d'escriure al log
                string textLog = comandaRebuda[0].Trim() == "0" ? "0|***" : textRebut;

                System.Diagnostics.Debug.Print("HE REBUT COMANDA: " + textLog);

                Funcions.escriureLog("(processarComanda) Comanda: " + textLog);

                if (comandaRebuda.Length > 0)
                {
                    // A non-numeric code makes Convert.ToInt32 throw, and the catch below logs it.
                    // Unknown numbers fall to default.
                    switch (Convert.ToInt32(comandaRebuda[0]))
                    {
                        //configurar
                        case 0:
                            inicialitzar(comandaRebuda);
                            break;
                        //pujarFitxers
                        case 1:
                            pujarFitxers(comandaRebuda);
                            break;
                        //pujarCarpeta
                        case 2:
                            pujarCarpeta(comandaRebuda);
                            break;
                        //seleccionarFontEscanejar
                        case 3:
                            seleccionarFontEscaner();
                            break;
                        //escanejarDocument
                        case 4:
                            escanejar(comandaRebuda);
                            break;
                        case 5:
                            afegirFitxerObert(comandaRebuda);
                            break;
                        case 6:
                            // Code 6 confirms receipt by showing a PONG message box.
                            System.Windows.Forms.MessageBox.Show("PONG");
                            break;
                        default:
                            Funcions.escriureLog("COMANDA ERRONEA 1: " + textRebut);
                            break;
                    }
                }
                else
                {
                    Funcions.escriureLog("COMANDA ERRONEA 2: " + textRebut);
                }
            }
            catch (Exception e)
            {
                Funcions.escriureLog("(processarComanda) Excepcio: " + e.Message + " - stack: " + e.StackTrace + " - " + e.Source + " - " + e.Data + " - " + e.InnerException);
            }
        }

        /// <summary>
        /// Expects at least five fields: code, plain key, collaborating application, manager path
        /// and language. Shorter input only prints a debug line. The key is stored as its MD5 hash,
        /// mapped to the application name after AES encryption and Base64 encoding, and a key
        /// already present keeps its first value. Every accepted call resets the path and language,
        /// reloads translations and replaces Constants.instanciaJalrotor with a new instance whose
        /// scanner is initialized.
        /// </summary>
        public void inicialitzar(string[] p)
        {
            if (p.Length >= 5)
            {
                string clauPlana = p[1];
                string aplicacioColaboradora = p[2];
                string RutaManager = p[3];
                string Idioma = p[4];

                clauPlana = Funcions.calcularHashMD5(clauPlana);
                CryptoAES aesCrypt = new CryptoAES();

                aplicacioColaboradora = aesCrypt.Encrypt(aplicacioColaboradora);
                aplicacioColaboradora = Funcions.Base64Encode(aplicacioColaboradora);

                if (!Constants.clausJalroTor.ContainsKey(clauPlana))
                {
                    Constants.clausJalroTor.Add(clauPlana, aplicacioColaboradora);
                }

                Constants.rutaManager = RutaManager;
                Constants.idioma = Idioma;

                Traduccions.carregarTraduccions(Constants.rutaManager, Constants.idioma);

                Constants.instanciaJalrotor = new Jalrotor();
                Constants.instanciaJalrotor.inicialitzarEscaner();
            }
            else
            {
                System.Diagnostics.Debug.Print("ERROR AL REBRE COMANDA CONFIGURAR");
            }
        }

        /// <summary>
        /// Field layout: [1] Base64 key, [2] md5 as sent, [3] Base64 seller name, [4] integer
        /// seller code, [5] Base64 list of paths separated by ';'. A decoded field 5 of
        /// "a.pdf;b.pdf" yields two paths. With fewer than six fields this throws, and
        /// processarComanda logs it.
        /// </summary>
        public void pujarFitxers(string[] p)         
        {
            string clau = Funcions.Base64Decode(p[1]);
            string md5 = p[2];
            string nomVenedor = Funcions.Base64Decode(p[3]);
            int codiVenedor = Convert.ToInt32(p[4]);
            string[] fitxers = (Funcions.Base64Decode(p[5])).Split(';');

            Funcions.escriureLog("(pujarFitxers) Params: " + clau + " - " + md5 + " - " + nomVenedor + " - " + codiVenedor + " - " + Funcions.Base64Decode(p[5]));

            Constants.pujadaFitxers.inicialitzacioDrop(fitxers, clau, md5, nomVenedor, codiVenedor);
        }

        /// <summary>
        /// Takes the same fields and makes the same inicialitzacioDrop call as pujarFitxers.
        /// </summary>
        public void pujarCarpeta(string[] p)
        {
            string clau = Funcions.Base64Decode(p[1]);
            string md5 = p[2];
            string nomVenedor = Funcions.Base64Decode(p[3]);
            int codiVenedor = Convert.ToInt32(p[4]);
            string[] fitxers = (Funcions.Base64Decode(p[5])).Split(';');

            Funcions.escriureLog("(pujarCarpeta) Params: " + clau + " - " + md5 + " - " + nomVenedor + " - " + codiVenedor + " - " + Funcions.Base64Decode(p[5]));

            Constants.pujadaFitxers.inicialitzacioDrop(fitxers, clau, md5, nomVenedor, codiVenedor);
        }

        /// <summary>
        /// Relies on Constants.instanciaJalrotor having been created by an earlier configuration
        /// command.
        /// </summary>
        public void seleccionarFontEscaner()
        {
            Funcions.escriureLog("(seleccionarFontEscaner)");

            Constants.instanciaJalrotor.seleccionarFontEscaner();
        }

        /// <summary>
        /// Uses the same first four fields as pujarFitxers, without the path list. The scan runs on
        /// the Jalrotor instance created by the configuration command.
        /// </summary>
        public void escanejar(string[] p)
        {
            string clau = Funcions.Base64Decode(p[1]);
            string md5 = p[2];
            string nomVenedor = Funcions.Base64Decode(p[3]);
            int codiVenedor = Convert.ToInt32(p[4]);

            Funcions.escriureLog("(escanejar) Params: " + clau + " - " + md5 + " - " + nomVenedor + " - " + codiVenedor);

            Constants.instanciaJalrotor.escanejar(clau, md5, nomVenedor, codiVenedor);
        }

        //clau + "|" + md5 + "|" + nomVenedor + "|" + codiVenedor
        public void afegirFitxerObert(string[] p)
        {
            string clau = Funcions.Base64Decode(p[1]);
            string md5 = p[2];
            string nomVenedor = Funcions.Base64Decode(p[3]);
            int codiVenedor = Convert.ToInt32(p[4]);

            Funcions.escriureLog("(afegirFitxerObert) Params: " + clau + " - " + md5 + " - " + nomVenedor + " - " + codiVenedor);

            //ens guardem la informació del fitxer obert

            if(!Constants.instanciaJalrotor.fitxersOberts.ContainsKey(clau))
            {
                FitxerObert fitxerObert = new FitxerObert();
                fitxerObert.rutaJalrotor = clau;
                fitxerObert.md5 = md5;
                fitxerObert.nomVenedor = nomVenedor;
                fitxerObert.codiVenedor = codiVenedor;

                System.Diagnostics.Debug.Print("Afegeixo el fitxer obert del venedor " + nomVenedor + " i codi " + codiVenedor + " i clau " + clau);

                Constants.instanciaJalrotor.fitxersOberts.Add(clau, fitxerObert);
            }
            else
            {
                Constants.instanciaJalrotor.fitxersOberts[clau].nomVenedor = nomVenedor;
                Constants.instanciaJalrotor.fitxersOberts[clau].codiVenedor = codiVenedor;
                Constants.instanciaJalrotor.fitxersOberts[clau].md5 = md5;
            }
        }
    }
}
