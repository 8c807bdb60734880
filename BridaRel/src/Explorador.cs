/*
 * Hosts a web-based file explorer in a WinForms window and bridges its page to native actions. The
 * constructor loads `index.html` from the manager folder into an offscreen web view. Once the
 * document is ready it binds a global `objecteNatiu` object whose calls all go through
 * `JSHandler`, which dispatches by method name. Downloads and file opening use direct HTTP calls
 * to the API; uploads, scans and opened-file registration become `|`-separated messages sent
 * through the shared `Constants.pipeClient`. `rutaFitxerObrir` and `clientDescarregarFitxerObrir`
 * tie each open-download to its completion and cancel handlers. The `control` and `shift` flags
 * carry modifier state from `KeyDown` to `KeyUp`.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Saraff.Twain;
using System.IO;
using System.Net;
using System.Threading;
using Awesomium.Windows.Forms;
using Awesomium.Core;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO.Pipes;
using System.Management;

namespace BridaRel
{
    /// <summary>
    /// The form is both the window and the native side of the page's script calls, so most of its
    /// methods run in response to JavaScript or WebClient events, not to WinForms controls.
    /// </summary>
    public class Explorador : System.Windows.Forms.Form
    {
        /// <summary>
        /// Supplies the credentials, vendor name and code, email, language and manager folder used
        /// in every URL, pipe message and page start-up, and holds the explorer's internal
        /// clipboard.
        /// </summary>
        private Jalrotor jalrotor;
        /// <summary>
        /// Created only in `inicialitzarEscaner`; this class uses it solely to learn whether the
        /// TWAIN data source manager can be opened.
        /// </summary>
        private Twain32 _twain;
        private Awesomium.Windows.Forms.WebSessionProvider wspExplorador;
        public Awesomium.Windows.Forms.WebControl wcExplorador;
        public String rutaInicial = "";
        private DateTime ultimaLectura = DateTime.MinValue;
        /// <summary>
        /// Set on a Control key-down and cleared on key-up, so key handlers can test for Ctrl
        /// combinations pressed while it is held.
        /// </summary>
        private Boolean control = false;
        private Boolean shift = false;
        /// <summary>
        /// Tracks whether the page console is shown, so Ctrl+Shift+C can toggle it by sending 0 or
        /// 1.
        /// </summary>
        private Boolean consolaEnsenyada = false;
        /// <summary>
        /// When true, `Constants.urlApiv3` points at the development API; Ctrl+Shift+T flips it.
        /// </summary>
        private Boolean entornTest = false;
        /// <summary>
        /// Replaced by each call to `descarregarFitxerObrir`, so `cancelarObrirFitxer` always
        /// cancels the most recently started open-download.
        /// </summary>
        private WebClient clientDescarregarFitxerObrir = new WebClient();
        /// <summary>
        /// Server path (`ruta/nom`) of the item being opened, written before its download starts
        /// and read by `client_DownloadFileCompleted` to register it over the pipe.
        /// </summary>
        private String rutaFitxerObrir = "";
        /// <summary>
        /// Permission level: 2 enables keyboard shortcuts and drag-and-drop upload and leaves
        /// opened files writable, 1 marks opened files read-only. The constructor overwrites the
        /// default.
        /// </summary>
        private int permisos = 2;
        /// <summary>
        /// Holds the single "about" window so a new request can close the previous one first.
        /// </summary>
        private Sobre finestraSobre = null;
        /// <summary>
        /// Cleared when opening the TWAIN manager fails; the page's scanner controls are hidden
        /// once the document is ready.
        /// </summary>
        private Boolean scannerOK = true;
        /// <summary>
        /// Passed to the page's `iniciarAplicacio` as the quoted string 'True' or 'False'.
        /// </summary>
        public Boolean esAccesRapid = false;

        private Boolean _isEnable = false;

        /// <summary>
        /// Builds the window and loads the page. The remaining set-up only happens when the page
        /// file exists. Any exception is passed to `capturarExcepcio`, leaving a form that may be
        /// only partly set up.
        /// </summary>
        public Explorador(Jalrotor jalrotor, String rutaInicial, int permisos)
        {
            try
            {
                this.jalrotor = jalrotor;
                this.rutaInicial = rutaInicial;
                this.permisos = permisos;
                // Must come first: it creates the web control and session provider configured
                // below and hooks `DocumentReady` before any page is loaded.
                InitializeComponent();

                // inicialitzem el Awesomium (explorador)
                WebPreferences wp = new WebPreferences
                {
                    Plugins = false,
                    SmoothScrolling = true,
                    AppCache = false,
                    CanScriptsAccessClipboard = true,
                    FileAccessFromFileURL = true,
                    UniversalAccessFromFileURL = true,
                    WebSecurity = false
                };
                // Preferences go on the session provider before `carregarPagina` sets `Source`, so
                // the page is loaded with scripting access to local files and the clipboard.
                this.wspExplorador.Preferences = wp;

                // Every script console message is echoed back into the page's own console view
                // through `WebViewConsole`.
                this.wcExplorador.ConsoleMessage += new Awesomium.Core.ConsoleMessageEventHandler(this.WebViewConsole);

                // drag&drop
                this.AllowDrop = true;
                // Drops are handled by the form: `DragEnter` accepts file lists and `DragDrop`
                // turns them into an upload message.
                this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Explorador_DragEnter);
                this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Explorador_DragDrop);

                // carregem la pàgina
                if (this.carregarPagina())
                {
                    // Key handling, scanner detection and the global values are set up only when
                    // the page was found; otherwise the form keeps its designer defaults.
                    this.MinimumSize = new System.Drawing.Size(800, 600);
                    // The keys are hooked on the web control, which has the focus, rather than on
                    // the form.
                    this.wcExplorador.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Explorador_KeyDown);
                    this.wcExplorador.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Explorador_KeyUp);

                    // Runs after the page load has started; the scanner result is applied in
                    // `WebViewOnDocumentReady`.
                    this.inicialitzarEscaner();

                    // informem a variables globals
                    Constants.usuariJalrotor = this.jalrotor.usuariJalrotor;
                    Constants.contrasenyaJalrotor = this.jalrotor.contrasenyaJalrotor;
                    Constants.codiVenedor = Convert.ToString(this.jalrotor.codiVenedor);
                    Constants.nomVenedor = this.jalrotor.nomVenedor;
                }
            }
            catch(Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Probes for a TWAIN data source manager. A failure only clears `scannerOK` and is not
        /// reported.
        /// </summary>
        private void inicialitzarEscaner()
        {
            try
            {                
                // The field now points at this new container, which `Dispose` will dispose
                // together with the `Twain32` registered in it.
                this.components = new System.ComponentModel.Container();
                _twain = new Saraff.Twain.Twain32(this.components);
                _twain.OpenDSM();
            }
            catch (Exception)
            {
                this.scannerOK = false;
            }
        }

        /// <summary>
        /// Sets the web view source to `&lt;rutaManager&gt;/web/index.html`, built with the
        /// platform separator. For example, `C:\App` gives `C:\App\web\index.html`. Returns true
        /// when the file exists; a missing file shows the searched path and returns false.
        /// </summary>
        private bool carregarPagina()
        {
            try
            {
                String rutaWeb = this.jalrotor.rutaManager + Path.DirectorySeparatorChar + "web" + Path.DirectorySeparatorChar + "index.html";
                if (System.IO.File.Exists(rutaWeb))
                {
                    // An absolute local path becomes a file URI, which is why the preferences
                    // allow file-URL access.
                    wcExplorador.Source = new Uri(rutaWeb);
                    return true;
                }
                else
                {
                    MessageBox.Show("Error: No s'ha trobat la carpeta WEB, l'estic ananat a buscar a: " + rutaWeb);
                    return false;
                }
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                return false;
            }
        }

        /// <summary>
        /// Forwards a console message into the page by calling `escriureConsola` with the text
        /// inside a single-quoted script literal.
        /// </summary>
        private void WebViewConsole(object sender, Awesomium.Core.ConsoleMessageEventArgs e)
        {
            try
            {
                // Backslashes are escaped first so the backslashes added for quotes and line
                // breaks are not doubled. For example, `It's` becomes `It\'s` and a line break
                // becomes `\n`. A null message is sent as an empty string.
                String missatgeConsola = (e.Message ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
                // The event may arrive off the UI thread; `Invoke` runs the script on the form's
                // thread in that case.
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() => {
                        wcExplorador.ExecuteJavascript("escriureConsola('" + missatgeConsola + "')");
                    }));
                }
                else
                {
                    wcExplorador.ExecuteJavascript("escriureConsola('" + missatgeConsola + "')");
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Runs once the page is ready and exposes the native methods to its scripts.
        /// </summary>
        private void WebViewOnDocumentReady(Object sender, UrlEventArgs urlEventArgs)
        {
            try
            {
                //remove listener
                wcExplorador.DocumentReady -= WebViewOnDocumentReady;

                // Calls made from the page as `objecteNatiu.<name>(...)` all arrive in
                // `JSHandler`.
                JSObject internalObject = (JSObject)wcExplorador.CreateGlobalJavascriptObject("objecteNatiu");

                //bind events
                internalObject.Bind("iniciarAplicacio", false, JSHandler);
                internalObject.Bind("obrirFitxer", false, JSHandler);
                internalObject.Bind("descarregarFitxer", false, JSHandler);
                internalObject.Bind("pujarFitxers", false, JSHandler);
                internalObject.Bind("pujarCarpeta", false, JSHandler);
                internalObject.Bind("escanejar", false, JSHandler);
                internalObject.Bind("seleccionarFontEscaner", false, JSHandler);
                internalObject.Bind("enviarCorreuNatiu", false, JSHandler);
                internalObject.Bind("cancelarObrirFitxer", false, JSHandler);
                internalObject.Bind("obrirEnllasCompartitExplorador", false, JSHandler);
                internalObject.Bind("obtenirTraduccio", true, JSHandler);
                internalObject.Bind("veureSobre", false, JSHandler);
                internalObject.Bind("obtenirNomFinestra", true, JSHandler);
                internalObject.Bind("afegirElementPortapapers", true, JSHandler);
                internalObject.Bind("obtenirElementsPortapapers", true, JSHandler);
                internalObject.Bind("esborrarPortapapers", true, JSHandler);
                internalObject.Bind("setAccioPortapapers", true, JSHandler);
                internalObject.Bind("getAccioPortapapers", true, JSHandler);
                internalObject.Bind("copiarEnllasPortapapers", false, JSHandler);

                // Runs after binding so the page can hide the scanner controls when
                // `inicialitzarEscaner` failed.
                if (!this.scannerOK) wcExplorador.ExecuteJavascript("ocultarEscaner()");
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Single dispatcher for every bound method, chosen by `args.MethodName`; an unmatched name
        /// does nothing. Arguments are read by position from `args.Arguments`, and most branches
        /// pass exceptions to `capturarExcepcio`.
        /// </summary>
        private void JSHandler(Object sender, JavascriptMethodEventArgs args)
        {
            if (args.MethodName == "obrirFitxer")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    // Argument 0 is the item's JSON description, argument 1 the folder shown in
                    // the page.
                    String objecteInfoFitxer = parameters[0].ToString();
                    String rutaActual = parameters[1].ToString();

                    // The JSON must provide at least `nom`, `ext` and `ruta`, which
                    // `obrirAppCorresponent` reads; a missing key throws and is caught below.
                    JObject objDades = JObject.Parse(objecteInfoFitxer);

                    this.obrirAppCorresponent(objDades, rutaActual);
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "descarregarFitxer")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    String objecteInfoFitxer = parameters[0].ToString();
                    String rutaActual = parameters[1].ToString();

                    JObject objDades = JObject.Parse(objecteInfoFitxer);

                    // cridem al diàleg del sistema de desar com cal
                    SaveFileDialog sfd = new SaveFileDialog();
                    // The save dialog starts with the item's own name.
                    sfd.FileName = objDades["nom"].ToString();
                    // Tests the raw JSON text, so any occurrence of `es_carpeta` selects the zip
                    // branch, whatever value it has.
                    if (objecteInfoFitxer.Contains("es_carpeta"))
                    {
                        // Folders come back from the server as a zip archive, so the dialog only
                        // offers `.zip`.
                        sfd.Filter = Traduccions.obtenirTraduccio("app.nativa.fitxer") + " (*.zip)|*.zip";
                        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // cridem la funcio de l'API per descarregar amb el backend
                            string nomFitxer = Path.GetFileName(sfd.FileName);
                            // Lets the page show the download as started, identified by the Base64
                            // of the chosen file name.
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("iniciarDescarregarFitxer('" + Funcions.Base64Encode(nomFitxer) + "')");
                            }));

                            // For folders, the `r` path uses the name chosen in the dialog, while
                            // `ract` carries the item's own `ruta/nom`. For example, folder
                            // `/docs` saved as `copia.zip` sends `r` as the Base64 of
                            // `/docs/copia.zip`.
                            String rutaEncriptada = Funcions.Base64Encode(rutaActual + Path.AltDirectorySeparatorChar + nomFitxer);
                            // Parameters follow the path with `&`. The password and Base64 values
                            // are passed through `Uri.EscapeDataString` because Base64 can contain
                            // `+`, `/` and `=`.
                            String urlDownload = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces +
                                "/descarregar&u=" + jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor) +
                                "&r=" + Uri.EscapeDataString(rutaEncriptada) + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(jalrotor.nomVenedor)) + 
                                "&codiVenedor=" + jalrotor.codiVenedor + "&ract=" + Uri.EscapeDataString(Funcions.Base64Encode(objDades["ruta"] + "/" + objDades["nom"]));

                            WebClient clientDescarregar = new WebClient();
                            clientDescarregar.DownloadProgressChanged += new DownloadProgressChangedEventHandler(clientDescarregar_DownloadProgressChanged);
                            clientDescarregar.DownloadFileCompleted += new AsyncCompletedEventHandler(clientDescarregar_DownloadFileCompleted);
                            // The chosen local path is both the target and the user token, so the
                            // progress and completion handlers can recover the file name from
                            // `e.UserState`. Each save uses its own WebClient, which
                            // `cancelarObrirFitxer` does not touch.
                            clientDescarregar.DownloadFileAsync(new Uri(urlDownload), sfd.FileName, sfd.FileName);
                        }
                    }
                    else
                    {
                        // Restricts the dialog to the item's extension. For example, `ext` "pdf"
                        // gives `<text> (*.pdf)|*.pdf`.
                        sfd.Filter = Traduccions.obtenirTraduccio("app.nativa.fitxer") + " (*." + objDades["ext"] + ")|*." + objDades["ext"];
                        if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // cridem la funcio de l'API per descarregar amb el backend
                            string nomFitxer = Path.GetFileName(sfd.FileName);
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("iniciarDescarregarFitxer('" + Funcions.Base64Encode(nomFitxer) + "')");
                            }));

                            // For files, `r` uses the item's original name, so renaming in the
                            // dialog only changes the local file name.
                            String rutaEncriptada = Funcions.Base64Encode(rutaActual + Path.AltDirectorySeparatorChar + objDades["nom"].ToString());
                            String urlDownload = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces + 
                                "/descarregar&u=" + jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor) +
                                "&r=" + Uri.EscapeDataString(rutaEncriptada) + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(jalrotor.nomVenedor)) + 
                                "&codiVenedor=" + jalrotor.codiVenedor;

                            WebClient clientDescarregar = new WebClient();
                            clientDescarregar.DownloadProgressChanged += new DownloadProgressChangedEventHandler(clientDescarregar_DownloadProgressChanged);
                            clientDescarregar.DownloadFileCompleted += new AsyncCompletedEventHandler(clientDescarregar_DownloadFileCompleted);
                            clientDescarregar.DownloadFileAsync(new Uri(urlDownload), sfd.FileName, sfd.FileName);                            
                        }
                    }
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "pujarFitxers")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    // Argument 0 is the server folder that will receive the uploaded files.
                    String rutaActual = parameters[0].ToString();

                    var fd = new System.Windows.Forms.OpenFileDialog();
                    fd.Multiselect = true;
                    // A throwaway TopMost form is the dialog owner, so the picker opens above
                    // other windows.
                    DialogResult resultat = fd.ShowDialog(new System.Windows.Forms.Form() { TopMost = true });
                    if (resultat == DialogResult.OK)
                    {
                        String[] files = fd.FileNames;
                        // Paths are joined with `;` and then Base64-encoded so they cannot collide
                        // with the `|` field separator. For example, `C:\a.txt` and `C:\b.txt`
                        // become `C:\a.txt;C:\b.txt` before encoding.
                        String arxius = String.Join(";", files);

                        // Code 1 message: `1|b64(folder)|user|b64(vendor name)|vendor
                        // code|b64(files)`; drag-and-drop builds the same format.
                        String missatge = "1|" + Funcions.Base64Encode(rutaActual) + "|" + this.jalrotor.usuariJalrotor +
                            "|" + Funcions.Base64Encode(this.jalrotor.nomVenedor) + "|" + this.jalrotor.codiVenedor +
                            "|" + Funcions.Base64Encode(arxius);

                        // The pipe steps here are shared by every sender in this class. If the
                        // pipe is not running, it is initialised and a fixed wait gives it time to
                        // connect. If it is running and connected, a missing client is rebuilt the
                        // same way. If it is running but `connectatPipe` is false, nothing is sent
                        // and no error is shown.
                        if (!Funcions.estaPipeArrencat())
                        {
                            // Clearing the client first means the check after the wait only passes
                            // if `inicialitzacioPipe` produced a new client.
                            Constants.pipeClient = null;
                            Funcions.inicialitzacioPipe();
                            // Blocks the calling thread for four seconds; the page stays
                            // unresponsive during the wait if this runs on the UI thread.
                            Thread.Sleep(4000);
                            if (Constants.pipeClient != null)
                            {
                                Constants.pipeClient.SendMessage(missatge);
                            }
                            else
                            {
                                this.Invoke(new Action(() => {
                                    wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                                }));
                            }
                        }
                        else
                        {
                            if (Constants.connectatPipe)
                            {                                
                                if (Constants.pipeClient != null)
                                {
                                    Constants.pipeClient.SendMessage(missatge);
                                }
                                else
                                {
                                    Constants.pipeClient = null;
                                    Funcions.inicialitzacioPipe();
                                    Thread.Sleep(4000);
                                    if (Constants.pipeClient != null)
                                    {
                                        Constants.pipeClient.SendMessage(missatge);
                                    }
                                    else
                                    {
                                        this.Invoke(new Action(() => {
                                            wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                                        }));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "pujarCarpeta")
            {
                // Same flow as `pujarFitxers` with code 2 and a single folder path. This branch
                // has no try block of its own.
                JSValue[] parameters = args.Arguments;
                String rutaActual = parameters[0].ToString();

                FolderBrowserDialog fd = new FolderBrowserDialog();
                DialogResult resultat = fd.ShowDialog(new System.Windows.Forms.Form() { TopMost = true });
                if (resultat == DialogResult.OK)
                {
                    // One selected folder, so the join below yields the path unchanged.
                    String[] files = new String[] { fd.SelectedPath };
                    String arxius = String.Join(";", files);
                    
                    String missatge = "2|" + Funcions.Base64Encode(rutaActual) + "|" + this.jalrotor.usuariJalrotor +
                        "|" + Funcions.Base64Encode(this.jalrotor.nomVenedor) + "|" + this.jalrotor.codiVenedor + 
                        "|" + Funcions.Base64Encode(arxius);

                    if (!Funcions.estaPipeArrencat())
                    {
                        Funcions.inicialitzacioPipe();
                        Thread.Sleep(4000);
                        if (Constants.pipeClient != null)
                        {
                            Constants.pipeClient.SendMessage(missatge);
                        }
                        else
                        {
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                            }));
                        }
                    }
                    else
                    {
                        if (Constants.connectatPipe)
                        {                            
                            if (Constants.pipeClient != null)
                            {
                                Constants.pipeClient.SendMessage(missatge);
                            }
                            else
                            {
                                Funcions.inicialitzacioPipe();
                                Thread.Sleep(4000);
                                if (Constants.pipeClient != null)
                                {
                                    Constants.pipeClient.SendMessage(missatge);
                                }
                                else
                                {
                                    this.Invoke(new Action(() => {
                                        wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                                    }));
                                }
                            }
                        }
                    }
                }
            }
            else if (args.MethodName == "escanejar")
            {
                try
                {                    
                    JSValue[] parameters = args.Arguments;
                    String rutaActual = parameters[0].ToString();

                    // Code 4 message: `4|b64(folder)|user|b64(vendor name)|vendor code`, with no
                    // file list. Nothing in this class drives `_twain` for the scan.
                    String missatge = "4|" + Funcions.Base64Encode(rutaActual) + "|" + this.jalrotor.usuariJalrotor +
                        "|" + Funcions.Base64Encode(this.jalrotor.nomVenedor) + "|" + this.jalrotor.codiVenedor;

                    if (!Funcions.estaPipeArrencat())
                    {
                        Funcions.inicialitzacioPipe();
                        Thread.Sleep(4000);
                        if (Constants.pipeClient != null)
                        {
                            Constants.pipeClient.SendMessage(missatge);
                        }
                        else
                        {
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                            }));
                        }
                    }
                    else
                    {
                        if (Constants.connectatPipe)
                        {                            
                            if (Constants.pipeClient != null)
                            {
                                Constants.pipeClient.SendMessage(missatge);
                            }
                            else
                            {
                                Funcions.inicialitzacioPipe();
                                Thread.Sleep(4000);
                                if (Constants.pipeClient != null)
                                {
                                    Constants.pipeClient.SendMessage(missatge);
                                }
                                else
                                {
                                    this.Invoke(new Action(() => {
                                        wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                                    }));
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "seleccionarFontEscaner")
            {
                try
                {
                    // Code 3 carries no fields at all.
                    String missatge = "3";

                    if (!Funcions.estaPipeArrencat())
                    {
                        Funcions.inicialitzacioPipe();
                        Thread.Sleep(4000);
                        if (Constants.pipeClient != null)
                        {
                            Constants.pipeClient.SendMessage(missatge);
                        }
                        else
                        {
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                            }));
                        }
                    }
                    else
                    {
                        if (Constants.connectatPipe)
                        {                            
                            if (Constants.pipeClient != null)
                            {
                                Constants.pipeClient.SendMessage(missatge);
                            }
                            else
                            {
                                Funcions.inicialitzacioPipe();
                                Thread.Sleep(4000);
                                if (Constants.pipeClient != null)
                                {
                                    Constants.pipeClient.SendMessage(missatge);
                                }
                                else
                                {
                                    this.Invoke(new Action(() => {
                                        wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                                    }));
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "enviarCorreuNatiu")
            {
                try
                {
                    this.enviarCorreuNatiu(args.Arguments);
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "cancelarObrirFitxer")
            {
                try
                {
                    this.cancelarObrirFitxer();
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "obrirEnllasCompartitExplorador")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    // Només s'obren enllaços web, mai un programa o un fitxer local
                    Uri enllas;
                    if (Uri.TryCreate(parameters[0].ToString(), UriKind.Absolute, out enllas) && (enllas.Scheme == Uri.UriSchemeHttp || enllas.Scheme == Uri.UriSchemeHttps))
                    {
                        // Starting a URL hands it to the system's default handler for that scheme.
                        System.Diagnostics.Process.Start(enllas.AbsoluteUri);
                    }
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "obtenirTraduccio")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    // Argument 0 is the translation key; the text is returned to the calling
                    // script.
                    args.Result = Traduccions.obtenirTraduccio(parameters[0].ToString());
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "iniciarAplicacio")
            {
                try
                {
                    // Starts the page with the session data. Strings go through
                    // `JsonConvert.ToString` with `'` as delimiter so embedded quotes are escaped,
                    // e.g. `O'Neil` becomes `'O\'Neil'`. `permisos` and `codiVenedor` are inserted
                    // as bare numbers, and `esAccesRapid` as 'True' or 'False'.
                    wcExplorador.ExecuteJavascript("iniciarAplicacio(" + JsonConvert.ToString(jalrotor.usuariJalrotor, '\'') + "," + JsonConvert.ToString(jalrotor.contrasenyaJalrotor, '\'') + "," + JsonConvert.ToString(rutaInicial, '\'') + ", " + permisos + ", " + JsonConvert.ToString(jalrotor.nomVenedor, '\'') + ", " + JsonConvert.ToString(jalrotor.emailVenedor, '\'') + ", " + jalrotor.codiVenedor + "," + JsonConvert.ToString(jalrotor.idioma, '\'') + ", '" + esAccesRapid + "');");
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "veureSobre")
            {
                try
                {
                    // Closing and replacing the previous window keeps at most one "about" window
                    // open.
                    if (this.finestraSobre != null)
                    {
                        this.finestraSobre.Close();
                        this.finestraSobre = null;
                    }
                    this.finestraSobre = new Sobre(jalrotor);
                    this.finestraSobre.Show();
                    this.finestraSobre.BringToFront();
                    this.finestraSobre.Focus();
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "obtenirNomFinestra")
            {
                // Returns the form title, which `InitializeComponent` sets to "Explorador" unless
                // other code changes it.
                args.Result = this.Text;
            }
            else if (args.MethodName == "afegirElementPortapapers")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    // The explorer's clipboard lives in `jalrotor`, separate from the system
                    // clipboard used by `copiarEnllasPortapapers`.
                    jalrotor.afegirElementPortapapers(parameters[0].ToString());
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "obtenirElementsPortapapers")
            {
                try
                {
                    args.Result = jalrotor.obtenirElementsPortapapers();
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "esborrarPortapapers")
            {
                try
                {
                    jalrotor.esborrarPortapapers();
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "setAccioPortapapers")
            {
                try
                {
                    JSValue[] parameters = args.Arguments;
                    jalrotor.setAccioPortapapers(parameters[0].ToString());
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "getAccioPortapapers")
            {
                try
                {
                    args.Result = jalrotor.getAccioPortapapers();
                }
                catch (Exception e)
                {
                    Funcions.capturarExcepcio(e);
                }
            }
            else if (args.MethodName == "copiarEnllasPortapapers")
            {
                JSValue[] parameters = args.Arguments;
                String url = parameters[0].ToString();
                // `Clipboard.SetText` rejects an empty string, and this branch has no try block.
                Clipboard.SetText(url);
            }
        }

        /// <summary>
        /// Opens an item for the user in three stages. First it asks the server whether the item
        /// exists, where "-1" means it does not. Streamable extensions are handed to a media player
        /// by URL. Other files use a per-user cache under the temp folder: a locked cached copy is
        /// reopened, an unlocked one is reused only if its MD5 matches the server's, and otherwise
        /// the file is downloaded.
        /// </summary>
        private void obrirAppCorresponent(JObject objDades, String rutaActual)
        {
            try
            {                
                // mirem primer que el fitxer és descarregable igual a Jalrotor, per mirar que existeix i que no es una carpeta
                WebClient wc = new WebClient();
                // Base64 of `rutaActual/nom`; decoded later to give the server path registered
                // over the pipe.
                String rutaFitxerTrencat = Funcions.Base64Encode(rutaActual + Path.AltDirectorySeparatorChar + objDades["nom"].ToString());
                String urlInfoFitxer = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces + "/obtenirInfoFitxer&u=" + jalrotor.usuariJalrotor + "&ps=" + jalrotor.contrasenyaJalrotor + "&r=" + rutaFitxerTrencat + "&nomVenedor=" + Funcions.Base64Encode(jalrotor.nomVenedor) + "&codiVenedor=" + jalrotor.codiVenedor;
                // Synchronous request: the caller waits for the server's reply.
                String resultat = wc.DownloadString(urlInfoFitxer);

                if (resultat != "-1")
                {
                    // Open stream if format is correct
                    if (Funcions.esFitxerStream(objDades["ext"].ToString()))
                    {
                        String rutaEncriptada = Funcions.Base64Encode(rutaActual + Path.AltDirectorySeparatorChar + objDades["nom"].ToString());
                        String urlDownload = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces + "/descarregar&u=" + jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor) + "&r=" + Uri.EscapeDataString(rutaEncriptada) + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(jalrotor.nomVenedor)) + "&codiVenedor=" + jalrotor.codiVenedor;
                        // The media player receives the download URL directly, so streamable files
                        // never go through the local cache.
                        System.Diagnostics.Process.Start("wmplayer", urlDownload);
                    }
                    else
                    {
                        String rutaTemp = Path.GetTempPath();
                        // Cache root is `<temp>/<nomCarpetaTempJalrotor>/<user>`, with the server
                        // folder nested below it. For example, `/docs` maps to `<root>/docs`;
                        // mixed separators are accepted by Windows and normalised by
                        // `dinsCarpeta`.
                        String carpetaBaseJalrotor = rutaTemp + Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor + Path.DirectorySeparatorChar + jalrotor.usuariJalrotor;
                        String rutaTempJalrotor = carpetaBaseJalrotor + Path.DirectorySeparatorChar + rutaActual;
                        // Both the folder and the file must resolve inside the user's cache root.
                        // A `rutaActual` or `nom` with `..` that climbs out of it, e.g. nom
                        // `..\..\x`, makes the method return without opening or reporting
                        // anything.
                        if (!dinsCarpeta(carpetaBaseJalrotor, rutaTempJalrotor) ||
                            !dinsCarpeta(carpetaBaseJalrotor, rutaTempJalrotor + Path.DirectorySeparatorChar + objDades["nom"].ToString()))
                        {
                            return;
                        }
                        Uri uriRutaTempJalrotor = new Uri(rutaTempJalrotor);
                        if (!Directory.Exists(rutaTempJalrotor))
                        {
                            System.IO.Directory.CreateDirectory(rutaTempJalrotor);
                        }
                        String fitxerCarpetaTemporal = rutaTempJalrotor + Path.DirectorySeparatorChar + objDades["nom"].ToString();
                        Uri fitxerCarpetaTemporalUri = new Uri(fitxerCarpetaTemporal);

                        if (System.IO.File.Exists(fitxerCarpetaTemporal))
                        {
                            // si el fitxer temporal està obert
                            if (Funcions.IsFileLocked(new FileInfo(fitxerCarpetaTemporal)))
                            {
                                // Only levels 2 and 1 change attributes; any other value leaves
                                // the file as it is.
                                if (permisos == 2)
                                {
                                    System.IO.File.SetAttributes(fitxerCarpetaTemporal, FileAttributes.Normal);
                                }
                                else if (permisos == 1)
                                {                                    
                                    System.IO.File.SetAttributes(fitxerCarpetaTemporal, FileAttributes.ReadOnly);
                                }
                                // afegim al pipe
                                this.afegirFitxerObertPipe(Funcions.Base64Decode(rutaFitxerTrencat), Funcions.GetMD5HashFromFile(fitxerCarpetaTemporal).ToLower());

                                // Starting a file path opens it with the application associated
                                // with its extension.
                                System.Diagnostics.Process.Start(fitxerCarpetaTemporal);
                            }
                            else
                            {
                                
                                // comparem que el md5 sigui idèntic al de la web
                                DateTime dateCreated = System.IO.File.GetCreationTime(fitxerCarpetaTemporal);
                                DateTime dateModified = System.IO.File.GetLastWriteTime(fitxerCarpetaTemporal);
                                DateTime dateAccessed = System.IO.File.GetLastAccessTime(fitxerCarpetaTemporal);
                                FileInfo fInfo = new FileInfo(fitxerCarpetaTemporal);

                                double dateCreatedTimestamp = Funcions.ConvertToTimestamp(dateCreated);
                                double dateModifiedTimestamp = Funcions.ConvertToTimestamp(dateModified);
                                double dateAccessedTimestamp = Funcions.ConvertToTimestamp(dateAccessed);

                                // amb el casting ens deixem tota la resta
                                int entDateCreatedTimestamp = (int)dateCreatedTimestamp;
                                int entDateModifiedTimestamp = (int)dateModifiedTimestamp;
                                long longFileSize = fInfo.Length;
                                int entDateAccessedTimestamp = (int)dateAccessedTimestamp;

                                // separem per | els valors de la web
                                String[] arrValorsFitxer = resultat.Split('|');
                                int entDateCreatedTimestampWeb = 0;
                                int entDateModifiedTimestampWeb = 0;
                                long entLongFileSizeWeb = 0;
                                int entDateAccessedTimestampWeb = 0;
                                String md5web = "";

                                // Any other field count returns without opening or reporting. A
                                // non-numeric field makes `Parse` throw, and the outer catch
                                // handles it.
                                if (arrValorsFitxer.Length == 5)
                                {
                                    entDateCreatedTimestampWeb = Int32.Parse(arrValorsFitxer[0]);
                                    entDateModifiedTimestampWeb = Int32.Parse(arrValorsFitxer[1]);
                                    // El servidor respon creació|modificació|accés|mida|md5
                                    entLongFileSizeWeb = Int64.Parse(arrValorsFitxer[3]);
                                    entDateAccessedTimestampWeb = Int32.Parse(arrValorsFitxer[2]);
                                    md5web = arrValorsFitxer[4];
                                }
                                else
                                {
                                    // no es correcte
                                    return;
                                }

                                // The local hash is lowercased but the server's is used as
                                // received. A server hash sent in uppercase never matches, so the
                                // file is downloaded again every time.
                                String md5Local = Funcions.GetMD5HashFromFile(fitxerCarpetaTemporal).ToLower();

                                if (md5Local.ToLower() != md5web)
                                {
                                    // cridem la funcio de l'API per descarregar amb el backend
                                    this.descarregarFitxerObrir(objDades["ruta"].ToString(), objDades["nom"].ToString());
                                }
                                else
                                {
                                    if (permisos == 2)
                                    {
                                        System.IO.File.SetAttributes(fitxerCarpetaTemporal, FileAttributes.Normal);
                                    }
                                    else if (permisos == 1)
                                    {                                        
                                        System.IO.File.SetAttributes(fitxerCarpetaTemporal, FileAttributes.ReadOnly);
                                    }
                                    // afegim al pipe
                                    this.afegirFitxerObertPipe(Funcions.Base64Decode(rutaFitxerTrencat), Funcions.GetMD5HashFromFile(fitxerCarpetaTemporal).ToLower());
                                    System.Diagnostics.Process.Start(fitxerCarpetaTemporal);
                                }
                            }
                        }
                        else
                        {
                            // cridem la funcio de l'API per descarregar amb el backend
                            this.descarregarFitxerObrir(objDades["ruta"].ToString(), objDades["nom"].ToString());
                        }                        
                    }
                }
                else
                {
                    // FITXER NO EXISTEIX
                    this.Invoke(new Action(() => {
                        // The file name is escaped with `PujadaFitxers.textPerScript` before
                        // replacing `%1`, because the message sits inside a single-quoted script
                        // literal.
                        String command = "var not = new Notificacions(); not.crearNotContingut('" + Traduccions.obtenirTraduccio("app.nativa.errorFitxerNoExisteix").Replace("%1", PujadaFitxers.textPerScript(objDades["nom"].ToString())) + "', {codiIcona: 'fa-exclamation-triangle'});";
                        this.wcExplorador.ExecuteJavascript(command);
                    }));
                }
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Downloads a file into the cache and lets `client_DownloadFileCompleted` open it. It
        /// rebuilds and re-checks the same cache path as `obrirAppCorresponent`, removes any stale
        /// copy, records the server path in `rutaFitxerObrir` and starts an asynchronous download.
        /// </summary>
        private void descarregarFitxerObrir(String rutaActual, String nomFitxer)
        {
            try
            {
                String rutaTemp = Path.GetTempPath();
                String carpetaBaseJalrotor = rutaTemp + Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor + Path.DirectorySeparatorChar + jalrotor.usuariJalrotor;
                String rutaTempJalrotor = carpetaBaseJalrotor + Path.DirectorySeparatorChar + rutaActual;
                if (!dinsCarpeta(carpetaBaseJalrotor, rutaTempJalrotor) ||
                    !dinsCarpeta(carpetaBaseJalrotor, rutaTempJalrotor + Path.DirectorySeparatorChar + nomFitxer))
                {
                    return;
                }
                // A fresh client per call keeps `cancelarObrirFitxer` aimed at this download and
                // attaches the handlers only once.
                clientDescarregarFitxerObrir = new WebClient();

                String rutaEncriptada = Funcions.Base64Encode(rutaActual + Path.AltDirectorySeparatorChar + nomFitxer);
                String urlDownload = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAcces + "/descarregar&u=" + jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor) + "&r=" + Uri.EscapeDataString(rutaEncriptada) + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(jalrotor.nomVenedor)) + "&codiVenedor=" + jalrotor.codiVenedor;

                clientDescarregarFitxerObrir.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                clientDescarregarFitxerObrir.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                Uri uriRutaTempJalrotor = new Uri(rutaTempJalrotor);
                if (!Directory.Exists(rutaTempJalrotor))
                {
                    System.IO.Directory.CreateDirectory(rutaTempJalrotor);
                }
                Uri fitxerCarpetaTemporalUri = new Uri(rutaTempJalrotor + Path.DirectorySeparatorChar + nomFitxer);
                if (System.IO.File.Exists(fitxerCarpetaTemporalUri.LocalPath))
                {
                    // The attribute is reset first because a copy marked read-only under
                    // permission 1 cannot be deleted.
                    System.IO.File.SetAttributes(fitxerCarpetaTemporalUri.LocalPath, FileAttributes.Normal);
                    System.IO.File.Delete(fitxerCarpetaTemporalUri.LocalPath);
                }                

                // La ruta del servidor és la de l'element que s'obre, encara que l'usuari navegui mentre es descarrega
                this.rutaFitxerObrir = rutaActual + "/" + nomFitxer;
                // The page shows the opening progress keyed by the Base64 of the file name,
                // matching `actualitzarPercentatgeObrir` and `acabarObrirFitxer`.
                this.wcExplorador.ExecuteJavascript("iniciarObrirFitxer('" + Funcions.Base64Encode(nomFitxer) + "')");
                // The local cache path is both the target and the user token, which the progress
                // and completion handlers read back from `e.UserState`.
                clientDescarregarFitxerObrir.DownloadFileAsync(new Uri(urlDownload), rutaTempJalrotor + Path.DirectorySeparatorChar + nomFitxer, rutaTempJalrotor + Path.DirectorySeparatorChar + nomFitxer);
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Reports whether `ruta` is `carpetaBase` itself or lies beneath it. Both are resolved
        /// with `GetFullPath` and stripped of trailing separators, then compared ignoring case. An
        /// invalid path makes `GetFullPath` throw into the caller's catch.
        /// </summary>
        private static bool dinsCarpeta(String carpetaBase, String ruta)
        {
            char[] separadors = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            String baseCompleta = Path.GetFullPath(carpetaBase).TrimEnd(separadors);
            String rutaCompleta = Path.GetFullPath(ruta).TrimEnd(separadors);
            return rutaCompleta.Equals(baseCompleta, StringComparison.OrdinalIgnoreCase) ||
                rutaCompleta.StartsWith(baseCompleta + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reports open-download progress to the page as a whole percentage with the Base64 file
        /// name.
        /// </summary>
        private void client_DownloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                double bytesIn = e.BytesReceived;
                double totalBytes = e.TotalBytesToReceive;
                // For example, 512 of 2048 bytes gives 25. A total of 0 gives infinity or NaN,
                // which makes `int.Parse` throw, so that update is skipped through the catch.
                double percentage = bytesIn / totalBytes * 100;
                // `UserState` is the absolute local path, so the URI's `LocalPath` gives it back
                // and `GetFileName` extracts the name.
                Uri urlPath = new Uri((String)e.UserState);
                String nomFitxer = Path.GetFileName(urlPath.LocalPath);
                this.Invoke(new Action(() => {
                    wcExplorador.ExecuteJavascript("actualitzarPercentatgeObrir(" + int.Parse(Math.Truncate(percentage).ToString()) + ", '" + Funcions.Base64Encode(nomFitxer) + "')");
                }));
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Ends an open-download. The page is always told the download finished, then cancelled or
        /// failed downloads stop. Successful ones get the permission attribute, are registered over
        /// the pipe and are launched. The two inner try blocks show message boxes instead of
        /// logging.
        /// </summary>
        private void client_DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {

            try
            {
                Uri urlPath = new Uri((String)e.UserState);
                String nomFitxer = Path.GetFileName(urlPath.LocalPath);

                // obtenim la ruta actual de l'jalrotor
                String rutaActual = this.rutaFitxerObrir;
                try
                {
                    this.Invoke(new Action(() => {
                        wcExplorador.ExecuteJavascript("acabarObrirFitxer('" + Funcions.Base64Encode(nomFitxer) + "')");
                    }));
                }
                catch (Exception erNotif)
                {
                    MessageBox.Show("Error notif: " + erNotif.Message);
                }
                // Una descàrrega cancel·lada o fallida no s'obre ni es registra
                if (e.Cancelled || e.Error != null)
                {
                    return;
                }
                try
                {
                    // The user token is the full local path passed to `DownloadFileAsync`.
                    String nomArxiuObert = (String)e.UserState;

                    if (permisos == 2)
                    {
                        System.IO.File.SetAttributes(nomArxiuObert, FileAttributes.Normal);
                    }
                    else if (permisos == 1)
                    {                        
                        System.IO.File.SetAttributes(nomArxiuObert, FileAttributes.ReadOnly);
                    }
                    // afegim a l'arxiu pipe
                    this.afegirFitxerObertPipe(rutaActual, Funcions.GetMD5HashFromFile(nomArxiuObert).ToLower());
                    System.Diagnostics.Process.Start(nomArxiuObert);
                }
                catch (Exception erObrir)
                {
                    MessageBox.Show("Error obrir fitxer: " + erObrir.Message);
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Progress for save-as downloads, computed as in `client_DownloadProgressChanged` but
        /// reported through `actualitzarPercentatgeDescarregar`.
        /// </summary>
        private void clientDescarregar_DownloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                double bytesIn = e.BytesReceived;
                double totalBytes = e.TotalBytesToReceive;
                double percentage = bytesIn / totalBytes * 100;
                Uri urlPath = new Uri((String)e.UserState);
                String nomFitxer = Path.GetFileName(urlPath.LocalPath);
                this.Invoke(new Action(()=>{
                    wcExplorador.ExecuteJavascript("actualitzarPercentatgeDescarregar(" + int.Parse(Math.Truncate(percentage).ToString()) + ", '" + Funcions.Base64Encode(nomFitxer) + "')");
                }));
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Tells the page a save-as download ended. It runs for completed, cancelled and failed
        /// downloads alike, since `e.Error` and `e.Cancelled` are not checked, and it opens
        /// nothing.
        /// </summary>
        private void clientDescarregar_DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {

            try
            {
                Uri urlPath = new Uri((String)e.UserState);
                String nomFitxer = Path.GetFileName(urlPath.LocalPath);

                // refresquem la llista d'elements
                this.Invoke(new Action(()=>{
                    this.wcExplorador.ExecuteJavascript("acabarDescarregarFitxer('" + Funcions.Base64Encode(nomFitxer) + "')");
                }));
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Only file lists get the Copy effect; other data keeps the default effect and cannot be
        /// dropped.
        /// </summary>
        private void Explorador_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    e.Effect = DragDropEffects.Copy;
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Uploads dropped files or folders into the folder the page currently shows, using the
        /// code 1 message and pipe steps of `pujarFitxers`.
        /// </summary>
        private void Explorador_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                String[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                // obtenim la ruta actual de l'jalrotor
                String rutaActual = "";
                this.Invoke(new Action(()=>{
                    // The target folder comes from the page at drop time, read synchronously
                    // through `obtenirRutaActual()`.
                    rutaActual = (String)wcExplorador.ExecuteJavascriptWithResult("obtenirRutaActual()");
                }));

                // Drops are ignored without permission level 2 or while the page shows
                // `/recycle_bin`.
                if (permisos == 2 && rutaActual != "/recycle_bin")
                {
                    String arxius = String.Join(";", files);

                    String missatge = "1|" + Funcions.Base64Encode(rutaActual) + "|" + this.jalrotor.usuariJalrotor + "|" + Funcions.Base64Encode(this.jalrotor.nomVenedor) +
                        "|" + this.jalrotor.codiVenedor + "|" + Funcions.Base64Encode(arxius);

                    if (!Funcions.estaPipeArrencat())
                    {
                        Funcions.inicialitzacioPipe();
                        Thread.Sleep(4000);
                        if (Constants.pipeClient != null)
                        {
                            Constants.pipeClient.SendMessage(missatge);
                        }
                        else
                        {
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                            }));
                        }
                    }
                    else
                    {
                        if (Constants.connectatPipe)
                        {                            
                            if (Constants.pipeClient != null)
                            {
                                Constants.pipeClient.SendMessage(missatge);
                            }
                            else
                            {
                                Funcions.inicialitzacioPipe();
                                Thread.Sleep(4000);
                                if (Constants.pipeClient != null)
                                {
                                    Constants.pipeClient.SendMessage(missatge);
                                }
                                else
                                {
                                    this.Invoke(new Action(() => {
                                        wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                                    }));
                                }
                            }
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
        /// Maps keys to page actions only at permission level 2. The if/else chain runs at most one
        /// action per key press. Delete is checked with Shift before the plain case, so
        /// Shift+Delete deletes permanently. The Ctrl+Shift combinations are tested after the
        /// chain, so Ctrl+Shift+C both runs the copy action and toggles the console.
        /// </summary>
        private void Explorador_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (this.permisos == 2)
                {
                    if (e.KeyCode == Keys.ControlKey)
                    {
                        this.control = true;
                    }
                    else if (e.KeyCode == Keys.X && this.control == true)
                    {
                        String comanda = "guardarFuncioMoure();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.C && this.control == true)
                    {
                        String comanda = "guardarFuncioCopiar();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.V && this.control == true)
                    {
                        String comanda = "executarFuncioPegar();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.F2 && this.control == false)
                    {
                        String comanda = "var a = new Acces(); a.reanomenar();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.Escape && this.control == false)
                    {
                        String comanda = "var e = new Explorador(); e.esborrarSeleccioEsc();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.Delete && this.shift == true)
                    {
                        String comanda = "var a = new Acces(); a.esborrarPermanent();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.Delete && this.control == false)
                    {
                        String comanda = "var a = new Acces(); a.esborrar();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }
                    else if (e.KeyCode == Keys.F5 && this.control == false)
                    {
                        String comanda = "cridaRefresc();";
                        wcExplorador.ExecuteJavascript(comanda);
                    }

                    // Set after the chain, so the Shift press itself triggers nothing and only
                    // later keys see it.
                    if (e.KeyCode == Keys.ShiftKey)
                    {
                        this.shift = true;
                    }
                    if (e.KeyCode == Keys.C && this.control == true && this.shift == true)
                    {
                        if (this.consolaEnsenyada)
                        {
                            this.consolaEnsenyada = false;
                            this.wcExplorador.ExecuteJavascript("mostrarOcultarConsola(0)");
                        }
                        else
                        {
                            this.consolaEnsenyada = true;
                            this.wcExplorador.ExecuteJavascript("mostrarOcultarConsola(1)");
                        }
                    }
                    // Switches `Constants.urlApiv3` for the whole program between the production
                    // and development addresses. It shows or removes a fixed `notTest`
                    // notification and passes the new base to the page.
                    if (e.KeyCode == Keys.T && this.control == true && this.shift == true)
                    {
                        if (this.entornTest)
                        {
                            this.entornTest = false;
                            Constants.urlApiv3 = "https://apiv3.filehub.example/";
                            wcExplorador.ExecuteJavascript("var not = new Notificacions();not.esborrarNotificacio('notTest')");
                            wcExplorador.ExecuteJavascript("canviarEntorn('" + Constants.urlApiv3 + "')");
                        }
                        else
                        {
                            this.entornTest = true;
                            Constants.urlApiv3 = "http://dev.apiv3.filehub.example/";
                            wcExplorador.ExecuteJavascript("var not = new Notificacions();not.crearNotContingut('AVIS: ENTORN DE DESENVOLUPAMENT', {codiIcona: 'fa-exclamation-triangle', fixa: true, idNot: 'notTest'});");
                            wcExplorador.ExecuteJavascript("canviarEntorn('" + Constants.urlApiv3 + "')");
                        }
                    }
                    // Sends code 6 only over an existing client; unlike the other senders it never
                    // initialises the pipe.
                    if (e.KeyCode == Keys.P && this.control == true && this.shift == true)
                    {
                        if (Constants.pipeClient != null)
                        {
                            String missatge = "6";
                            Constants.pipeClient.SendMessage(missatge);

                        }
                        else
                        {
                            MessageBox.Show("PIPE NO CONNECTAT");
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
        /// Clears the modifier flags at any permission level, so a modifier released here never
        /// leaves a flag set.
        /// </summary>
        private void Explorador_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                this.control = false;
            }
            if (e.KeyCode == Keys.ShiftKey)
            {
                this.shift = false;
            }
        }

        /// <summary>
        /// Cancelling makes the pending open-download complete with `e.Cancelled`, so
        /// `client_DownloadFileCompleted` neither opens nor registers the file.
        /// </summary>
        private void cancelarObrirFitxer()
        {
            try
            {
                clientDescarregarFitxerObrir.CancelAsync();
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Opens the default mail client with argument 0 as the body, preceded by an encoded
        /// carriage return. A missing argument throws and is caught.
        /// </summary>
        private void enviarCorreuNatiu(JSValue[] valors)
        {
            try
            {
                System.Diagnostics.Process.Start("mailto:?body=%0D" + valors[0].ToString());
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Registers an opened file with code 5: `5|b64(server path)|md5|b64(vendor name)|vendor
        /// code`. It uses the same pipe steps as the uploads. It has no try block; its callers'
        /// catches handle exceptions.
        /// </summary>
        private void afegirFitxerObertPipe(String rutaSenceraJalrotor, String md5)
        {
            String missatge = "5|" + Funcions.Base64Encode(rutaSenceraJalrotor) + "|" + md5 + "|" + Funcions.Base64Encode(this.jalrotor.nomVenedor) +
                "|" + this.jalrotor.codiVenedor;

            if (!Funcions.estaPipeArrencat())
            {
                Funcions.inicialitzacioPipe();
                Thread.Sleep(4000);
                if (Constants.pipeClient != null)
                {
                    Constants.pipeClient.SendMessage(missatge);
                }
                else
                {
                    this.Invoke(new Action(() => {
                        wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                    }));
                }
            }
            else
            {
                if (Constants.connectatPipe)
                {
                    if (Constants.pipeClient != null)
                    {
                        Constants.pipeClient.SendMessage(missatge);
                    }
                    else
                    {
                        Funcions.inicialitzacioPipe();
                        Thread.Sleep(4000);
                        if (Constants.pipeClient != null)
                        {
                            Constants.pipeClient.SendMessage(missatge);
                        }
                        else
                        {
                            this.Invoke(new Action(() => {
                                wcExplorador.ExecuteJavascript("comunicarError('fa-exclamation-triangle', 'Error: No se puede completar la acción, intentelo mas tarde')");
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes whatever container `components` refers to at that moment; after
        /// `inicialitzarEscaner` that is the container holding `_twain`.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Assigned in `InitializeComponent` and replaced in `inicialitzarEscaner`.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates an offscreen web control that fills the form and registers it with the session
        /// provider, so the preferences set in the constructor apply to it. `DocumentReady` is
        /// hooked here, before any source is set, so the first load triggers the binding.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Explorador));
            this.wcExplorador = new Awesomium.Windows.Forms.WebControl(this.components);
            this.wspExplorador = new Awesomium.Windows.Forms.WebSessionProvider(this.components);
            this.SuspendLayout();
            // 
            // wcExplorador
            // 
            this.wcExplorador.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wcExplorador.Location = new System.Drawing.Point(0, 0);
            this.wcExplorador.Size = new System.Drawing.Size(1297, 535);
            this.wcExplorador.TabIndex = 0;
            this.wcExplorador.ViewType = Awesomium.Core.WebViewType.Offscreen;
            this.wcExplorador.DocumentReady += new Awesomium.Core.UrlEventHandler(this.WebViewOnDocumentReady);
            // 
            // wspExplorador
            // 
            this.wspExplorador.Views.Add(this.wcExplorador);
            // 
            // Explorador
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1297, 535);
            this.Controls.Add(this.wcExplorador);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Explorador";
            this.Text = "Explorador";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
