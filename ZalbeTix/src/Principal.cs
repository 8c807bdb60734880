/*
 * Invisible host form that keeps the process running and owns the UI thread. On load it registers
 * itself in Constants, watches a folder under the user's temp path and starts a named-pipe server.
 * Each pipe message is queued onto this form's thread and handed to Comandes. Other classes use
 * this instance to marshal work onto that thread and to reach the notification manager.
 */
using ZalbeTix.Classes;
using ZalbeTix.Notificacions;
using ZalbeTix.ServerIPC;
using ZalbeTix.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PipeServer;

namespace ZalbeTix
{
    public class Principal : Form
    {
        Server pipeServer;
        Comandes comandes;
        /// <summary>
        /// Reached through Constants.instanciaPrincipal; notifications use it to remove themselves
        /// and to restack the others.
        /// </summary>
        public GestorNotificacions gestorNotificacions = new GestorNotificacions();

        public Principal()
        {
            InitializeComponent();
        }

        private void arrencarPipe()
        {
            try
            {
                pipeServer = new Server();

                pipeServer.MessageReceived += pipeServer_MessageReceived;

                Funcions.escriureLog("(arrencarPipe) Nom usuari: " + Environment.UserName);

                // The pipe name is "op" plus the MD5 of the Windows user name, so each user gets a
                // distinct name that a client can compute the same way.
                pipeServer.PipeName = @"\\.\pipe\" + "op" + Funcions.calcularHashMD5(Environment.UserName);

                Funcions.escriureLog("(arrencarPipe) Arrenco pipe amb nom: " + pipeServer.PipeName);

                pipeServer.Start();

                Constants.pipeServer = pipeServer;
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Runs on the pipe server's thread. BeginInvoke queues the command on the UI thread
        /// without waiting, so commands run there one after another.
        /// </summary>
        private void pipeServer_MessageReceived(Server.Client client, string message)
        {
            Funcions.escriureLog("(pipeServer_MessageReceived) Missatge rebut");
            
            Constants.instanciaPrincipal.BeginInvoke((MethodInvoker)delegate {
                comandes.processarComanda(message);
            });
        }

        private void escoltarEvents()
        {
            try
            {
                string rutaTemporal = Path.GetTempPath();

                // Creates the temp subfolder if it is missing, before the watcher starts on it.
                // The watcher is kept in Constants.escoltadorEvents.
                rutaTemporal = rutaTemporal +Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;

                if (!Directory.Exists(rutaTemporal))
                {
                    Funcions.escriureLog("(escoltarEvents) 1");
                    Directory.CreateDirectory(rutaTemporal);
                }
                else
                {
                    Funcions.escriureLog("(escoltarEvents) 2");
                }

                Funcions.escriureLog("(escoltarEvents) Ruta escoltar: " + rutaTemporal);

                FSWatcher fs = new FSWatcher(rutaTemporal);
                fs.Start();

                Constants.escoltadorEvents = fs;

            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        protected void Principal_Load(object sender, EventArgs e)
        {
            // The instance is stored in Constants before anything else, since the pipe handler and
            // the notifications marshal through it.
            Funcions.escriureLog("(Principal) Inici aplicacio");

            //ens guardem una instancia de la principal
            Constants.instanciaPrincipal = this;

            escoltarEvents();

            arrencarPipe();

            // Created after the pipe starts. A queued message has to wait for this thread, which
            // stays busy in Load until this assignment.
            comandes = new Comandes();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;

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
        /// Designer setup keeps the form hidden: zero opacity, minimized, 10×10, and no border,
        /// icon or taskbar entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Principal";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.Principal_Load);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
    }
}
