/*
 * Queues dropped local files and folders and uploads them one at a time to the server's API,
 * showing progress in a notification window that is driven by script calls. inicialitzacioDrop
 * checks each dropped name with the server and asks through a dialog when the name is already
 * taken. It then adds ElementFitxer or ElementCarpeta items to elementsPujar, which is read from
 * its end, so the last item added goes first. Folder items are expanded into file items by
 * recorrerDirectori. Each file is sent asynchronously on a fresh WebClient, whose completion
 * handler starts the next item, while pujadaIniciada marks whether an upload is in flight.
 */
using System;
using BridaRel;
using System.Collections;
using System.IO;
using System.Net;
using ZalbeTix.Classes;
using ZalbeTix.Notificacions;
using System.Windows.Forms;
using System.Collections.Specialized;
using ZalbeTix.Finestres;

namespace ZalbeTix
{
    public class PujadaFitxers
    {
        #region Propietats
        /// <summary>
        /// True while a file upload is in flight. Drop handling, the frame-load handler, folder
        /// traversal and the cancel actions all read it to decide whether to start the next item or
        /// only queue it.
        /// </summary>
        public bool pujadaIniciada;

        private Jalrotor jalrotor;

        private NotificacioPujarFitxers notificacioPujar;

        /// <summary>
        /// Mixed list of ElementFitxer and ElementCarpeta, used as a stack: items are appended and
        /// always taken from the last index. Example: a drop of a, b, c queues them in that order,
        /// and c is uploaded first.
        /// </summary>
        private ArrayList elementsPujar = new ArrayList();
        /// <summary>
        /// Replaced by a new WebClient for each file in pujarFitxer. The cancel actions act on
        /// whichever client is current, and the completion handler compares its sender to it.
        /// </summary>
        private WebClient client = new WebClient();

        /// <summary>
        /// Set when the first file of a batch is sent, and reset once the whole queue has
        /// completed.
        /// </summary>
        private bool notificacioCreada = false;

        /// <summary>
        /// Highest percentage shown for the current file, reset to 0 before each upload so that the
        /// bar never moves backwards within one file.
        /// </summary>
        private float percentatgeActual = 0;

        #endregion

        /// <summary>
        /// Seller name and code of the latest drop, sent with the existence checks and the uploads;
        /// a later drop overwrites them even for items still queued from an earlier one.
        /// </summary>
        private string nomVenedor = "";
        private int codiVenedor = 0;

        /// <summary>
        /// Starts with no upload in flight; the queue fills only when a drop arrives.
        /// </summary>
        public PujadaFitxers(Jalrotor jalrotor)
        {
            try
            {
                this.jalrotor = jalrotor;

                pujadaIniciada = false;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Inicialitzacio elements dropats despres d'analitzar-los.
        /// </summary>
        /// <param name="elements">Elements dropats.</param>
        /// <param name="rutaActual">Ruta actual del l'explorador JalroTor.</param>
        /// <param name="usuariJalrotor">Usuari Jalrotor</param>
        public void inicialitzacioDrop(string[] elements, string rutaActual, string usuariJalrotor, string nomVenedor, int codiVenedor)
        {
            Funcions.escriureLog("(inicialitzacioDrop) Elements: " + String.Join(";", elements) + " - " + rutaActual + " - " + usuariJalrotor + " - " + nomVenedor + " - " + codiVenedor);

            try
            {
                this.nomVenedor = nomVenedor;
                this.codiVenedor = codiVenedor;

                // Ordenam els elementsPujar a la cua de pujada
                foreach (string element in elements)
                {
                    try
                    {
                        // Throws for a path that no longer exists. Only that item is skipped; the
                        // items after it in the drop are still queued.
                        FileAttributes attr = File.GetAttributes(element);

                        // detect whether its a directory or file
                        if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            // Folders from a drop always start with the "normal" action;
                            // afegirCarpeta may change it after asking the user.
                            afegirCarpeta(element, "normal", rutaActual, usuariJalrotor);
                        }
                        else
                        {
                            afegirFitxer(element, rutaActual, usuariJalrotor);
                        }
                    }
                    catch (Exception ex)
                    {
                        Funcions.capturarExcepcio(ex);
                    }
                }

                Funcions.escriureLog("(inicialitzacioDrop) Pujada iniciada: " + pujadaIniciada);

                // When an upload is already running, the new items are only queued. Because the
                // queue is read from its end, they are taken before anything left over from
                // earlier drops once the current file finishes.
                if (!pujadaIniciada)
                {
                    Funcions.escriureLog("(inicialitzacioDrop) Elements pujar: " + elementsPujar.Count);

                    if (elementsPujar.Count > 0)
                    {
                        Funcions.escriureLog("(inicialitzacioDrop) Abans crear notificacio pujar");

                        // A notification window is created only when no upload is running and at
                        // least one item was queued; if every item was skipped or declined,
                        // nothing is shown.
                        notificacioPujar = (NotificacioPujarFitxers)Constants.instanciaPrincipal.gestorNotificacions.crearNotificacio(2, true);

                        Funcions.escriureLog("(inicialitzacioDrop) Show notificacioPujar");

                        notificacioPujar.Show();

                        // The notification's two cancel actions call back into this queue: one
                        // stops the current file, the other empties the whole queue.
                        Action accioCancelarTot = () => cancelarCuaPujada();
                        Action accioCancelarUn = () => cancelarPujadaActual();
                        notificacioPujar.setAccioCancelarUn(accioCancelarUn);
                        notificacioPujar.setAccioTancarTot(accioCancelarTot);

                        Funcions.escriureLog("(inicialitzacioDrop) Abans frame load");

                        // Processing starts only when the notification's browser frame has loaded,
                        // because pujarFitxer immediately runs scripts in it to set the title and
                        // texts.
                        notificacioPujar.wcNotificacio.FrameLoadEnd += wcNotificacio_FrameLoadEnd;
                    }
                }
                else
                {
                    Funcions.escriureLog("(inicialitzacioDrop) Pujada iniciada true");
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        private void wcNotificacio_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            Funcions.escriureLog("(wcNotificacio_FrameLoadEnd) Entro frame load end");

            // The handler stays subscribed and may fire for more than one frame load; the
            // pujadaIniciada check keeps a later load from starting a second upload while one is
            // running.
            if (elementsPujar.Count > 0)
            {
                if (!pujadaIniciada)
                {
                    procesarElementsInici();
                }
            }
        }

        /// <summary>
        /// Se llama a esta funcion para procesar el primer elemento de la cola.
        /// </summary>
        public void procesarElementsInici()
        {
            try
            {
                Funcions.escriureLog("(procesarElementsInici) 1");

                if (elementsPujar.Count > 0)
                {
                    object element = elementsPujar[(elementsPujar.Count - 1)];

                    // Exact type comparison: anything that is not exactly an ElementCarpeta is
                    // cast to ElementFitxer.
                    if (element.GetType() == typeof(ElementCarpeta))
                    {
                        Funcions.escriureLog("(procesarElementsInici) 2");

                        ElementCarpeta elementCarpeta = (ElementCarpeta)element;

                        // The folder item is removed before traversal, because recorrerDirectori
                        // appends the folder's files to the same list and may start the first of
                        // them at once.
                        elementsPujar.RemoveAt(elementsPujar.Count - 1);

                        // Only for "conservar" is the folder's server-side name passed on, so that
                        // its files go under the name the server proposed instead of the local
                        // folder name.
                        if (elementCarpeta.accio == "conservar")
                        {
                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, elementCarpeta.nomCarpeta, elementCarpeta.usuariJalrotor);
                        }
                        else
                        {
                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, null, elementCarpeta.usuariJalrotor);
                        }

                        // A folder with no files starts no upload, so the next item is taken here.
                        if (!pujadaIniciada)
                        {
                            procesarElementsInici();
                        }
                    }
                    else
                    {
                        Funcions.escriureLog("(procesarElementsInici) 3");

                        // The file item is read but not removed here: pujarFitxer removes the last
                        // entry itself, so it must be called while that file is still last.
                        pujarFitxer((ElementFitxer)element);

                        pujadaIniciada = true;
                    }
                }
                else
                {
                    // With an empty queue nothing can be running, so the flag is cleared.
                    Funcions.escriureLog("(procesarElementsInici) 4");

                    pujadaIniciada = false;
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Procesa el proxim element de la cua de pujada.
        /// </summary>
        public void procesarSeguentElement()
        {
            try
            {
                // Same steps as procesarElementsInici, reached from the completion handler and
                // from the cancel action once a file has finished or been cancelled.
                if (elementsPujar.Count > 0)
                {
                    Funcions.escriureLog("(procesarSeguentElement) 1");

                    object element = elementsPujar[(elementsPujar.Count - 1)];

                    if (element.GetType() == typeof(ElementCarpeta))
                    {
                        Funcions.escriureLog("(procesarSeguentElement) 2");

                        ElementCarpeta elementCarpeta = (ElementCarpeta)element;

                        elementsPujar.RemoveAt(elementsPujar.Count - 1);

                        if (elementCarpeta.accio == "conservar")
                        {
                            Funcions.escriureLog("(procesarSeguentElement) 3");

                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, elementCarpeta.nomCarpeta, elementCarpeta.usuariJalrotor);
                        }
                        else
                        {
                            Funcions.escriureLog("(procesarSeguentElement) 4");

                            recorrerDirectori(elementCarpeta.rutaLocalCarpeta, elementCarpeta.rutaServidor, elementCarpeta.rutaLocalCarpeta, elementCarpeta.accio, null, elementCarpeta.usuariJalrotor);
                        }

                        // The recursion goes on until a file upload starts or the queue is empty.
                        if (!pujadaIniciada)
                        {
                            procesarSeguentElement();
                        }
                    }
                    else
                    {
                        Funcions.escriureLog("(procesarSeguentElement) 5");

                        pujarFitxer((ElementFitxer)element);

                        // Set after pujarFitxer returns, because pujarFitxer itself clears the
                        // flag before starting the asynchronous request.
                        pujadaIniciada = true;
                    }
                }
                else
                {
                    Funcions.escriureLog("(procesarSeguentElement) 6");

                    pujadaIniciada = false;
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Puja un fitxer de la cua a jalrotor.
        /// </summary>
        /// <param name="element">Element a pujar.</param>
        public void pujarFitxer(ElementFitxer element)
        {
            try
            {
                if (!pujadaIniciada && !notificacioCreada)
                {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        Funcions.capturarExcepcio(ex);
                    }
                    
                    notificacioCreada = true;
                }

                Funcions.escriureLog("(pujarFitxer) 1");

                // A new client for each file gives every upload its own handlers and headers;
                // nothing is carried over from the previous client.
                this.client = new WebClient();
                this.client.UploadProgressChanged += new UploadProgressChangedEventHandler(client_UploadProgressChanged);
                this.client.UploadFileCompleted += new UploadFileCompletedEventHandler(client_UploadFileCompleted);

                // Cleared here and set again by the caller after this returns; the completion
                // handler clears it when the request ends.
                pujadaIniciada = false;

                // Precondition: element must be the last entry of elementsPujar, because this
                // removes the last entry and not element itself.
                elementsPujar.RemoveAt(elementsPujar.Count - 1);

                NameValueCollection nvc = new NameValueCollection();

                // A non-null rutaDinsCarpeta marks a file found inside a dropped folder; loose
                // files from afegirFitxer have null and are sent with rutaInterna "-1".
                if (element.rutaDinsCarpeta != null)
                {
                    nvc.Add("rutaDesti", element.rutaServidor);
                    nvc.Add("rutaInterna", element.rutaDinsCarpeta);

                    // The count is taken after removing this file, so it is the number still
                    // waiting. With three files queued, the first upload shows 2 remaining and the
                    // multiple-item title, and the last one shows the single-file title with an
                    // empty remaining text.
                    if (elementsPujar.Count > 0)
                    {
                        Funcions.escriureLog("(pujarFitxer) 2");

                        try
                        {
                            // Each text goes into the script as base64, which contains no quote
                            // characters, so names with apostrophes cannot end the single-quoted
                            // argument; the page script receives the encoded form.
                            string titolCorregit = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.afegirMultipleTitol"));
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + titolCorregit + "')");
                            string missatgeCorregit = Funcions.Base64Encode(element.nomFitxer);
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + missatgeCorregit + "')");
                            string elemenetsRestantsCorregit = Funcions.Base64Encode("<b>" + Traduccions.obtenirTraduccio("app.nativa.elementsRestants") + ": </b> " + elementsPujar.Count);
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarElementsRestants('" + elemenetsRestantsCorregit + "')");
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }
                    }
                    else
                    {
                        Funcions.escriureLog("(pujarFitxer) 3");

                        try
                        {
                            string titolCorregit = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.afegirArxiuSimpleTitol"));
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + titolCorregit + "')");
                            string missatgeCorregit = Funcions.Base64Encode(element.nomFitxer);
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + missatgeCorregit + "')");
                            string elemenetsRestantsCorregit = Funcions.Base64Encode("");
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarElementsRestants('" + elemenetsRestantsCorregit + "')");
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }
                    }
                }
                else
                {
                    Funcions.escriureLog("(pujarFitxer) 4");

                    if (elementsPujar.Count > 0)
                    {
                        Funcions.escriureLog("(pujarFitxer) 5");

                        try
                        {
                            string titolCorregit = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.afegirMultipleTitol"));
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + titolCorregit + "')");
                            string missatgeCorregit = Funcions.Base64Encode(element.nomFitxer);
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + missatgeCorregit + "')");
                            string elemenetsRestantsCorregit = Funcions.Base64Encode("<b>" + Traduccions.obtenirTraduccio("app.nativa.elementsRestants") + ": </b> " + elementsPujar.Count);
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarElementsRestants('" + elemenetsRestantsCorregit + "')");
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }
                    }
                    else
                    {
                        Funcions.escriureLog("(pujarFitxer) 6");

                        try
                        {
                            string titolCorregit = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.afegirArxiuSimpleTitol"));
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + titolCorregit + "')");
                            string missatgeCorregit = Funcions.Base64Encode(element.nomFitxer);
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + missatgeCorregit + "')");
                            string elemenetsRestantsCorregit = Funcions.Base64Encode("");
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarElementsRestants('" + elemenetsRestantsCorregit + "')");
                        }
                        catch (Exception ex)
                        {
                            Funcions.capturarExcepcio(ex);
                        }
                    }

                    nvc.Add("rutaDesti", element.rutaServidor);
                    nvc.Add("rutaInterna", "-1");
                }

                nvc.Add("accio", element.accio);

                // The destination, the inner path and the action travel as request headers, not in
                // the URL.
                this.client.Headers.Add(nvc);

                percentatgeActual = 0;

                // The destination is kept on the notification so that the completion handler can
                // report which server folder changed.
                notificacioPujar.rutaJalrotor = nvc.Get("rutaDesti");

                notificacioPujar.rutaLocalFitxer = element.rutaLocalFitxer;

                // The request goes to the pujar action with the user, that user's entry in
                // Constants.clausJalroTor and the seller fields in the query string.
                // UploadFileAsync returns at once, and the handlers wired above report the
                // progress and the result.
                this.client.UploadFileAsync(new Uri(
                     Constants.urlApiv3 + Path.AltDirectorySeparatorChar +
                     Constants.pluginAcces + "/pujar&u=" + element.usuariJalrotor + "&ps=" + Constants.clausJalroTor[element.usuariJalrotor] +
                     "&nomVenedor=" + Funcions.Base64Encode(nomVenedor) + "&codiVenedor=" + codiVenedor
                     ), element.rutaLocalFitxer);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Doubles the reported percentage and shows it only when it is at most 100 and higher than
        /// before. Example: 30 shows 60, a later 25 keeps 60, and 51 gives 102, which is ignored,
        /// so the bar stays where it was.
        /// </summary>
        void client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                if (e.ProgressPercentage > 0)
                {
                    if (e.ProgressPercentage * 2 <= 100)
                    {
                        if (e.ProgressPercentage * 2 > percentatgeActual)
                        {
                            percentatgeActual = e.ProgressPercentage * 2;
                        }
                    }
                }

                // The current value is sent on every event, even when it did not change.
                notificacioPujar.wcNotificacio.ExecuteScriptAsync("actualitzarPercentatge(" + percentatgeActual + ")");
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                System.Windows.Forms.MessageBox.Show("Error upload progress: " + ex.Message);
            }
        }

        /// <summary>
        /// Esdeveniment que es llança al completar la pujada.
        /// </summary>
        /// <param name="sender">WebClient sender.</param>
        /// <param name="e">Parametres d'upload.</param>
        void client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            // Cleared first so that a new upload may start whatever the outcome below.
            this.pujadaIniciada = false;
            try
            {
                Funcions.escriureLog("(client_UploadFileCompleted) 1");

                // e.Result is the server's reply body, read as UTF-8 text. Reading it after a
                // cancelled or failed request throws, which leads to the catch below.
                string resultat = System.Text.Encoding.UTF8.GetString(e.Result);

                // A reply of "1" means the file was stored, "-2" means the quota is exceeded, and
                // any other text is shown as an error.
                if (resultat == "1")
                {
                    Funcions.escriureLog("(client_UploadFileCompleted) 2");

                    // With more items waiting, the next one starts from here, so uploads chain one
                    // after another without any loop.
                    if (elementsPujar.Count > 0)
                    {
                        Funcions.escriureLog("(client_UploadFileCompleted) 3");

                        procesarSeguentElement();
                    }
                    else
                    {
                        Funcions.escriureLog("(client_UploadFileCompleted) 4");

                        elementsPujar.Clear();

                        try
                        {
                            string titolCorregit = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.afegirMultipleCompletatTitol"));
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTitol('" + titolCorregit + "')");
                            string missatgeCorregit = Funcions.Base64Encode(Traduccions.obtenirTraduccio("app.nativa.afegirMultipleCompletatSubtitol"));
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarTextMissatge('" + missatgeCorregit + "')");
                            string elemenetsRestantsCorregit = Funcions.Base64Encode("");
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("canviarElementsRestants('" + elemenetsRestantsCorregit + "')");
                            // With the queue empty, the notification shows the completed texts,
                            // and the destination folder of the last file is sent base64-encoded
                            // through Constants.pipeServer.
                            notificacioPujar.wcNotificacio.ExecuteScriptAsync("fitxerPujat()");
                            percentatgeActual = 0;

                            System.Diagnostics.Debug.Print("ALGO HA CANVIAT: " + notificacioPujar.rutaJalrotor);
                            Constants.pipeServer.SendMessage(Funcions.Base64Encode(notificacioPujar.rutaJalrotor));
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Err upload completed 1: " + ex.Message);
                        }

                        // Both flags are reset so that the next drop starts a fresh batch.
                        pujadaIniciada = false;
                        notificacioCreada = false;
                    }
                }
                else if (resultat == "-2")
                {
                    // On a quota or server error, all remaining items are discarded rather than
                    // retried.
                    Funcions.escriureLog("(client_UploadFileCompleted) 5");

                    string js = "var n = new Notificacions(); n.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.quotaExcedida") + "', {codiIcona: 'fa-hdd-o'});";
                    notificacioPujar.wcNotificacio.ExecuteScriptAsync(js);

                    elementsPujar.Clear();
                    pujadaIniciada = false;
                }
                else
                {
                    Funcions.escriureLog("(client_UploadFileCompleted) 6");

                    string js = "var n = new Notificacions(); n.crearNotContingut('Error: " + resultat + "', {codiIcona: 'fa-exclamation-triangle'});";
                    notificacioPujar.wcNotificacio.ExecuteScriptAsync(js);

                    elementsPujar.Clear();
                    pujadaIniciada = false;
                }
            }
            catch (Exception)
            {
                // A cancelled or failed upload has no result: the queue goes on with the next item,
                // unless a cancel has already started it on a new client.
                if (sender == client)
                {
                    procesarSeguentElement();
                }
            }
        }

        /// <summary>
        /// Afegeix un fitxer a la cua per pujar.
        /// </summary>
        /// <param name="rutaLocalFitxer">Ruta local del fitxer.</param>
        /// <param name="rutaActual">Ruta actual.</param>
        public void afegirFitxer(string rutaLocalFitxer, string rutaActual, string usuariJalrotor)
        {
            try
            {
                Funcions.escriureLog("(afegirFitxer) 1");

                Uri uri = new Uri(rutaLocalFitxer);

                string nomFitxer = Path.GetFileName(uri.ToString());

                // Names that fail Funcions.validarString are not queued.
                if (Funcions.validarString(nomFitxer))
                {
                    Funcions.escriureLog("(afegirFitxer) 2");

                    WebClient wc = new WebClient();

                    string rutaJalrotorFitxer = Funcions.Base64Encode(rutaActual + "/" + nomFitxer);

                    string url = Constants.urlApiv3 + Path.AltDirectorySeparatorChar +
                                Constants.pluginAcces + "/obtenirInfoFitxer&u=" + usuariJalrotor + "&ps=" + Constants.clausJalroTor[usuariJalrotor] +
                                "&r=" + rutaJalrotorFitxer + "&nomVenedor=" + Funcions.Base64Encode(nomVenedor) + "&codiVenedor=" + codiVenedor;

                    // DownloadString blocks until the server replies. Any failure in this method
                    // is logged, and the file is then simply left out of the queue.
                    string htmlCode = wc.DownloadString(url);

                    bool existeixFitxerJalrotor = false;

                    // A reply of "-1" means the name is free on the server. Despite its name,
                    // existeixFitxerJalrotor is true when the file does not exist.
                    if (htmlCode == "-1") // No existeix el fitxer a jalrotor
                    {
                        Funcions.escriureLog("(afegirFitxer) 3");

                        existeixFitxerJalrotor = true;
                    }

                    if (existeixFitxerJalrotor)
                    {
                        Funcions.escriureLog("(afegirFitxer) 4");

                        ElementFitxer element = new ElementFitxer(rutaLocalFitxer, nomFitxer, null, rutaActual, "normal");
                        element.usuariJalrotor = usuariJalrotor;
                        elementsPujar.Add(element);
                    }
                    else
                    {
                        Funcions.escriureLog("(afegirFitxer) 5");

                        // Stays "normal" if the dialog returns OK with a code other than 1 or 2.
                        String accioAFer = "normal";

                        // The user decides: choice 1 replaces the existing file, choice 2 keeps
                        // both, and closing the dialog without OK leaves the file out of the
                        // queue.
                        FitxerJaExisteix fitxerJaExisteix = new FitxerJaExisteix();
                        DialogResult resultat = fitxerJaExisteix.ShowDialog();
                        if (resultat == DialogResult.OK)
                        {
                            switch (fitxerJaExisteix.ValorRetorn)
                            {
                                case 1:
                                    {
                                        accioAFer = "substituir";
                                    }
                                    break;
                                case 2:
                                    {
                                        accioAFer = "conservar";
                                    }
                                    break;
                            }

                            ElementFitxer element = new ElementFitxer(rutaLocalFitxer, nomFitxer, null, rutaActual, accioAFer);
                            element.usuariJalrotor = usuariJalrotor;
                            elementsPujar.Add(element);
                        }
                        fitxerJaExisteix.Dispose();
                    }
                }
                else
                {
                    Funcions.escriureLog("(afegirFitxer) 6");

                    String js = "var n = new Notificacions(); n.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.fitxerConteCaractersNovalids").Replace("%1", nomFitxer) + "', {codiIcona: 'fa-exclamation-triangle'});";
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Afegeix un fitxer a la cua de pujada del recorregut d'una carpeta.
        /// </summary>
        /// <param name="rutaLocalFitxer">Ruta local del fitxer.</param>
        /// <param name="rutaDinsCarpeta">Ruta dins la carpeta.</param>
        /// <param name="rutaServidor">Ruta al servidor</param>
        /// <param name="accio">Acció a realitzar.</param>
        public void afegirFitxerCarpeta(string rutaLocalFitxer, string rutaDinsCarpeta, string rutaServidor, string accio, string usuariJalrotor)
        {
            try
            {
                Uri uri = new Uri(rutaLocalFitxer);

                string nomFitxer = Path.GetFileName(uri.ToString());

                // Folder contents are queued without a per-file server check or dialog; the action
                // chosen for the folder applies to each of its files.
                ElementFitxer element = new ElementFitxer(rutaLocalFitxer, nomFitxer, rutaDinsCarpeta, rutaServidor, accio);

                element.usuariJalrotor = usuariJalrotor;

                elementsPujar.Add(element);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Afegeix una carpeta a la cua de pujada.
        /// </summary>
        /// <param name="rutaLocalCarpeta">Ruta local de la carpeta.</param>
        /// <param name="accio">Accio del fitxer.</param>
        /// <param name="rutaActual">Ruta actual.</param>
        public void afegirCarpeta(string rutaLocalCarpeta, string accio, string rutaActual, string usuariJalrotor)
        {
            try
            {
                Uri uri = new Uri(rutaLocalCarpeta);

                string nomCarpeta = Path.GetFileName(uri.ToString());

                if (Funcions.validarString(nomCarpeta))
                {
                    WebClient wc = new WebClient();

                    // Same server check as in afegirFitxer, but for the folder path. The folder is
                    // queued as one ElementCarpeta and is expanded into files only when it is
                    // taken from the queue.
                    string rutaJalrotorCarpeta = Funcions.Base64Encode(rutaActual + "/" + nomCarpeta);

                    string url = Constants.urlApiv3 + Path.AltDirectorySeparatorChar +
                                 Constants.pluginAcces + "/obtenirInfoFitxer&u=" + usuariJalrotor + "&ps=" + Constants.clausJalroTor[usuariJalrotor] +
                                 "&r=" + rutaJalrotorCarpeta + "&nomVenedor=" + Funcions.Base64Encode(nomVenedor) + "&codiVenedor=" + codiVenedor;

                    string htmlCode = wc.DownloadString(url);

                    bool existeixFitxerJalrotor = false;

                    if (htmlCode == "-1") // No existeix el fitxer a jalrotor
                    {
                        existeixFitxerJalrotor = true;
                    }

                    if (existeixFitxerJalrotor)
                    {
                        ElementCarpeta element = new ElementCarpeta(rutaLocalCarpeta, nomCarpeta, rutaActual, accio);
                        element.usuariJalrotor = usuariJalrotor;
                        elementsPujar.Add(element);
                    }
                    else
                    {
                        CarpetaJaExisteix carpetaJaExisteix = new CarpetaJaExisteix();
                        DialogResult resultat = carpetaJaExisteix.ShowDialog();
                        if (resultat == DialogResult.OK)
                        {
                            carpetaJaExisteix.Close();
                            // Choice 1 merges into the existing folder. Choice 2 keeps both,
                            // asking the server for a new folder name under which the uploaded
                            // files are placed.
                            switch (carpetaJaExisteix.ValorRetorn)
                            {
                                case 1:
                                    {
                                        accio = "combinar";
                                    }
                                    break;
                                case 2:
                                    {
                                        accio = "conservar";

                                        nomCarpeta = obtenirNomFitxerCarpetaNou(nomCarpeta, usuariJalrotor, rutaActual);
                                    }
                                    break;
                            }

                            ElementCarpeta element = new ElementCarpeta(rutaLocalCarpeta, nomCarpeta, rutaActual, accio);
                            element.usuariJalrotor = usuariJalrotor;
                            elementsPujar.Add(element);
                        }
                        carpetaJaExisteix.Dispose();
                    }
                }
                else
                {
                    String js = "var n = new Notificacions(); n.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.carpetaConteCaractersNovalids").Replace("%1", nomCarpeta) + "', {codiIcona: 'fa-exclamation-triangle'});";
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Recorre tots els fitxers i subdirectoris de manera recursiva donada una carpeta inicial.
        /// </summary>
        /// <param name="rutaLocalCarpeta">Ruta local de la carpeta.</param>
        /// <param name="rutaServidor">Ruta que anirà a jalrotor.</param>
        /// <param name="rutaElementCarpeta">Ruta on es troba la carpeta.</param>
        public void recorrerDirectori(string rutaLocalCarpeta, string rutaServidor, string rutaElementCarpeta, string accio, string nomCarpetaConservar, string usuariJalrotor)
        {
            try
            {
                // The files of this folder are queued first, then each subfolder is walked with
                // the same arguments. rutaElementCarpeta therefore stays the dropped folder's root
                // throughout, while rutaLocalCarpeta moves down the tree.
                string[] files = Directory.GetFiles(rutaLocalCarpeta);

                foreach (string element in files)
                {
                    // Name of the folder being walked now, not of the dropped root; both go to
                    // Funcions.obtenirRutaDinsCarpeta to build the file's path inside the upload.
                    string nomCarpetaActual = (new DirectoryInfo(rutaLocalCarpeta)).Name;

                    if (accio == "conservar")
                    {
                        afegirFitxerCarpeta(element, Funcions.obtenirRutaDinsCarpeta(rutaElementCarpeta, nomCarpetaActual, element, nomCarpetaConservar), rutaServidor, accio, usuariJalrotor);
                    }
                    else
                    {
                        afegirFitxerCarpeta(element, Funcions.obtenirRutaDinsCarpeta(rutaElementCarpeta, nomCarpetaActual, element, null), rutaServidor, accio, usuariJalrotor);
                    }

                    if (!pujadaIniciada) // Iniciam la pujada de la carpeta: Només s'inicia la primera vegada que es troba un fitxer, la resta només s'afegeixen a la cua
                    {
                        // pujarFitxer takes the last entry, so the file just added is the one
                        // started. Example: with files f1 and f2 and nothing running, f1 is queued
                        // and sent at once, while f2 is only queued and waits for f1 to complete.
                        procesarElementsInici();
                    }
                }

                // Recorregut a cada subcarpeta existent, seguim el mateix proces
                string[] subDirectoris = Directory.GetDirectories(rutaLocalCarpeta);

                foreach (string element in subDirectoris)
                {
                    // An exception while walking a subfolder is caught inside that call and ends
                    // only that subfolder's walk; the parent goes on with its other subfolders.
                    recorrerDirectori(element, rutaServidor, rutaElementCarpeta, accio, nomCarpetaConservar, usuariJalrotor);
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        public void cancelarPujadaActual()
        {
            try
            {
                // Does nothing when no upload is in flight.
                if (pujadaIniciada)
                {
                    // CancelAsync makes the completion handler run with no readable result; its
                    // catch then moves on to the next item, as long as client still refers to this
                    // request.
                    client.CancelAsync();

                    // With nothing else queued, the notification window is closed.
                    if (elementsPujar.Count == 0)
                    {
                        notificacioPujar.Close();
                        pujadaIniciada = false;
                    }
                    else
                    {
                        // The next item is started here only when the client is no longer busy;
                        // while it is busy, the completion handler does it.
                        if (!client.IsBusy)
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

        public void cancelarCuaPujada()
        {
            try
            {
                // The queue is emptied after the cancel request, so when the cancelled request
                // completes, the handler finds nothing left to start and only clears the flag.
                client.CancelAsync();
                elementsPujar.Clear();
                pujadaIniciada = false;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        public string obtenirNomFitxerCarpetaNou(string nomActual, string usuariJalrotor, string rutaActual)
        {
            try
            {
                WebClient wc = new WebClient();
                // Asks the server's obtenirNomNouFitxerCarpeta action for a free name for
                // nomActual in rutaActual and returns the reply text unchanged as that name; a
                // failed request is logged and returns an empty string.
                string url = Constants.urlApiv3 + Path.AltDirectorySeparatorChar +
                          Constants.pluginAcces + "/obtenirNomNouFitxerCarpeta&u=" + usuariJalrotor + "&ps=" + Constants.clausJalroTor[usuariJalrotor] +
                          "&r=" + Funcions.Base64Encode(rutaActual) + "&nom=" + Funcions.Base64Encode(nomActual);

                string htmlCode = wc.DownloadString(url);

                return htmlCode;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }
        }
    }
}
