/*
 * Notification for a saved file that stores three paths on top of the base window. It disposes its
 * own components container before the base class's. GestorNotificacions creates it for type 1.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalbeTix.Notificacions
{
    public class NotificacioGuardarFitxer : Notificacio
    {
        public string rutaOriginal { get; set; }

        public string rutaTractar { get; set; }

        public string rutaJalrotor { get; set; }

        public NotificacioGuardarFitxer(int altura, int amplada, int tipus, bool tancarAutomaticament) : base(altura, amplada, tipus, tancarAutomaticament)
        {
        }

        /// <summary>
        /// Kept apart from the base class's private container; the Dispose override below releases
        /// it first.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "NotificacioGuardarFitxer";
        }
    }
}
