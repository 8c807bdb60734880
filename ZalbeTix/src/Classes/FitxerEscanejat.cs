/*
 * Holds a pair of path strings for one item, a local path and a rutaJalrotor path, in an internal
 * class whose properties store any value, null included, unchecked.
 */
namespace ZalbeTix.Classes
{
    class FitxerEscanejat
    {
        private string _rutaLocal;
        private string _rutaJalrotor;

        public string rutaLocal
        {
            get
            {
                return this._rutaLocal;
            }
            set
            {
                this._rutaLocal = value;
            }
        }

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
    }
}
