/*
 * Records a rename as an old path and a new path, and types the item from the new path at the
 * moment it is assigned.
 */
using System;

namespace ZalbeTix.Utils
{
    class FSOPRenameVO
    {
        public string type;
        public string oldPath;
        private string _newPath;

        public FSOPRenameVO(string oldPath, string newPath)
        {
            this.newPath = newPath;
            this.oldPath = oldPath;
        }

        public string newPath
        {
            get { return _newPath; }
            set
            {
                // Anything that is not an existing file, including a path that no longer exists,
                // is typed "dir".
                if (System.IO.File.Exists(value))
                    type = "file";
                else
                    type = "dir";

                _newPath = value;
            }
        }

        public void printData()
        {
            System.Console.WriteLine("***************************Rename**************************************\n");
            System.Console.WriteLine("Type: " + type + "\n Old Path: " + oldPath + "\n New Path: " + newPath);
        }
    }
}
