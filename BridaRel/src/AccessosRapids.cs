/*
 * Hosts the local quick-access HTML page in an Awesomium web control and connects it to the shared
 * Jalrotor object. After the first document is ready, a global objecteNatiu object routes the
 * page's iniciarAplicacio and navegar calls to JSHandler. The first call sends credentials, seller
 * data and language back into the page. The second forwards a path, a permission level and a
 * display name to navegarAccesRapid.
 */
using System;
using System.Windows.Forms;
using Awesomium.Core;
using System.IO;
using Newtonsoft.Json;

namespace BridaRel
{
    public class AccessosRapids : Form
    {
        private Jalrotor jalrotor;
        private Awesomium.Windows.Forms.WebControl wcAccessosRapids;
        private Awesomium.Windows.Forms.WebSessionProvider wspAccessosRapids;
        private int codVenedor = 0;
        private System.ComponentModel.IContainer components = null;

        public AccessosRapids(Jalrotor jalrotor, int codVenedor)
        {
            this.jalrotor = jalrotor;
            this.codVenedor = codVenedor;
            WebPreferences.Default.UniversalAccessFromFileURL = true;//Necesaria para que cargue bien el webview
            InitializeComponent();
            wcAccessosRapids.ConsoleMessage += new ConsoleMessageEventHandler(WebViewConsole);
            WebSession webSession = WebCore.CreateWebSession(WebPreferences.Default);
            // The cache is cleared only when the page file was found; otherwise the control stays
            // on about:blank.
            if (carregarPagina())
            {
                webSession.ClearCache();
            }
            this.Text = Traduccions.obtenirTraduccio("app.accessosrapids.accessosrapids");
        }

        /// <summary>
        /// Navigates to rutaManager/web/accessosRapids.html if that file exists; otherwise it shows
        /// the path it searched and returns false.
        /// </summary>
        private bool carregarPagina()
        {
            string rutaWeb = jalrotor.rutaManager + Path.DirectorySeparatorChar + "web" + Path.DirectorySeparatorChar + "accessosRapids.html";
            if (File.Exists(rutaWeb))
            {
                wcAccessosRapids.Source = new Uri(rutaWeb);
                return true;
            }
            else
            {
                MessageBox.Show("Error: No s'ha trobat la carpeta WEB, l'estic ananat a buscar a: " + rutaWeb);
                return false;
            }
        }

        private void WebViewConsole(object sender, ConsoleMessageEventArgs e)
        {
            MessageBox.Show("Msg consola: " + e.Message);
        }

        void WebViewOnDocumentReady(object sender, UrlEventArgs urlEventArgs)
        {
            // Unsubscribes first so objecteNatiu and its bindings are created only once.
            wcAccessosRapids.DocumentReady -= WebViewOnDocumentReady;

            JSObject obj = (JSObject)wcAccessosRapids.CreateGlobalJavascriptObject("objecteNatiu");
            obj.Bind("iniciarAplicacio", true, JSHandler); //Funcions de Javascript que estaran lligades amb C#
            obj.Bind("navegar", true, JSHandler);
        }

        /// <summary>
        /// Values go in as single-quoted JSON string literals, so quotes inside them stay within
        /// the script string, while codVenedor goes in as a bare number. Any other method name is
        /// ignored.
        /// </summary>
        private void JSHandler(object sender, JavascriptMethodEventArgs args)
        {
            if (args.MethodName == "iniciarAplicacio")
            {
                wcAccessosRapids.ExecuteJavascript("iniciarAplicacio(" + JsonConvert.ToString(jalrotor.usuariJalrotor, '\'') + "," + JsonConvert.ToString(jalrotor.contrasenyaJalrotor, '\'') + ", "
                    + JsonConvert.ToString(jalrotor.nomVenedor, '\'') + ", " + JsonConvert.ToString(jalrotor.emailVenedor, '\'') + ", " + codVenedor + "," + JsonConvert.ToString(jalrotor.idioma, '\'') + ");");
            }
            else if (args.MethodName == "navegar")
            {
                // Needs three arguments: a missing one throws on indexing, and a non-numeric
                // second one makes Convert.ToInt32 throw FormatException.
                JSValue[] paramList = args.Arguments;
                string rutaNavegar = paramList[0].ToString();
                int permisos = Convert.ToInt32(paramList[1].ToString());
                string nomMostrar = paramList[2].ToString();

                jalrotor.navegarAccesRapid(rutaNavegar, permisos, nomMostrar);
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
        /// DocumentReady is hooked here, before the constructor replaces the about:blank Source.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccessosRapids));
            wcAccessosRapids = new Awesomium.Windows.Forms.WebControl(components);
            wspAccessosRapids = new Awesomium.Windows.Forms.WebSessionProvider(components);
            this.SuspendLayout();
            // 
            // wcAccessosRapids
            // 
            wcAccessosRapids.Dock = DockStyle.Fill;
            wcAccessosRapids.Location = new System.Drawing.Point(0, 0);
            wcAccessosRapids.Size = new System.Drawing.Size(693, 290);
            wcAccessosRapids.Source = new Uri("about:blank", UriKind.Absolute);
            wcAccessosRapids.TabIndex = 0;
            wcAccessosRapids.ViewType = WebViewType.Window;
            wcAccessosRapids.DocumentReady += new UrlEventHandler(WebViewOnDocumentReady);
            // 
            // wspAccessosRapids
            // 
            wspAccessosRapids.Views.Add(wcAccessosRapids);
            // 
            // AccessosRapids
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(693, 290);
            this.Controls.Add(wcAccessosRapids);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "AccessosRapids";
            this.Text = "AccessosRapids";
            this.ResumeLayout(false);
        }
    }
}
