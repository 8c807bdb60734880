/*
 * Holds three path strings, rutaDesti, rutaInterna and rutaFitxerLocal, as read-write properties
 * over private fields.
 */
namespace BridaRel.Classes
{
    /// <summary>
    /// Setters store values unchanged and do no validation, so any property may be null or empty; a
    /// new instance starts with all three null.
    /// </summary>
    internal class FitxerEscanejat
    {
        private string _rutaDesti;
        private string _rutaInterna;
        private string _rutaFitxerLocal;

        public string rutaDesti
        {
            get
            {
                return _rutaDesti;
            }
            set
            {
                _rutaDesti = value;
            }
        }

        public string rutaInterna
        {
            get
            {
                return _rutaInterna;
            }
            set
            {
                _rutaInterna = value;
            }
        }

        public string rutaFitxerLocal
        {
            get
            {
                return _rutaFitxerLocal;
            }
            set
            {
                _rutaFitxerLocal = value;
            }
        }
    }
}
