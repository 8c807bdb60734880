/*
 * Describes one file entry as a public class: local file path, file name, server path, a
 * rutaDinsCarpeta path, an action string and a rutaJalrotor user, with a tipus tag of "fitxer".
 * Its shape mirrors ElementCarpeta with rutaDinsCarpeta added, and every value is stored through
 * plain properties without validation.
 */
namespace ZalbeTix
{
    public class ElementFitxer
    {
        private string _rutaLocalFitxer;
        private string _nomFitxer;
        private string _rutaServidor;
        private string _rutaDinsCarpeta;
        private string _accio;
        private string _usuariJalrotor;

        public string rutaLocalFitxer
        {
            get
            {
                return this._rutaLocalFitxer;
            }
            set
            {
                this._rutaLocalFitxer = value;
            }
        }

        public string nomFitxer
        {
            get
            {
                return this._nomFitxer;
            }
            set
            {
                this._nomFitxer = value;
            }
        }

        public string rutaServidor
        {
            get
            {
                return this._rutaServidor;
            }
            set
            {
                this._rutaServidor = value;
            }
        }

        /// <summary>
        /// rutaDinsCarpeta is the one member with no counterpart in ElementCarpeta; the class does
        /// not relate it to rutaServidor or rutaLocalFitxer, so keeping them consistent is up to
        /// the caller.
        /// </summary>
        public string rutaDinsCarpeta
        {
            get
            {
                return this._rutaDinsCarpeta;
            }
            set
            {
                this._rutaDinsCarpeta = value;
            }
        }

        public string accio
        {
            get
            {
                return this._accio;
            }
            set
            {
                this._accio = value;
            }
        }

        public string usuariJalrotor
        {
            get
            {
                return this._usuariJalrotor;
            }
            set
            {
                this._usuariJalrotor = value;
            }
        }

        /// <summary>
        /// Like ElementCarpeta.tipus this is a writable public field initialised before the
        /// constructor runs, so every new instance starts as "fitxer" until changed.
        /// </summary>
        public string tipus = "fitxer";
        
        /// <summary>
        /// Parameter order differs from field order: rutaDinsCarpeta comes third and rutaServidor
        /// fourth, so swapping the two arguments compiles silently. usuariJalrotor is not set here
        /// and stays null.
        /// </summary>
        public ElementFitxer(string rutaLocalFitxer, string nomFitxer, string rutaDinsCarpeta, string rutaServidor, string accio)
        {
            // Each argument is stored as passed; null or empty strings are accepted.
            this.rutaLocalFitxer = rutaLocalFitxer;
            this.nomFitxer = nomFitxer;
            this.rutaServidor = rutaServidor;
            this.rutaDinsCarpeta = rutaDinsCarpeta;
            this.accio = accio;
        }
    }
}
