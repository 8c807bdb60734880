/*
 * Carries a changed path together with the WatcherChangeTypes value that describes the change, as
 * a plain value object.
 */
namespace ZalbeTix.Utils
{
    class FSOPChangeVO
    {
        public string path;
        private System.IO.WatcherChangeTypes _tipusCanvi;
        public System.IO.WatcherChangeTypes tipusCanvi { get { return _tipusCanvi; } set { _tipusCanvi = value; } }
        public FSOPChangeVO(string path, System.IO.WatcherChangeTypes tipusCanvi)
        {
            this.path = path;
            this.tipusCanvi = tipusCanvi;
        }
    }
}
