/*
 * Borderless, topmost notification window with rounded corners and a drop shadow, hosting a
 * Chromium browser that shows a local HTML page. The constructor stores the offsets chosen by
 * GestorNotificacions and builds the page path under Constants.rutaManager. Notificacio_Load then
 * places the window, shapes it, creates the browser, adds the shadow and fades in. The page
 * receives this object as objecteNatiu, so its script can call cancelarTot, cancelarUn and
 * callbackNotificacio. These run the owner's actions, close the window, or remove it after a delay
 * and restack the others.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CefSharp.WinForms;
using CefSharp;
using ZalbeTix.Utils;

namespace ZalbeTix.Notificacions
{
    public class Notificacio : Form
    {
        /// <summary>
        /// Gdi32 call that returns a region with rounded corners. Notificacio_Load passes it the
        /// window size and a 5×5 corner ellipse, then turns the result into the form's Region.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect,
            int nTopRect,
            int nRightRect,
            int nBottomRect,
            int nWidthEllipse,
            int nHeightEllipse

        );

        //acció que es executada quan ens fan servir un comando
        public Action accioTancarTot = null;
        /// <summary>
        /// Run by cancelarUn and skipped when null. accioTancarTot is likewise optional and runs
        /// before cancelarTot closes the window.
        /// </summary>
        public Action accioCancelarUn = null;

        public ChromiumWebBrowser wcNotificacio;
        /// <summary>
        /// Distance in pixels between the bottom of the primary working area and the window's
        /// bottom edge, as computed by GestorNotificacions.
        /// </summary>
        public int altura = 0;
        /// <summary>
        /// Gap in pixels between the window and the right edge of the working area.
        /// Notificacio_Load subtracts it from x.
        /// </summary>
        public int amplada = 0;
        public string rutaPagina = "";
        /// <summary>
        /// When true, callbackNotificacio unregisters and closes the window after the delay. When
        /// false that method does nothing.
        /// </summary>
        public bool tancarAutomaticament;
        /// <summary>
        /// Assigned by GestorNotificacions after construction and used to find this window in its
        /// list.
        /// </summary>
        public int id = 0;

        public Notificacio()
        {
            InitializeComponent();
        }

        public Notificacio(int altura, int amplada, int tipus, bool tancarAutomaticament) : base()
        {
            InitializeComponent();
            this.altura = altura;
            this.amplada = amplada;
            this.tancarAutomaticament = tancarAutomaticament;

            //ens guardem la ruta de la pàgina que carregarem
            switch (tipus)
            {
                case 1:
                    // The path is rutaManager/web/notificacions/<folder>/index.html, built with
                    // the platform separator. rutaManager is set by the configuration command, so
                    // that command must arrive before a notification is created.
                    rutaPagina = Constants.rutaManager + System.IO.Path.DirectorySeparatorChar + "web" + System.IO.Path.DirectorySeparatorChar + "notificacions" + System.IO.Path.DirectorySeparatorChar + "guardarFitxer" + System.IO.Path.DirectorySeparatorChar + "index.html";
                    break;
                case 2:
                    rutaPagina = Constants.rutaManager + System.IO.Path.DirectorySeparatorChar + "web" + System.IO.Path.DirectorySeparatorChar + "notificacions" + System.IO.Path.DirectorySeparatorChar + "guardarFitxer" + System.IO.Path.DirectorySeparatorChar + "index.html";
                    break;
                case 3:
                    rutaPagina = Constants.rutaManager + System.IO.Path.DirectorySeparatorChar + "web" + System.IO.Path.DirectorySeparatorChar + "notificacions" + System.IO.Path.DirectorySeparatorChar + "guardarFitxer" + System.IO.Path.DirectorySeparatorChar + "index.html";
                    break;
            }

            //creem els events més importants
            FormClosing += new FormClosingEventHandler(Notificacio_FormClosing);
        }

        protected void Notificacio_FormClosing(object sender, FormClosingEventArgs e)
        {
            fade_out(); //iniciem animació de sortida
        }

        public void carregarWeb()
        {
            try
            {
                //inicialitzem el motor del ChromiumWebBrowser
                var setting = new CefSettings();
                setting.CefCommandLineArgs.Add("disable-gpu-vsync", "0");

                //inicialitzem el chromium
                if (!Cef.IsInitialized)
                {
                    Cef.Initialize(setting, true, true); //Perform dependency check to make sure all relevant resources are in our output directory.
                }

                //carreguem la pàgina de ChromiumWebBrowser i interessants configuracions
                if (System.IO.File.Exists(this.rutaPagina))
                {
                    wcNotificacio = new ChromiumWebBrowser(rutaPagina);
                    wcNotificacio.Dock = DockStyle.Fill;

                    wcNotificacio.BrowserSettings.FileAccessFromFileUrlsAllowed = true;
                    wcNotificacio.BrowserSettings.UniversalAccessFromFileUrlsAllowed = true;
                    wcNotificacio.BrowserSettings.TextAreaResizeDisabled = true;
                    wcNotificacio.BrowserSettings.ApplicationCacheDisabled = true;

                    Controls.Add(wcNotificacio);

                    //li donem accés a l'owner
                    wcNotificacio.RegisterJsObject("objecteNatiu", this);
                }
                else
                {
                    MessageBox.Show("Error: No s'ha trobat la carpeta WEB, l'estic ananat a buscar a: " + this.rutaPagina);
                }
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        protected void Notificacio_Load(object sender, EventArgs e)
        {
            this.StartPosition = FormStartPosition.Manual;

            //obtenim la posicio on va el form
            int width = Screen.PrimaryScreen.WorkingArea.Width - this.Width;
            // Bottom-right placement: x = working width − window width − amplada, and y = working
            // height − window height − altura. For example, 1920 − 395 − 10 gives x = 1515.
            int height = Screen.PrimaryScreen.WorkingArea.Height - this.Height;

            width -= this.amplada;
            height -= this.altura;

            //posem el form a la posició bona
            this.Bounds = new System.Drawing.Rectangle(width, height, this.Width, this.Height);

            //fem la finestra rodona
            this.Region = System.Drawing.Region.FromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 5, 5));

            //carreguem la pàgina
            this.carregarWeb();

            // Shadow with blur 15, spread −6 and semi-transparent black. Its offsets are set next,
            // and RefreshShadow applies them.
            this.shadow = new Dropshadow(this)
            {
                ShadowBlur = 15,
                ShadowSpread = -6,
                ShadowColor = Color.FromArgb(120, 0, 0, 0)
            };

            shadow.ShadowV = -1;
            shadow.ShadowH = -1;

            shadow.RefreshShadow(true);
            shadow.BringToFront();

            //fem la animació d'entrada
            fade_in();
        }

        /// <summary>
        /// Runs accioTancarTot if set, then closes the window through the main form's Invoke, so
        /// Close happens on the UI thread whichever thread calls this.
        /// </summary>
        public void cancelarTot()
        {
            if (this.accioTancarTot != null)
            {
                this.accioTancarTot();
            }

            Constants.instanciaPrincipal.Invoke((MethodInvoker)delegate {
                Close();
            });
        }

        /// <summary>
        /// Only runs accioCancelarUn; the window stays open.
        /// </summary>
        public void cancelarUn()
        {
            if (this.accioCancelarUn != null)
            {
                this.accioCancelarUn();
            }
        }

        public void setAccioTancarTot(Action accio)
        {
            this.accioTancarTot = accio;
        }

        public void setAccioCancelarUn(Action accio)
        {
            this.accioCancelarUn = accio;
        }

        public float FadeIn = 0;
        public float FadeOut = 0;

        /// <summary>
        /// Raises Opacity from 0 in 0.1 steps, repainting and pausing 20 ms each time. The loop
        /// stops once the value passes 0.96, so the last value set is about 0.9, after roughly 200
        /// ms, and the calling thread is blocked throughout.
        /// </summary>
        public void fade_in()
        {
            FadeIn = 0;
            while (FadeIn <= 0.96)
            {
                this.Opacity = FadeIn;
                this.Refresh();
                System.Threading.Thread.Sleep(20);//liner the effect
                FadeIn += 0.1F;
            }
        }

        /// <summary>
        /// Lowers Opacity from 0.9 to 0.1 in 0.1 steps, 20 ms apart, about 180 ms in all, blocking
        /// the caller the same way fade_in does.
        /// </summary>
        public void fade_out()
        {
            FadeOut = 90;
            while (FadeOut >= 10)
            {
                this.Opacity = FadeOut / 100;
                this.Refresh();
                System.Threading.Thread.Sleep(20);//liner the effect
                FadeOut = FadeOut - 10F;
            }
        }

        /// <summary>
        /// When tancarAutomaticament is set, passes EasyTimer.SetTimeout an action with 3000 that
        /// removes this window from the manager, closes it and restacks the rest. Redistribution
        /// works from list indexes, so it must come after the removal.
        /// </summary>
        public void callbackNotificacio()
        {
            if (tancarAutomaticament)
            {
                Action accio = () =>
                {
                    Constants.instanciaPrincipal.gestorNotificacions.esborrarNotificacioID(this.id);

                    if(!this.IsDisposed)
                    {
                        // The action may run off the UI thread, so Close goes through Invoke when
                        // needed. The IsDisposed check skips a window that is already gone.
                        if(this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)delegate
                            {
                                this.Close();
                            });
                        }
                        else
                        {
                            this.Close();
                        }
                    }

                    Constants.instanciaPrincipal.gestorNotificacions.redistribuirNotificacions();
                };

                EasyTimer.SetTimeout(accio, 3000);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;

                // Adds an extended style bit to the base window parameters. Principal sets the
                // same bit.
                cp.ExStyle |= 0x80;

                return cp;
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
        /// Designer setup: 395×100 client area, no border or control box, hidden from the taskbar
        /// and always on top. Load is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 100);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Notificacio";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Notificacio_Load);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;

        private Dropshadow shadow;
    }
}
