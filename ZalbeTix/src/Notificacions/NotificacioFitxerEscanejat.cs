/*
 * Notification for scanned files that adds only a rutaJalrotor property and passes its arguments
 * to Notificacio.
 */
namespace ZalbeTix.Notificacions
{
    public class NotificacioFitxerEscanejat : Notificacio
    {
        public string rutaJalrotor { get; set; }

        public NotificacioFitxerEscanejat(int altura, int amplada, int tipus, bool tancarAutomaticament) : base(altura, amplada, tipus, tancarAutomaticament)
        { }
    }
}
