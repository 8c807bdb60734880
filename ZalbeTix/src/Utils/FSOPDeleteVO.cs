/*
 * Records the path of a deleted item and prints it along with its last name segment. Unlike the
 * create and rename records, it does no disk check and has no type.
 */
namespace ZalbeTix.Utils
{
    class FSOPDeleteVO
    {
        public string path;

        public FSOPDeleteVO(string path)
        {
            this.path = path;
        }

        public void printData()
        {
            System.Console.WriteLine("**********************Delete****************************************\n");
            System.Console.WriteLine("Delete Path: " + path);

            string name = System.IO.Path.GetFileName(path);
            System.Console.WriteLine("Delete Name: " + name);
        }
    }
}
