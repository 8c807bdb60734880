/*
 * Upload notification that adds a local file path and a rutaJalrotor path to Notificacio.
 * GestorNotificacions creates it for type 2.
 */
using System.Windows.Forms;

namespace ZalbeTix.Notificacions
{
    public class NotificacioPujarFitxers : Notificacio
    {
        public string rutaLocalFitxer { get; set; }

        public string rutaJalrotor { get; set; }

        public NotificacioPujarFitxers(int altura, int amplada, int tipus, bool tancarAutomaticament) : base(altura, amplada, tipus, tancarAutomaticament)
        { }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;

                // Starts from Notificacio's parameters, so the style set there is kept, and adds
                // one class style bit.
                cp.ClassStyle |= 0x20000;

                return cp;
            }
        }
    }
}
