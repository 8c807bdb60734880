using System;
using BridaRel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Saraff.Twain;
using ZalbeTix.Notificacions;
using ZalbeTix.Finestres;
using CefSharp.WinForms;
using iTextSharp.text.pdf;
using iTextSharp.text;
using CefSharp;

namespace ZalbeTix.Classes
{
    public class Jalrotor
    {
        #region camps

        private Twain32 _twain;

        // Atributs per a la gestió de la pujada de fitxers gestionats per Jalrotor
        private WebClient clientGuardarFitxer = new WebClient();
        public Dictionary<string, Classes.FitxerObert> fitxersOberts = new Dictionary<string, Classes.FitxerObert>();
        private bool scannerOK = true;
        private float percentatgeActual = 0;

        private string usuariJalrotorEscaneig = "";
        private string nomVenedorEscaneig = "";
        private int codiVenedorEscaneig = 0;
        private string rutaPujarFitxersEscanejats = "";
        private bool _isEnable = false;

        private List<NotificacioGuardarFitxer> notificacionsGuardar = new List<NotificacioGuardarFitxer>();
        private int indexTractarActual = 0;

        #endregion

        /// <summary>
        /// Mètode constructor
        /// </summary>
        public Jalrotor()
        {
            // Si el camp pujadaFitxers de la classe constants és null
            if (Constants.pujadaFitxers == null)
            {
                // Inicialitzem l'objecte
                Constants.pujadaFitxers = new PujadaFitxers(this);
            }
        }

        /// <summary>
        /// Mètode per pujar un fitxer a Jalrotor desde el ChangesMonitor del Sincronitzador
        /// </summary>
        /// <param name="ruta">La ruta on es troba el fitxer</param>
        public void guardarFitxer(string ruta)
        {
            try
            {
                // Fem servir el Objecte FileInfo per obtenir la mida
                FileInfo infoFitxer = new FileInfo(ruta);

                // Inicialitzem la ruta del fitxer temporal a buida per defecte
                string fitxerFinalTractar = "";

                // Si el fitxer existeix
                if (File.Exists(ruta))
                {
                    // Si no és un fitxer ocult, continuem
                    if (!infoFitxer.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        // Obtenim l'extensió del fitxer
                        string extensio = Path.GetExtension(ruta);

                        // Si el fitxer comença amb ~ per ser un fitxer temporal o de backups de Word, no el guardem a Jalrotor
                        // També comprovem que la ruta no sigui una ruta tmp o TMP, que també serien fitxers temporals
                        if (infoFitxer.Name[0] != '~' && infoFitxer.Name[0] != '_' && (infoFitxer.Name.Length < 2 || infoFitxer.Name[1] != '_') && !infoFitxer.Name.Contains('~') && !ruta.Contains('~') && Path.GetExtension(ruta) != ".tmp" && Path.GetExtension(ruta) != ".TMP" && !extensio.Contains(".ow"))
                        {
                            Funcions.escriureLog("(guardarFitxer) El fitxer amb ruta " + ruta + " ha canviat");
                            System.Diagnostics.Debug.Print("El fitxer: " + ruta + " ha canviat");

                            // Per evitar el conflicte dels fitxers bloquejats, no generarem el fitxer temporal amb la funció Path.GetTemp, sinó que modificarem el nom del
                            // fitxer original afegint al seu final una extensió que no puguem tocar: ".owTIMESTAMP
                            bool error = false;
                            do
                            {
                                // Un fitxer esborrat entre intents no es torna a copiar
                                error = false;
                                string timestamp = Funcions.GetTimestamp(DateTime.Now);
                                fitxerFinalTractar = ruta + ".ow" + timestamp;

                                if (File.Exists(ruta))
                                {
                                    try
                                    {
                                        // Copiem el fitxer
                                        File.Copy(ruta, fitxerFinalTractar, true);
                                        error = false;
                                    }
                                    catch (Exception e)
                                    {
                                        // El fitxer està bloquejat: esperem abans de tornar-ho a provar
                                        error = true;
                                        System.Threading.Thread.Sleep(100);
                                    }
                                }
                            } while (error);

                            this.percentatgeActual = 0;

                            System.Diagnostics.Debug.Print("GUARDAR FITXER: " + ruta);
                            NotificacioGuardarFitxer notifGuardar = (NotificacioGuardarFitxer)Constants.instanciaPrincipal.gestorNotificacions.crearNotificacio(1, true);

                            if (this.notificacionsGuardar.Count == 0)
                            {
                                this.indexTractarActual = 0;
                            }
                            else
                            {
                                this.indexTractarActual = notificacionsGuardar.Count;
                            }

                            System.Diagnostics.Debug.Print("Ensenyem guardar fitxer");
                            Funcions.escriureLog("(guardarFitxer) Ensenyem guardar fitxer");
                            Constants.instanciaPrincipal.Invoke(
                                new MethodInvoker(delegate ()
                                {
                                    notifGuardar.Show();
                                })
                            );

                            Action afEvent = () => 
                            { 
                                this.clientGuardarFitxer.CancelAsync();
                            };

                            notifGuardar.setAccioCancelarUn(afEvent);
                            notifGuardar.setAccioTancarTot(afEvent);

                            notifGuardar.rutaOriginal = ruta;
                            notifGuardar.rutaTractar = fitxerFinalTractar;
                            ChromiumWebBrowser wcNotificacioGuardar = notifGuardar.wcNotificacio;
                            wcNotificacioGuardar.FrameLoadEnd += wcNotificacio_FrameLoadEnd;

                            this.notificacionsGuardar.Add(notifGuardar);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Funcions.escriureLog("(guardarFitxer) Excepcio: " + e.Message + " - stack: " + e.StackTrace + " - " + e.Source + " - " + e.Data + " - " + e.InnerException);
            }
        }

        void wcNotificacio_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            ChromiumWebBrowser wb = sender as ChromiumWebBrowser;
            NotificacioGuardarFitxer notificacionGuardar = ((NotificacioGuardarFitxer)wb.Parent);
            this.pujarFitxerGuardar(notificacionGuardar.rutaTractar, notificacionGuardar);            
        }

        /// <summary>
        /// Mètode per pujar un fitxer guardat
        /// </summary>
        /// <param name="fullPath">La ruta al fitxer</param>
        public void pujarFitxerGuardar(string fullPath, NotificacioGuardarFitxer notificacioGuardar)
        {
            try
            {
                Funcions.escriureLog("(pujarFitxerGuardar) Inici");

                // Construim la URL per fer la pujada del fitxer
                string url = Constants.urlApiv3 + @"/" + Constants.pluginAcces + "/pujar&u=" + Funcions.obtenirUsuariJalrotorRutaLocal(fullPath) + "&ps=" + Funcions.obtenirContrasenyaJalrotorRutaLocal(fullPath) + "&nomVenedor=" + Funcions.Base64Encode("") + "&codiVenedor=0";

                // Fem servir la classe URI per obtenir el nom del fitxer
                Uri myUri = new Uri(fullPath);

                // Obtenim el nom del fitxer
                string nomFitxer = Path.GetFileName(myUri.ToString());

                // Guardem la ruta on hem pujat el fitxer a Jalrotor
                string rutaJalrotor = Funcions.obtenirRutaJalrotorRutaLocal(fullPath);

                // Obtenim la ruta sencera de Jalrotor
                string rutaJalrotorSencera = Funcions.obtenirRutaSenceraJalrotorRutaLocal(fullPath);

                // Preparem el nom de les sobrecarregues del client per passar-li la ruta via POST
                NameValueCollection outgoing = new NameValueCollection();

                // El client és el del camp, el que cancel·la la notificació
                clientGuardarFitxer = new WebClient();

                // Configurem els events que saltaran durant la pujada
                clientGuardarFitxer.UploadProgressChanged += new UploadProgressChangedEventHandler(client_UploadProgressChanged);
                clientGuardarFitxer.UploadFileCompleted += new UploadFileCompletedEventHandler(client_UploadFileCompleted);

                // Obtenim la extensió del fitxer que hem obert
                string extensio = Path.GetExtension(myUri.ToString());

                // Si el fitxer no conte l'extensió OW, es que és un fitxer natiu (que no hem tocat)
                if (extensio.Contains(".ow"))
                {
                    // Recuperem el nom del fitxer original
                    nomFitxer = nomFitxer.Substring(0, nomFitxer.Length - 21);
                }

                WebClient clientInfoFitxer = new WebClient();
                string rutaGuardarFitxer = Funcions.Base64Encode(rutaJalrotor + Path.AltDirectorySeparatorChar + nomFitxer);
                string urlGuardarFitxer = Constants.urlApiv3 + @"/" + Constants.pluginAcces + "/obtenirInfoFitxer&u=" + Funcions.obtenirUsuariJalrotorRutaLocal(fullPath) + "&ps=" + Funcions.obtenirContrasenyaJalrotorRutaLocal(fullPath) + "&r=" + rutaGuardarFitxer + "&nomVenedor=" + Funcions.Base64Encode("") + "&codiVenedor=0";
                string fitxerGuardar = clientInfoFitxer.DownloadString(urlGuardarFitxer);

                string[] valors = fitxerGuardar.Split('|');
                int milisegonsCrear = 0;
                int milisegonsModificar = 0;
                int milisegonsModificarRecurs = 0;
                int mida = 0;
                string md5 = "";

                // Si la resposta és correcte i el valor de la mida retornat és superior a 0
                if (valors.Length == 5)
                {
                    Funcions.escriureLog("(pujarFitxerGuardar) El fitxer amb ruta " + rutaGuardarFitxer + " existeix");
                    milisegonsCrear = int.Parse(valors[0]);
                    milisegonsModificar = int.Parse(valors[1]);
                    milisegonsModificarRecurs = int.Parse(valors[2]);
                    mida = int.Parse(valors[3]);
                    md5 = valors[4];
                }
                // Si Jalrotor retorna -1, es que el fitxer no existeix (s'ha eliminat)
                else
                {
                    Funcions.escriureLog("(pujarFitxerGuardar) El fitxer amb ruta " + rutaGuardarFitxer + " no existeix a JalroTor (S'ha renombrat, mogut, esborrat)");

                    // Modifiquem la ruta dins l'atribut d'objecte contingut
                    notificacioGuardar.rutaOriginal = fullPath;
                    this.executarPujadaFitxerGuardar(nomFitxer, clientGuardarFitxer, url, rutaJalrotor, fullPath, fullPath, notificacioGuardar);
                    return;
                }

                // Obtenim la data de creació
                DateTime dataCreacio = File.GetCreationTime(fullPath);

                // Obtenim la data de modificació
                DateTime dataModificacio = File.GetLastWriteTime(fullPath);

                // Obtenim la data d'accés
                DateTime dataAcces = File.GetLastAccessTime(fullPath);

                FileInfo infoFitxer = new FileInfo(fullPath);

                // Si el fitxer conte l'extensió .ow
                if (extensio.Contains(".ow"))
                {
                    dataCreacio = File.GetCreationTime(fullPath.Substring(0, fullPath.Length - 21));
                    dataModificacio = File.GetLastWriteTime(fullPath.Substring(0, fullPath.Length - 21));
                    dataAcces = File.GetLastAccessTime(fullPath.Substring(0, fullPath.Length - 21));
                    infoFitxer = new FileInfo(fullPath.Substring(0, fullPath.Length - 21));
                    rutaJalrotorSencera = rutaJalrotorSencera.Substring(0, rutaJalrotorSencera.Length - 21);
                }

                if (this.fitxersOberts.ContainsKey(rutaJalrotorSencera))
                {
                    Funcions.escriureLog("(pujarFitxerGuardar) El fitxer amb ruta " + rutaJalrotorSencera + " es un fitxer que hem obert");
                    url = Constants.urlApiv3 + @"/" + Constants.pluginAcces + "/pujar&u=" + Funcions.obtenirUsuariJalrotorRutaLocal(fullPath) + "&ps=" + Funcions.obtenirContrasenyaJalrotorRutaLocal(fullPath) + "&nomVenedor=" + Funcions.Base64Encode(fitxersOberts[rutaJalrotorSencera].nomVenedor) + "&codiVenedor=" + fitxersOberts[rutaJalrotorSencera].codiVenedor;
                }
                else
                {
                    Funcions.escriureLog("(pujarFitxerGuardar) El fitxer amb ruta " + rutaJalrotorSencera + " es un fitxer que no hem obert");
                    url = Constants.urlApiv3 + @"/" + Constants.pluginAcces + "/pujar&u=" + Funcions.obtenirUsuariJalrotorRutaLocal(fullPath) + "&ps=" + Funcions.obtenirContrasenyaJalrotorRutaLocal(fullPath) + "&nomVenedor=" + Funcions.Base64Encode("") + "&codiVenedor=0";
                }

                double creacioTimestamp = Funcions.ConvertToTimestamp(dataCreacio);
                double modificacioTimestamp = Funcions.ConvertToTimestamp(dataModificacio);
                double recursTimestamp = Funcions.ConvertToTimestamp(dataAcces);

                int creacio = (int)creacioTimestamp;
                int modificacio = (int)modificacioTimestamp;
                long mida1 = infoFitxer.Length;
                int recurs = (int)recursTimestamp;

                string md5Local = "";

                if (this.fitxersOberts.ContainsKey(rutaJalrotorSencera))
                {
                    md5Local = this.fitxersOberts[rutaJalrotorSencera].md5;
                }
                else
                {
                    md5Local = "";
                }

                string md5Actual = "";
                string fitxerFinalTractar = "";

                Funcions.escriureLog("(pujarFitxerGuardar) Abans de fer copia del fitxer " + rutaJalrotorSencera);
              
                if (!extensio.Contains(".ow"))
                {
                    Funcions.escriureLog("(pujarFitxerGuardar) Es un fitxer que conte la extensio OW");
                    // Per evitar el conflicte dels fitxers bloquejats, no generarem el fitxer temporal amb la funció Path.GetTemp, sinó que modificarem el nom del
                    // fitxer original afegint al seu final una extensió que no puguem tocar: ".owTIMESTAMP
                    bool error = false;
                    do
                    {
                        error = false;
                        string timestamp = Funcions.GetTimestamp(DateTime.Now);
                        string fitxerCopia = fullPath + ".ow" + timestamp;

                        if (File.Exists(fullPath))
                        {
                            try
                            {
                                // Copiem el fitxer
                                File.Copy(fullPath, fitxerCopia, true);
                                error = false;
                            }
                            catch (Exception e)
                            {
                                error = true;
                                System.Threading.Thread.Sleep(100);
                            }
                        }

                    } while (error);

                    Funcions.escriureLog("(pujarFitxerGuardar) He acabat de fer la copia del fitxer " + rutaJalrotorSencera);
                }
                else
                {
                    Funcions.escriureLog("(pujarFitxerGuardar) Es un fitxer que no conte la extensio OW");
                    fitxerFinalTractar = fullPath;
                    md5Actual = Funcions.GetMD5HashFromFile(fullPath).ToLower();
                }


                if (md5Local != md5Actual)
                {
                    System.Diagnostics.Debug.Print("hash local diferent de hash local guardat, " + md5Local + " -> " + md5);

                    // Si el hash local no coincideix amb el hash local guardat, es que el remot ha modificat el fitxer i ens avisen abans de fer la sobreescriptura
                    if (md5Local != md5)
                    {
                        Funcions.escriureLog("(pujarFitxerGuardar) El fitxer amb ruta " + rutaJalrotorSencera + " ha canviat des de que l'hem pujat");
                        Constants.instanciaPrincipal.Invoke(
                                new MethodInvoker(delegate ()
                                {
                                    ConfirmacioGuardarFitxer confirmacioGuardarFitxer = new ConfirmacioGuardarFitxer();
                                    DialogResult resultConfirmacio = confirmacioGuardarFitxer.ShowDialog();
                                    confirmacioGuardarFitxer.BringToFront();
                                    confirmacioGuardarFitxer.Focus();

                                    // Si es fa click al boto guardar
                                    if (resultConfirmacio == DialogResult.OK)
                                    {
                                        // Tanquem la notificacio
                                        confirmacioGuardarFitxer.Close();

                                        switch (confirmacioGuardarFitxer.ValorRetorn)
                                        {
                                            //Guardant amb versionat
                                            case 1:
                                                // Modifiquem la ruta dins l'atribut d'objecte contingut
                                                notificacioGuardar.rutaOriginal = fitxerFinalTractar;
                                                this.executarPujadaFitxerGuardar(nomFitxer, clientGuardarFitxer, url, rutaJalrotor, fitxerFinalTractar, fullPath, notificacioGuardar);
                                                break;
                                            // Guardant sense versionat
                                            case 2:
                                                url = url + "&acc=2";
                                                // Modifiquem la ruta dins l'atribut d'objecte contingut
                                                notificacioGuardar.rutaOriginal = fitxerFinalTractar;
                                                this.executarPujadaFitxerGuardar(nomFitxer, clientGuardarFitxer, url, rutaJalrotor, fitxerFinalTractar, fullPath, notificacioGuardar);
                                                break;
                                            // Guardant una copia local
                                            case 3:
                                                string extensioFitxer = Path.GetExtension(nomFitxer);
                                                System.Windows.Forms.SaveFileDialog savefiledialog1 = new System.Windows.Forms.SaveFileDialog();
                                                savefiledialog1.FileName = nomFitxer;
                                                savefiledialog1.Filter = Traduccions.obtenirTraduccio("app.nativa.fitxer") + " (*" + extensioFitxer + ")|*" + extensioFitxer + "|" + Traduccions.obtenirTraduccio("app.nativa.totsElsFitxers") + " (*.*)|*.*";
                                                DialogResult resultGuardarLocal = savefiledialog1.ShowDialog();

                                                if (resultGuardarLocal == DialogResult.OK)
                                                {
                                                    System.IO.File.Copy(fitxerFinalTractar, savefiledialog1.FileName, true);
                                                }

                                                break;
                                        }
                                    }
                                })
                            );
                    }
                    else
                    {
                        Funcions.escriureLog("(pujarFitxerGuardar) Hem de pujar el fitxer al servidor: " + fitxerFinalTractar);
                        System.Diagnostics.Debug.Print("Hem de pujar el fitxer al servidor: " + fitxerFinalTractar);
                        // Modifiquem la ruta dins l'atribut d'objecte contingut
                        notificacioGuardar.rutaOriginal = fitxerFinalTractar;
                        this.executarPujadaFitxerGuardar(nomFitxer, clientGuardarFitxer, url, rutaJalrotor, fitxerFinalTractar, fullPath, notificacioGuardar);
                    }

                    // Actualitztem el MD5 del fitxer que hem tractat a la memòria de l'aplicació.
                    if (File.Exists(fitxerFinalTractar) && this.fitxersOberts.ContainsKey(rutaJalrotorSencera))
                    {
                        fitxersOberts[rutaJalrotorSencera].md5 = Funcions.GetMD5HashFromFile(fitxerFinalTractar).ToLower();
                    }

                    Funcions.escriureLog("(pujarFitxerGuardar) Finalitzacio pujarFitxerGuardar");
                }
            }
            catch (Exception e)
            {
                Funcions.escriureLog("(pujarFitxerGuardar) Excepcio: " + e.Message + " - stack: " + e.StackTrace + " - " + e.Source + " - " + e.Data + " - " + e.InnerException);
                Funcions.capturarExcepcio(e);
            }
        }

        private void executarPujadaFitxerGuardar(string nomFitxer, WebClient client, string url, string rutaJalrotor, string fullPath, string rutaOriginal, NotificacioGuardarFitxer notificacioGuardar)
        {
            try
            {
                // Preparem el nom de les sobrecarregues del client per passar-li la ruta via POST
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("nomvenedor", "");
                nvc.Add("emailvenedor", "");

                client.Headers.Add(nvc);

                // Si el fitxer existeix
                if (File.Exists(fullPath))
                {
                    // No escrivim la contrasenya al log
                    string urlLog = url.Contains("&ps=") ? url.Substring(0, url.IndexOf("&ps=")) : url;
                    Funcions.escriureLog("(executarPujadaFitxerGuardar) VAIG A PUJAR EL FITXER " + fullPath + " A LA URL: " + urlLog + "&r=" + Funcions.Base64Encode(rutaJalrotor));
                    System.Diagnostics.Debug.Print("VAIG A PUJAR EL FITXER " + fullPath + " A LA URL: " + urlLog + "&r=" + Funcions.Base64Encode(rutaJalrotor));
                    string textGuardant = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.guardantArxiuTitol"));
                    notificacioGuardar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + textGuardant + "')");
                    string nomFitxerCodificat = Funcions.Base64Encode(nomFitxer);
                    notificacioGuardar.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + nomFitxerCodificat + "')");
                    notificacioGuardar.rutaJalrotor = rutaJalrotor;
                    client.UploadFileAsync(new Uri(url + "&r=" + Funcions.Base64Encode(rutaJalrotor)), "POST", fullPath, notificacioGuardar);
                }
                else
                {
                    Funcions.escriureLog("(executarPujadaFitxerGuardar) Error al guardar el fitxer " + fullPath);
                    // Amb el format que ha de tenir aquesta notificació si que ho podem fer així, ja que no afecta al disseny
                    DialogResult resultat = MessageBox.Show(Traduccions.obtenirTraduccio("app.nativa.textErrorGuardar").Replace("%1", nomFitxer), Traduccions.obtenirTraduccio("app.nativa.titolErrorGuardar"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (resultat == System.Windows.Forms.DialogResult.Yes)
                    {
                        this.pujarFitxerGuardar(rutaOriginal, notificacioGuardar);
                    }
                }
            }
            catch (Exception e)
            {
                Funcions.escriureLog("(executarPujadaFitxerGuardar) Excepcio: " + e.Message + " - stack: " + e.StackTrace + " - " + e.Source + " - " + e.Data + " - " + e.InnerException);
            }
        }

        // CALLBACK PER ACTUALITZAR EL PERCENTATGE DEL PROGRESS BAR AMB LA PETICIÓ ASÍNCRONA DE NAVEGACIÓ
        private void client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                NotificacioGuardarFitxer notificacionGuardar = ((NotificacioGuardarFitxer)e.UserState);

                // Multipliquem per dos ja que la pujada de fitxers es fa en dos parts, només actualitzem el percentatge si no és superior a 100
                if (e.ProgressPercentage > 0 && e.ProgressPercentage * 2 <= 100)
                {
                    if ((e.ProgressPercentage * 2) > this.percentatgeActual)
                    {
                        this.percentatgeActual = e.ProgressPercentage * 2;
                    }
                }

                notificacionGuardar.wcNotificacio.ExecuteScriptAsync("actualitzarPercentatge(" + this.percentatgeActual + ")");
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        // CALLBACK QUE S'EXECUTA AL ACABAR DE PUJAR EL FITXER
        private void client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                Funcions.escriureLog("(client_UploadFileCompleted) Inici");

                NotificacioGuardarFitxer notificacionGuardar = ((NotificacioGuardarFitxer)e.UserState);

                if (e.Result != null && e.Result.ToString() != "")
                {
                    // Obtenim el resultat retornat pel plugin d'jalrotor després de pujar el fitxer
                    string retornPuj = Encoding.UTF8.GetString(e.Result);

                    // Si ha anat tot correcte
                    if (retornPuj == "1")
                    {
                        Funcions.escriureLog("(client_UploadFileCompleted) Tot corecte amb el fitxer " + notificacionGuardar.rutaJalrotor);
                        System.Diagnostics.Debug.Print("PUJADA OK");
                        notificacionGuardar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.guardantArxiuCompletatTitol")) + "')");
                        notificacionGuardar.wcNotificacio.ExecuteScriptAsync("fitxerPujat()");

                        // Enviem per el pipe el rastre de modificacio.
                        System.Diagnostics.Debug.Print("ALGO HA CANVIAT: " + notificacionGuardar.rutaJalrotor);
                        Constants.pipeServer.SendMessage(Funcions.Base64Encode(notificacionGuardar.rutaJalrotor));
                    }
                    else if (retornPuj == "-2")
                    {
                        // Avisem que la pujada de fitxers s'ha cancel·lat per que s'ha superat la quota
                        QuotaExcedida quotaExcedida = new QuotaExcedida();
                        quotaExcedida.Show();
                        quotaExcedida.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Mètode per pujar un fitxer escanejat a Jalrotor
        /// </summary>
        /// <param name="rutaFitxerEscanejatTemp">La ruta del fitxer escanejat temporal</param>
        /// <param name="notificacioFitxerEscanejat">La notificació on es mostra el progrés de la pujada</param>
        public void pujarFitxerEscanejat(string rutaFitxerEscanejatTemp, NotificacioFitxerEscanejat notificacioFitxerEscanejat)
        {
            try
            {
                System.Diagnostics.Debug.Print("PUJAR FITXER ESCANEJAT: " + rutaFitxerEscanejatTemp);

                // Construim la URL per fer la pujada del fitxer
                string url = Constants.urlApiv3 + @"/" + Constants.pluginAcces + "/pujar&u=" + usuariJalrotorEscaneig + "&ps=" + Constants.clausJalroTor[usuariJalrotorEscaneig] + "&nomVenedor=" + Funcions.Base64Encode(nomVenedorEscaneig) + "&codiVenedor=" + codiVenedorEscaneig;

                // Fem servir la classe URI per obtenir el nom del fitxer
                Uri myUri = new Uri(rutaFitxerEscanejatTemp);

                // Obtenim el nom del fitxer
                string nomFitxer = Path.GetFileName(myUri.ToString());

                // Preparem el nom de les sobrecarregues del client per passar-li la ruta via POST
                NameValueCollection outgoing = new NameValueCollection();

                WebClient client = new WebClient();

                client.Headers.Clear();
                outgoing.Add("rutaDesti", this.rutaPujarFitxersEscanejats);

                // No passem cap ruta ja que no la sabem una vegada estigui a Jalrotor
                outgoing.Add("rutaInterna", "-1");
                client.Headers.Add(outgoing);

                notificacioFitxerEscanejat.rutaJalrotor = this.rutaPujarFitxersEscanejats;

                // Mostrem la notificació feina
                Constants.instanciaPrincipal.Invoke(
                            new MethodInvoker(delegate ()
                            {
                                notificacioFitxerEscanejat.Show();
                            })
                );

                string textEscanejant = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.escanejantTitol"));
                notificacioFitxerEscanejat.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + textEscanejant + "')");
                string nomFitxerCodificat = Funcions.Base64Encode(nomFitxer);
                notificacioFitxerEscanejat.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + nomFitxerCodificat + "')");

                // Configurem els events que saltaran durant la pujada
                this.percentatgeActual = 0;
                client.UploadProgressChanged += new UploadProgressChangedEventHandler(clientEscaner_UploadProgressChanged);
                client.UploadFileCompleted += new UploadFileCompletedEventHandler(clientEscaner_UploadFileCompleted);

                // Fem la pujada
                client.UploadFileAsync(new Uri(url), "POST", rutaFitxerEscanejatTemp, notificacioFitxerEscanejat);
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        // CALLBACK PER ACTUALITZAR EL PERCENTATGE DEL PROGRESS BAR AMB LA PETICIÓ ASÍNCRONA DE NAVEGACIÓ
        private void clientEscaner_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            NotificacioFitxerEscanejat notificacioFitxerEscanejat = ((NotificacioFitxerEscanejat)e.UserState);

            // Multipliquem per dos ja que la pujada de fitxers es fa en dos parts, només actualitzem el percentatge si no és superior a 100
            if (e.ProgressPercentage > 0 && e.ProgressPercentage * 2 <= 100)
            {
                if ((e.ProgressPercentage * 2) > this.percentatgeActual)
                {
                    this.percentatgeActual = e.ProgressPercentage * 2;
                }
            }

            notificacioFitxerEscanejat.wcNotificacio.ExecuteScriptAsync("actualitzarPercentatge(" + this.percentatgeActual + ")");
        }

        // CALLBACK QUE S'EXECUTA AL ACABAR DE PUJAR EL FITXER
        private void clientEscaner_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                NotificacioFitxerEscanejat notificacioFitxerEscanejat = ((NotificacioFitxerEscanejat)e.UserState);

                if (e.Result != null && e.Result.ToString() != "")
                {
                    string retornPuj = Encoding.UTF8.GetString(e.Result);
                    System.Diagnostics.Debug.Print("FITXER PUJAT, RESPOSTA: " + retornPuj);

                    // Si ha anat tot correcte
                    if (retornPuj == "1")
                    {
                        string textPujadaCompletaTitol = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.escaneigCompletatTitol"));
                        notificacioFitxerEscanejat.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + textPujadaCompletaTitol + "')");
                        notificacioFitxerEscanejat.wcNotificacio.ExecuteScriptAsync("fitxerPujat()");

                        // Enviem per el pipe el rastre de modificacio.
                        System.Diagnostics.Debug.Print("ALGO HA CANVIAT: " + notificacioFitxerEscanejat.rutaJalrotor);
                        Constants.pipeServer.SendMessage(Funcions.Base64Encode(notificacioFitxerEscanejat.rutaJalrotor));
                    }
                    else if (retornPuj == "-2")
                    {
                        // Avisem que la pujada de fitxers s'ha cancel·lat per que s'ha superat la quota
                        QuotaExcedida quotaExcedida = new QuotaExcedida();
                        quotaExcedida.Show();
                        quotaExcedida.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Mètode per obrir el dialeg de selecció del escàner
        /// </summary>
        public void seleccionarFontEscaner()
        {
            if (scannerOK)
            {
                Funcions.escriureLog("(seleccionarFontEscaner) SCANNER OK");

                try
                {
                    _twain.CloseDataSource();
                    _twain.SelectSource();
                }
                catch (Exception)
                {

                }
            }
            else
            {
                Funcions.escriureLog("(seleccionarFontEscaner) SCANNER OK FALSE");
                System.Diagnostics.Debug.Print("SCANNER OK FALSE");
            }
        }

        /// <summary>
        /// Mètode per inicialitzar l'escàner
        /// </summary>
        public void inicialitzarEscaner()
        {
            try
            {
                _twain = new Twain32();
                _twain.OpenDSM();

                // Se añaden los event handlers.
                _twain.TwainStateChanged += this._twain_TwainStateChanged;
                _twain.AcquireCompleted += this._twain_AcquireCompleted;
            }
            catch (Exception)
            {
                scannerOK = false;
            }
        }

        public void escanejar(string rutaPujarFitxersEscanejats, string usuariJalrotor, string nomVenedor, int codiVenedor)
        {
            if (scannerOK)
            {
                try
                {
                    Funcions.escriureLog("(escanejar) SCANNER OK");

                    nomVenedorEscaneig = nomVenedor;
                    codiVenedorEscaneig = codiVenedor;
                    usuariJalrotorEscaneig = usuariJalrotor;

                    this.rutaPujarFitxersEscanejats = rutaPujarFitxersEscanejats;
                    _twain.Acquire();
                }
                catch (Exception e)
                {
                    Funcions.escriureLog("(escanejar) Excepcio: " + e.Message);
                }
            }
            else
            {
                Funcions.escriureLog("(escanejar) SCANNER OK FALSE");
            }
        }

        void wcNotificacioEscaner_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            ChromiumWebBrowser wb = sender as ChromiumWebBrowser;
            NotificacioFitxerEscanejat notificacioFitxerEscanejat = ((NotificacioFitxerEscanejat)wb.Parent);

            Document doc = new Document(PageSize.A4, 10, 10, 100, 0);

            String rutaTemp = Path.GetTempPath();
            string timestampPdf = Funcions.GetTimestamp(DateTime.Now);
            string nomFitxerTemporal = rutaTemp + "/" + timestampPdf + ".pdf";

            PdfWriter.GetInstance(doc, new FileStream(nomFitxerTemporal, FileMode.Create));
            doc.Open();

            for (int i = 0; i < _twain.ImageCount; i++)
            {
                if(_twain.GetImage(i) != null)
                {
                    string timestamp = Funcions.GetTimestamp(DateTime.Now);
                    string rutatemporal = rutaTemp + Path.DirectorySeparatorChar + timestamp + ".jpg";
                    _twain.GetImage(i).Save(rutatemporal, System.Drawing.Imaging.ImageFormat.Jpeg);
                    System.Diagnostics.Debug.Print("POSO IMATGE " + rutatemporal + " AL PDF");
                    doc = this.posarImatgePDF(doc, rutatemporal);
                }
            }

            doc.Close();

            pujarFitxerEscanejat(nomFitxerTemporal, notificacioFitxerEscanejat);
        }

        private void _twain_AcquireCompleted(object sender, EventArgs e)
        {
            try
            {
                // Obtenim l'instància de la notificació feina
                NotificacioFitxerEscanejat notificacioFitxerEscanejat = (NotificacioFitxerEscanejat)Constants.instanciaPrincipal.gestorNotificacions.crearNotificacio(3, true);

                Constants.instanciaPrincipal.Invoke(
                    new MethodInvoker(delegate ()
                    {
                        notificacioFitxerEscanejat.Show();
                    })
                );

                notificacioFitxerEscanejat.wcNotificacio.FrameLoadEnd += wcNotificacioEscaner_FrameLoadEnd;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        private void _twain_TwainStateChanged(object sender, Saraff.Twain.Twain32.TwainStateEventArgs e)
        {
            try
            {
                if ((e.TwainState & Twain32.TwainStateFlag.DSOpen) == 0 && _isEnable)
                {
                    _isEnable = false;
                }

                _isEnable = (e.TwainState & Twain32.TwainStateFlag.DSOpen) != 0;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        public Document posarImatgePDF(Document doc, string rutaImatge)
        {
            try
            {
                System.Drawing.Image image = System.Drawing.Image.FromFile(rutaImatge);
                image.Dispose();
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(rutaImatge);

                float percentatge = 0.0f;
                if (img.Height > img.Width)
                {
                    //Maximum height is 700 points.
                    percentatge = 0.0f;
                    percentatge = 700 / img.Height;
                    img.ScalePercent(percentatge * 100);
                }
                else
                {
                    //Maximum width is 540 points.
                    percentatge = 0.0f;
                    percentatge = 540 / img.Width;
                    img.ScalePercent(percentatge * 100);
                }
                
                img.Alignment = iTextSharp.text.Image.ALIGN_CENTER;
                doc.Add(img);

                return doc;
            }
            catch (System.Exception)
            {
                // La imatge que no s'ha pogut afegir es deixa fora i el document continua
                return doc;
            }
        }
    }
}
