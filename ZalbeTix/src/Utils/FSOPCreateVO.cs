/*
 * Records a created path and classifies it as "file" or "dir" at the moment the path is assigned,
 * so the result depends on what exists on disk at construction time.
 */
using System.IO;

namespace ZalbeTix.Utils
{
    class FSOPCreateVO
    {

        public string type;
        private string _path;

        public FSOPCreateVO(string path)
        {
            this.path = path;
        }

        public string path
        {
            get { return _path; }
            set
            {
                // A missing path is still typed "file" when it ends in .tmp or .TMP. Any other
                // missing path leaves type unchanged, which is null after the constructor.
                if (System.IO.File.Exists(value))
                    type = "file";
                else if (System.IO.Directory.Exists(value))
                    type = "dir";
                else if (Path.GetExtension(value) == ".tmp" || Path.GetExtension(value) == ".TMP")
                    type = "file";

                _path = value;
            }
        }

        public void printData()
        {
            System.Console.WriteLine("******************************Create*********************************\n");

            System.Console.WriteLine("Type: " + type + "\n Path: " + path);
        }
    }
}
