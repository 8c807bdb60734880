// Stand-in for System.Management (WMI), whose queries throw NotImplementedException under Mono.
// It answers "SELECT * FROM Win32_Process" from System.Diagnostics.Process and /proc: ExecutablePath
// is the program's file (for a program run by mono, the .exe on its command line), and GetOwner
// gives the user that owns the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Process.GetProcesses().Select(p => new ManagementObject(p.Id)).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objectes;

        internal ManagementObjectCollection(List<ManagementObject> objectes)
        {
            this.objectes = objectes;
        }

        public IEnumerator GetEnumerator()
        {
            return objectes.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly int pid;

        internal ManagementObject(int pid)
        {
            this.pid = pid;
        }

        public object this[string propertyName]
        {
            get { return propertyName == "ExecutablePath" ? RutaExecutable() : null; }
        }

        [Runtime.InteropServices.DllImport("libc")]
        private static extern int readlink(string path, byte[] buf, int bufsiz);

        private string RutaExecutable()
        {
            try
            {
                string[] ordre = File.ReadAllText("/proc/" + pid + "/cmdline").Split('\0');
                string programa = ordre.Skip(1).FirstOrDefault(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                if (programa == null || !Path.GetFileName(ordre[0]).StartsWith("mono")) return Process.GetProcessById(pid).MainModule.FileName;
                byte[] carpeta = new byte[4096];
                int mida = readlink("/proc/" + pid + "/cwd", carpeta, carpeta.Length);
                return Path.Combine(Text.Encoding.UTF8.GetString(carpeta, 0, mida), programa);
            }
            catch (Exception)
            {
                // A process that has ended, or one of another user's that cannot be read, has no path.
                return null;
            }
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName == "GetOwner")
            {
                string uid = File.ReadAllLines("/proc/" + pid + "/status").First(l => l.StartsWith("Uid:")).Split('\t')[1];
                args[0] = File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).Where(c => c[2] == uid).Select(c => c[0]).FirstOrDefault();
                args[1] = Environment.UserDomainName;
            }
            return 0;
        }
    }
}
