/*
 * Carries four values for one item as a public class: a rutaJalrotor path, an md5 string, a
 * nomVenedor name and an integer codiVenedor, each behind a plain get/set property with no
 * validation.
 */
namespace ZalbeTix.Classes
{
    public class FitxerObert
    {
        private string _rutaJalrotor;
        private string _md5;
        private string _nomVenedor;
        private int _codiVenedor;

        public string rutaJalrotor
        {
            get
            {
                return this._rutaJalrotor;
            }
            set
            {
                this._rutaJalrotor = value;
            }
        }

        public string md5
        {
            get
            {
                return this._md5;
            }
            set
            {
                this._md5 = value;
            }
        }

        public string nomVenedor
        {
            get
            {
                return this._nomVenedor;
            }
            set
            {
                this._nomVenedor = value;
            }
        }

        /// <summary>
        /// codiVenedor is an int, so an instance whose code was never assigned reads 0 rather than
        /// null, unlike the three string properties.
        /// </summary>
        public int codiVenedor
        {
            get
            {
                return this._codiVenedor;
            }
            set
            {
                this._codiVenedor = value;
            }
        }
    }
}
