/*
 * Shows the configuration web page in a CefSharp browser and exposes the form itself to that page
 * as objecteNatiu. On Load, carregarWeb initialises CEF if needed and opens
 * rutaManager/web/web_conf/index.html, whose inicialitzar is then called with the language. The
 * page can read credentials and start asynchronous WebClient requests to the plugin configuration
 * API; a save result comes back through configuracioGuardada.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using System.IO;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Specialized;

namespace BridaRel.Finestres
{
    public class ConfiguracioJalrotor : Form
    {
        /// <summary>
        /// Stays null until carregarWeb finds index.html; the script calls below rely on it.
        /// </summary>
        public CefSharp.WinForms.ChromiumWebBrowser wcConfiguracio;
        public Jalrotor jalrotor;
        private System.ComponentModel.IContainer components = null;

        public ConfiguracioJalrotor(Jalrotor jalrotor)
        {
            InitializeComponent();
            this.jalrotor = jalrotor;
            // Set after InitializeComponent so the translated title replaces the designer one.
            this.Text = Traduccions.obtenirTraduccio("app.nativa.configuracioJalrotor");
        }

        protected void ConfiguracioJalrotor_Load(object sender, EventArgs e)
        {
            try
            {
                carregarWeb();
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        public void carregarWeb()
        {
            try
            {
                CefSettings cs = new CefSettings();
                cs.CefCommandLineArgs.Add("disable-gpu-vsync", "0");
                // CEF can be initialised only once per process, so this check lets the form be
                // opened again.
                if(!CefSharp.Cef.IsInitialized)
                {
                    CefSharp.Cef.Initialize(cs, true, true);
                }

                string rutaWeb = jalrotor.rutaManager + Path.DirectorySeparatorChar + "web" + Path.DirectorySeparatorChar + "web_conf" + Path.DirectorySeparatorChar + "index.html";
                if (File.Exists(rutaWeb))
                {
                    wcConfiguracio = new ChromiumWebBrowser(rutaWeb) { Dock = DockStyle.Fill };
                    wcConfiguracio.BrowserSettings.FileAccessFromFileUrlsAllowed = true;
                    wcConfiguracio.BrowserSettings.UniversalAccessFromFileUrlsAllowed = true;
                    wcConfiguracio.BrowserSettings.TextAreaResizeDisabled = true;
                    wcConfiguracio.BrowserSettings.ApplicationCacheDisabled = true;
                    
                    // L'objecte es registra abans que el navegador es creï en afegir-lo al formulari
                    wcConfiguracio.RegisterJsObject("objecteNatiu", this);

                    wcConfiguracio.FrameLoadEnd += wcConfiguracio_FrameLoadEnd;

                    this.Controls.Add(wcConfiguracio);
                }
                else
                {
                    MessageBox.Show("Error: No s'ha trobat la carpeta WEB, l'estic ananat a buscar a: " + rutaWeb);
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }
        /// <summary>
        /// Runs for every frame that finishes loading, so a reload or a child frame calls
        /// inicialitzar again.
        /// </summary>
        void wcConfiguracio_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            wcConfiguracio.ExecuteScriptAsync("inicialitzar('" + jalrotor.idioma + "')");
        }

        public void guardarConfiguracioEfac(string efacHabilitat, string urlEmpresa, string urlPortal)
        {
            // The Base64 seller name is escaped too, since Base64 can contain +, / and =, which
            // carry meaning in a query string.
            string url = Constants.urlApiv3 + '/' + Constants.pluginConfig + "/guardarConfig&u=" + jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor) 
                + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(jalrotor.nomVenedor)) + "&codiVenedor=" + jalrotor.codiVenedor;
            WebClient wc = new WebClient();
            // A new WebClient is created for each call; the response is handled later in
            // wcConfig_UploadValuesCompleted, not here.
            wc.UploadValuesCompleted += new UploadValuesCompletedEventHandler(wcConfig_UploadValuesCompleted);
            NameValueCollection parametres = new NameValueCollection();
            parametres.Add("efacHabilitat", efacHabilitat);
            parametres.Add("urlEmpresa", urlEmpresa);
            parametres.Add("urlPortal", urlPortal);
            wc.UploadValuesAsync(new Uri(url), parametres);
        }

        /// <summary>
        /// Reading e.Result throws when the request failed or was cancelled; that error is reported
        /// through capturarExcepcio, and the page gets no configuracioGuardada call.
        /// </summary>
        private void wcConfig_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            try
            {
                string resultat = Encoding.UTF8.GetString(e.Result);
                Debug.Print("Resultat de la peticio: " + resultat);
                wcConfiguracio.ExecuteScriptAsync("configuracioGuardada(" + JsonConvert.ToString(resultat, '\'') + ")");
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        /// <summary>
        /// Joins user and password with '|', so the page splits on that character; a '|' inside the
        /// user name would make the split ambiguous.
        /// </summary>
        public String obtenirCredencials()
        {
            return jalrotor.usuariJalrotor + "|" + jalrotor.contrasenyaJalrotor;
        }

        /// <summary>
        /// Uses the same query as guardarConfiguracioEfac but on obtenirConfig, sent as a GET with
        /// no body.
        /// </summary>
        public void obrirConfigEfac()
        {
            string url = Constants.urlApiv3 + '/' + Constants.pluginConfig + "/obtenirConfig&u=" + jalrotor.usuariJalrotor + "&ps=" + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor)
                + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(jalrotor.nomVenedor)) + "&codiVenedor=" + jalrotor.codiVenedor;
            WebClient wc = new WebClient();
            wc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(wcObtenirConfig_DownloadDataCompleted);
            wc.DownloadDataAsync(new Uri(url));
        }

        /// <summary>
        /// Decodes the response as UTF-8 and parses it as JSON; a failed request or malformed JSON
        /// is reported through capturarExcepcio.
        /// </summary>
        private void wcObtenirConfig_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                string resultat = Encoding.UTF8.GetString(e.Result);
                object config = JsonConvert.DeserializeObject(resultat);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Load is hooked here, so the browser is created only when the form first loads; the form
        /// is TopMost with an 800x600 minimum size.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfiguracioJalrotor));
            this.SuspendLayout();
            // 
            // ConfiguracioJalrotor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "ConfiguracioJalrotor";
            this.Text = "Configuració Jalrotor";
            this.TopMost = true;
            this.Load += new EventHandler(ConfiguracioJalrotor_Load);
            this.ResumeLayout(false);
        }
    }
}
