/*
 * Describes one folder entry as an internal class: its local path, folder name, server path,
 * action string and rutaJalrotor user, plus a tipus tag fixed at "carpeta". The constructor fills
 * four of these through the property setters, and every value is stored exactly as passed, without
 * checks.
 */
namespace ZalbeTix
{
    class ElementCarpeta
    {
        private string _rutaLocalCarpeta;
        private string _nomCarpeta;
        private string _rutaServidor;
        private string _accio;
        private string _usuariJalrotor;

        public string rutaLocalCarpeta
        {
            get
            {
                return this._rutaLocalCarpeta;
            }
            set
            {
                this._rutaLocalCarpeta = value;
            }
        }

        public string nomCarpeta
        {
            get
            {
                return this._nomCarpeta;
            }
            set
            {
                this._nomCarpeta = value;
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
        /// accio is free text; no set of allowed actions is enforced, so any string, including
        /// null, is kept.
        /// </summary>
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
        /// tipus is a public field, not a property, set by its initializer before the constructor
        /// body runs; it differs from the "fitxer" value in ElementFitxer, so the string tells the
        /// two entry kinds apart, and callers can overwrite it.
        /// </summary>
        public string tipus = "carpeta";
        

        /// <summary>
        /// The constructor never sets usuariJalrotor; it stays null until assigned separately.
        /// </summary>
        public ElementCarpeta(string rutaLocalCarpeta, string nomCarpeta, string rutaServidor, string accio)
        {
            this.rutaLocalCarpeta = rutaLocalCarpeta;
            this.nomCarpeta = nomCarpeta;
            this.rutaServidor = rutaServidor;
            this.accio = accio;
        }
    }
}
