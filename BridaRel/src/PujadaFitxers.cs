using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Text;
using ZalbeTix;
using ZalbeTix.Finestres;

namespace BridaRel
{
    /// <summary>
    /// Classe que engloba totes les funcionalitats de la classe PujadaFitxers
    /// </summary>
    class PujadaFitxers
    {
        private ArrayList elementsPujar = new ArrayList();
        private WebClient client = new WebClient();
        public bool pujadaIniciada;
        private Awesomium.Windows.Forms.WebControl controlExplorador;
        private Jalrotor jalrotor;
        private bool notificacioCreada = false; // Només la cream 1 vegada per evitar duplicats quan es puja
        /// <summary>
        /// Constructor de la classe PujadaFitxers
        /// </summary>
        /// <param name="wcExplorador">Control de l'explorador web</param>
        /// <param name="jalrotor">Classe de connexió amb la url de l'usuari</param>
        public PujadaFitxers(Awesomium.Windows.Forms.WebControl wcExplorador, Jalrotor jalrotor)
        {
            try
            {
                this.controlExplorador = wcExplorador;
                this.jalrotor = jalrotor;
                client.UploadProgressChanged +=new UploadProgressChangedEventHandler(client_UploadProgressChanged);
                client.UploadFileCompleted +=new UploadFileCompletedEventHandler(client_UploadFileCompleted);
                this.pujadaIniciada = false;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que inicia la funcionalitat fent drag i drop d'elements al web
        /// </summary>
        /// <param name="elements">Llistat d'elements a pujar</param>
        /// <param name="rutaActual">Ruta actual de la url que estem situats</param>
        public void inicialitzacioDrop(string[] elements, string rutaActual)
        {
            try
            {
                FileAttributes attr;
                foreach(string rutaFitxerCarpeta in elements)
                {
                    attr = File.GetAttributes(rutaFitxerCarpeta);

                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        afegirCarpeta(rutaFitxerCarpeta, "normal", rutaActual);
                    }
                    else
                    {
                        afegirFitxer(rutaFitxerCarpeta, rutaActual);
                    }
                }

                if (elementsPujar.Count > 0)
                {
                    if (!this.pujadaIniciada)
                    {
                        procesarElementsInici();
                    }
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que s'executa quan es pretén iniciar la pujada de fitxers (pot ser còm a primera pujada o després d'haver acabat)
        /// </summary>
        public void procesarElementsInici()
        {
            try
            {
                if (elementsPujar.Count > 0)
                {
                    // Agafam el darrer subelement per pujar, si l'element és una carpeta hem de recórrer el seu contingut
                    Object element = elementsPujar[elementsPujar.Count - 1]; 
                    if (element.GetType() == typeof(ElementCarpeta))
                    {
                        ElementCarpeta elementCarpeta = (ElementCarpeta)element;
                        elementsPujar.RemoveAt(elementsPujar.Count - 1);
                        if (elementCarpeta.accio == "conservar")
                        {
                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, elementCarpeta.nomCarpeta); // Recorrem la carpeta en 1
                        }
                        else
                        {
                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, null); // Recorrem la carpeta en 1
                        }
                        // Una carpeta sense fitxers no inicia cap pujada: seguim amb el següent element
                        if (!pujadaIniciada)
                        {
                            procesarElementsInici();
                        }
                    }
                    else // Si l'element és un fitxer, el pujam
                    {
                        pujarFitxer((ElementFitxer)element);
                        pujadaIniciada = true;
                    }
                }
                else
                {
                   pujadaIniciada = false;
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que es crida quan es vol iniciar una pujada a continuació d'un fitxer (solament es crida a continuació d'haver acabat la pujada del fitxer)
        /// </summary>
        public void procesarSeguentElement()
        {
            try
            {
                if (elementsPujar.Count > 0)
                {
                    // Agafam el darrer subelement per pujar, si l'element és una carpeta hem de recórrer el seu contingut
                    Object element = elementsPujar[elementsPujar.Count - 1]; 
                    if (element.GetType() == typeof(ElementCarpeta))
                    {
                        ElementCarpeta elementCarpeta = (ElementCarpeta)element;
                        elementsPujar.RemoveAt(elementsPujar.Count - 1);
                        if (elementCarpeta.accio == "conservar")
                        {
                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, elementCarpeta.nomCarpeta); // Recorrem la carpeta en 1
                        }
                        else
                        {
                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, null); // Recorrem la carpeta en 1
                        }
                        if (!pujadaIniciada)
                        {
                            procesarSeguentElement();
                        }
                    }
                    else // Si l'element és un fitxer, el pujam
                    {
                        pujarFitxer((ElementFitxer)element);
                        pujadaIniciada = true;
                    }
                }
                else
                {
                    pujadaIniciada = false;
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que puja un fitxer
        /// </summary>
        /// <param name="element">Element representat per la classe ElementFitxer a pujar</param>
        public void pujarFitxer(ElementFitxer element)
        {
            try
            {
                if (!pujadaIniciada && !notificacioCreada)
                {
                    try
                    {
                        this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("iniciarPujarFitxer('" + Funcions.Base64Encode(element.nomFitxer) + "')")));
                    }
                    catch (Exception ex)
                    {
                        Funcions.capturarExcepcio(ex);
                    }

                    notificacioCreada = true;
                }
                // Creem una estància object WebClient
                client = new WebClient();
                
                client.UploadProgressChanged += new UploadProgressChangedEventHandler(client_UploadProgressChanged);
                client.UploadFileCompleted += new UploadFileCompletedEventHandler(client_UploadFileCompleted);
                this.pujadaIniciada = false;

                elementsPujar.RemoveAt(elementsPujar.Count - 1); // TREIEM ELEMENT DE LA CUA

                // Cream els parametres de destí
                NameValueCollection parametresDesti = new NameValueCollection();

                // Cream el missatge que es mostra per pujar els fitxers
                
                if (element.rutaDinsCarpeta != null)
                {
                    parametresDesti.Add("rutaDesti", element.rutaServidor);
                    // Pujam a 1 directori distint
                    parametresDesti.Add("rutaInterna", element.rutaDinsCarpeta);

                    if (elementsPujar.Count > 0)
                    {
                        try
                        {
                            this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("actualitzarMissatgePujada('" + Funcions.Base64Encode("(" + elementsPujar.Count + ") " + Traduccions.obtenirTraduccio("app.nativa.subiendo") + " " + element.nomFitxer + " (" + element.rutaDinsCarpeta + ")") + "')")));
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }

                    }
                    else
                    {
                        try
                        {
                            this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("actualitzarMissatgePujada('" + Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.subiendo") + " " + element.nomFitxer + "(" + element.rutaDinsCarpeta + ")") + "')")));
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }

                    }
                }
                else
                {
                    if (elementsPujar.Count > 0)
                    {
                        try
                        {
                            this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("actualitzarMissatgePujada('" + Funcions.Base64Encode("(" + elementsPujar.Count + ") " + Traduccions.obtenirTraduccio("app.nativa.subiendo") + " " + element.nomFitxer) + "')")));
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("actualitzarMissatgePujada('" + Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.subiendo") + " " + element.nomFitxer) + "')")));
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }
                    }
                    parametresDesti.Add("rutaDesti", element.rutaServidor);
                    // Pujam al directori pare, no enviam res
                    parametresDesti.Add("rutaInterna", "-1");

                }

                // Afegim el parámetre que conté l'acció en cas de conflicte
                parametresDesti.Add("accio", element.accio);

                // Afegim els parametres de destí al header del WebClient
                client.Headers.Add(parametresDesti);

                // Comencem a pujar el fitxer
                client.UploadFileAsync(new Uri(Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces + "/pujar" + "&u=" + this.jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(this.jalrotor.contrasenyaJalrotor) + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(this.jalrotor.nomVenedor)) + "&codiVenedor=" + this.jalrotor.codiVenedor), element.rutaLocalFitxer);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que afegeix un fitxer a la llista d'elements a pujar
        /// </summary>
        /// <param name="rutaLocalFitxer">Ruta en la que es troba el fitxer</param>
        /// <param name="rutaActual">Ruta de l'explorador en la que es troba</param>
        public void afegirFitxer(string rutaLocalFitxer, string rutaActual)
        {
            try
            {
                Uri rutaLocalFitxerU = new Uri(rutaLocalFitxer);
                string nomFitxer = Path.GetFileName(rutaLocalFitxerU.ToString());

                if(Funcions.validarString(nomFitxer))
                {
                    // Comprovam el nom del fitxer a la ruta actual, segons el resultat s'afegeix directament o s'obre una finestra demanant que volem fer
                    string fitxerExisteix = (string)this.controlExplorador.ExecuteJavascriptWithResult("comprovacioCarpetaExisteix('" + Funcions.Base64Encode(nomFitxer) + "')");
                    bool existeix = bool.Parse(fitxerExisteix);
                    ElementFitxer elementFitxer;

                    if (existeix) // Afegim el fitxer a la cua d'elements per pujar
                    {
                        elementFitxer = new ElementFitxer(rutaLocalFitxer, nomFitxer, null, rutaActual, "normal");
                        elementsPujar.Add(elementFitxer);
                    }
                    else // En cas contrari demanam que volem fer
                    {
                        string accioConflicte = "normal";
                        FitxerJaExisteix formulariConflicte = new FitxerJaExisteix();
                        var formulariResultat = formulariConflicte.ShowDialog();
                        if (formulariResultat == DialogResult.OK)
                        {
                            switch (formulariConflicte.ValorRetorn)
                            {
                                case 1: accioConflicte = "substituir";
                                    break;
                                case 2: accioConflicte = "conservar";
                                    break;

                            }
                            elementFitxer = new ElementFitxer(rutaLocalFitxer, nomFitxer, null, rutaActual, accioConflicte);
                            elementsPujar.Add(elementFitxer);
                        }
                        formulariConflicte.Dispose();
                    }
                }
                else
                {
                    string script = "var n = new Notificacions(); n.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.fitxerConteCaractersNovalids").Replace("%1", textPerScript(nomFitxer)) + "', {codiIcona: 'fa-exclamation-triangle'});";
                    this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript(script)));
                }

            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que afegeix un fitxer d'una carpeta a la llista d'elements a pujar
        /// </summary>
        /// <param name="rutaLocalFitxer">Ruta en la que es troba el fitxer</param>
        /// <param name="rutaDinsCarpeta">Ruta dins la carpeta del fitxer</param>
        /// <param name="rutaServidor">Ruta del servidor en la que pujar el fitxer</param>
        /// <param name="accio">Acció conflicte carpeta</param>
        public void afegirFitxerCarpeta(string rutaLocalFitxer, string rutaDinsCarpeta, string rutaServidor, string accio)
        {
            try
            {
                Uri rutaLocalFitxerU = new Uri(rutaLocalFitxer);
                string nomFitxer = Path.GetFileName(rutaLocalFitxerU.ToString());
                ElementFitxer elementFitxer = new ElementFitxer(rutaLocalFitxer, nomFitxer, rutaDinsCarpeta, rutaServidor, accio);
                elementsPujar.Add(elementFitxer);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció que afegeix 1 carpeta amb tot el contingut (subcarpetes i fitxers) a la cua de fitxers per pujar
        /// </summary>
        /// <param name="rutaLocalCarpeta">Ruta local de la carpeta a afegir</param>
        /// <param name="accio">Acció en cas de conflicte amb el nom de la carpeta</param>
        /// <param name="rutaActual">Ruta actual de l'explorador web en la que es troba</param>
        public void afegirCarpeta(string rutaLocalCarpeta, string accio, string rutaActual)
        {
            try
            {
                Uri rutaLocalCarpetaU = new Uri(rutaLocalCarpeta);
                string nomCarpeta = Path.GetFileName(rutaLocalCarpetaU.ToString());

                if (Funcions.validarString(nomCarpeta))
                {
                    // Comprovam el nom de la carpeta, segons el resultat s'afegeix directament o s'obre una finestra demanant que volem fer
                    string carpetaExisteix = (string)this.controlExplorador.ExecuteJavascriptWithResult("comprovacioCarpetaExisteix('" + Funcions.Base64Encode(nomCarpeta) + "')");
                    bool existeix = bool.Parse(carpetaExisteix);
                    ElementCarpeta elementCarpeta;
                    if (existeix) // Afegim la carpeta a la cua d'elements per pujar
                    {
                        
                        elementCarpeta = new ElementCarpeta(rutaLocalCarpeta, nomCarpeta, rutaActual, accio);
                        elementsPujar.Add(elementCarpeta);
                    }
                    else // En cas contrari demanam que volem fer
                    {
                        CarpetaJaExisteix formulariConflicte = new CarpetaJaExisteix();
                        var formulariResultat = formulariConflicte.ShowDialog();
                        if (formulariResultat == DialogResult.OK)
                        {
                            formulariConflicte.Close();
                            switch (formulariConflicte.ValorRetorn)
                            {
                                case 1: accio = "combinar";
                                    break;
                                case 2: accio = "conservar";
                                    nomCarpeta = obtenirNomFitxerCarpetaNou(nomCarpeta);
                                    break;

                            }
                            elementCarpeta = new ElementCarpeta(rutaLocalCarpeta, nomCarpeta, rutaActual, accio);
                            elementsPujar.Add(elementCarpeta);
                        }
                        formulariConflicte.Dispose();
                    }
                }else
                {
                    string script = "var n = new Notificacions(); n.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.carpetaConteCaractersNovalids").Replace("%1", textPerScript(nomCarpeta)) + "', {codiIcona: 'fa-exclamation-triangle'});";
                    this.controlExplorador.ExecuteJavascript(script);
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
            
        }

        /// <summary>
        /// Funció que recorre tot el contingut d'1 carpeta (recursiu)
        /// </summary>
        /// <param name="rutaLocalCarpeta">Ruta de la carpeta a recórrer</param>
        /// <param name="rutaServidor">Ruta en el servidor en la que es vol pujar la carpeta</param>
        /// <param name="rutaElementCarpeta">Ruta arrel de l'element a recórrer s'utilitza per calcular la ruta dins la carpeta</param>
        /// <param name="accio">Acció en cas de conflicte amb el nom de la carpeta</param>
        /// <param name="nomCarpetaConservar">Nom nou de la carpeta principal en cas de conflicte mantenint les 2 carpetes</param>
        public void recorrerDirectori(string rutaLocalCarpeta, string rutaServidor, string rutaElementCarpeta, string accio, string nomCarpetaConservar)
        {
            try
            {
                // Primer de tot afegim els fitxers del directori actual
                String[] fitxersCarpeta = Directory.GetFiles(rutaLocalCarpeta);

                foreach (string fitxersArrel in fitxersCarpeta)
                {
                    string nomElementActual = new DirectoryInfo(rutaLocalCarpeta).Name;
                    if (accio == "conservar")
                    {
                        afegirFitxerCarpeta(fitxersArrel, Funcions.obtenirRutaDinsCarpeta(rutaElementCarpeta, nomElementActual, fitxersArrel, nomCarpetaConservar), rutaServidor, accio);
                    }
                    else
                    {
                        afegirFitxerCarpeta(fitxersArrel, Funcions.obtenirRutaDinsCarpeta(rutaElementCarpeta, nomElementActual, fitxersArrel, null), rutaServidor, accio);
                    }
                    if (!pujadaIniciada)
                    {
                        procesarElementsInici();
                    }

                }

                // Aprofitam i recorrem les subcarpetes de l'arrel
                String[] foldersLocalsArrel = Directory.GetDirectories(rutaLocalCarpeta);
                foreach (string subcarpetaArrel in foldersLocalsArrel)
                {
                    recorrerDirectori(subcarpetaArrel, rutaServidor, rutaElementCarpeta, accio, nomCarpetaConservar);
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció per cancelar la pujada actual
        /// </summary>
        public void cancelarPujadaActual()
        {
            try
            {
                if (this.pujadaIniciada)
                {
                    this.client.CancelAsync();
                    if (elementsPujar.Count == 0)
                    {
                        this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("acabarPujarFitxer()")));
                        this.pujadaIniciada = false;
                        this.notificacioCreada = false;
                    }
                    else
                    {
                        if (!this.client.IsBusy)
                        {
                            procesarSeguentElement();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Funció per cancelar la cua de la pujada
        /// </summary>
        public void cancelarCuaPujada()
        {
            try
            {
                elementsPujar.Clear();
                this.client.CancelAsync();
                this.pujadaIniciada = false;
                this.notificacioCreada = false;
                this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("acabarPujarFitxer()")));
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }
        #region Events
        
        /// <summary>
        /// Fucnió del progrés de la pujada
        /// </summary>
        /// <param name="sender">Remitent del event</param>
        /// <param name="e">Arguments del event</param>
        void client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                // Cridam a la funció de progrés de la pujada
                this.controlExplorador.BeginInvoke(new Action(() => this.controlExplorador.ExecuteJavascript("actualitzarPercentatgePujar(" + e.ProgressPercentage.ToString() + ")")));
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                MessageBox.Show("Error upload progress: " + ex.Message);
            }
        }

        /// <summary>
        /// Funció del resultat de la pujada
        /// </summary>
        /// <param name="sender">Remitent del event</param>
        /// <param name="e">Arguments del event</param>
        void client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            this.pujadaIniciada = false;
            try
            {
                string resultadoPujada = System.Text.Encoding.UTF8.GetString(e.Result);
                if (resultadoPujada == "1")
                {
                    if (elementsPujar.Count > 0)
                    {
                        procesarSeguentElement();
                    }
                    else
                    {
                        elementsPujar.Clear();
                        try
                        {
                            this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("acabarPujarFitxer()")));
                        }
                        catch (Exception ex1)
                        {
                            MessageBox.Show("Err upload completed 1: " + ex1.Message);
                        }
                        pujadaIniciada = false;
                        notificacioCreada = false;

                    }
                }
                else if (resultadoPujada == "-2")
                {
                    this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("acabarPujarFitxer()")));

                    string script = "var n = new Notificacions(); n.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.quotaExcedida") + "', {codiIcona: 'fa-hdd-o'});";
                    this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript(script)));

                    elementsPujar.Clear();
                    pujadaIniciada = false;
                    notificacioCreada = false;
                }
                else
                {
                    this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("acabarPujarFitxer()")));

                    string script = "var n = new Notificacions(); n.crearNotContingut('Error: " + textPerScript(resultadoPujada) + "', {codiIcona: 'fa-exclamation-triangle'});";
                    this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript(script)));

                    elementsPujar.Clear();
                    pujadaIniciada = false;
                    notificacioCreada = false;
                }

            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                // Una pujada cancel·lada o fallida no té resultat: la cua continua, o s'acaba si és buida,
                // llevat que una cancel·lació ja hagi iniciat la següent amb un client nou
                if (sender == client)
                {
                    if (elementsPujar.Count > 0)
                    {
                        procesarSeguentElement();
                    }
                    else
                    {
                        this.controlExplorador.BeginInvoke(new Action(() => controlExplorador.ExecuteJavascript("acabarPujarFitxer()")));
                        notificacioCreada = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Prepara un text per mostrar-lo dins una cadena JavaScript entre cometes simples
        /// </summary>
        /// <param name="text">Text a mostrar</param>
        /// <returns>Text codificat</returns>
        internal static string textPerScript(string text)
        {
            string codificat = WebUtility.HtmlEncode(text ?? "");
            StringBuilder sb = new StringBuilder();
            foreach (char c in codificat)
            {
                if (c == '\\' || c == '\'' || c == '"')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ' || c == '\u2028' || c == '\u2029')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Funció que obté el nom del fitxer o de la carpeta en cas que existeixi un fitxer o una carpeta amb el mateix nom
        /// </summary>
        /// <param name="nomActual">Nom del fitxer o de la carpeta a pujar</param>
        /// <returns></returns>
        public string obtenirNomFitxerCarpetaNou(string nomActual)
        {
            try
            {
                // Cream 1 client de tipus WebClient per poder fer la crida a l'Api que obtindrà el nom del fitxer que s'usarà
                WebClient webClient = new WebClient();
                string rutaActual = "";
                this.controlExplorador.Invoke(new Action(() => rutaActual = (string)this.controlExplorador.ExecuteJavascriptWithResult("obtenirRutaActual()")));

                string url = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces + "/obtenirNomNouFitxerCarpeta" + "&u=" + this.jalrotor.usuariJalrotor + "&ps=" + this.jalrotor.contrasenyaJalrotor + "&r=" + Funcions.Base64Encode(rutaActual) + "&nom=" + Funcions.Base64Encode(nomActual);
                string respostaJalrotor = webClient.DownloadString(url);
                
                return respostaJalrotor;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }
        }
    }
}
