// Stand-in for Microsoft.PointOfService (POS for .NET), which is not served and drives devices
// (Dibal scale, receipt printer, cash drawer) that this machine has none of. Only the members
// that DorneRix's ControlBalanza calls. Everything lives beside the program:
//   PointOfService.ini      settings: dispositivos=<service object names, ';'-separated>, peso=<grams>
//   PointOfService.log      one line for each DisplayText, UnitPrice, DirectIO, PrintBitmap, MarkFeed, OpenDrawer
//   PointOfService_impresos copies of the printed bitmaps
//   PointOfService.evento   write 2 or 3 in it while a scale is open to raise that DirectIOEvent
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.PointOfService
{
    public enum DeviceCompatibilities { OposAndCompatibilityLevel1 }
    public enum PrinterStation { Receipt }
    public enum PrinterMarkFeeds { ToTakeUp }

    public class DeviceInfo
    {
        public string ServiceObjectName { get; internal set; }
        public string HardwarePath { get; internal set; }
    }

    public class DeviceCollection : IEnumerable
    {
        internal List<DeviceInfo> dispositius = new List<DeviceInfo>();
        public IEnumerator GetEnumerator() { return dispositius.GetEnumerator(); }
    }

    public class PosExplorer
    {
        internal static string Ruta(string nom)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nom);
        }

        internal static string Valor(string clau)
        {
            string fitxer = Ruta("PointOfService.ini");
            if (!File.Exists(fitxer)) return "";
            foreach (string linia in File.ReadAllLines(fitxer))
            {
                int igual = linia.IndexOf('=');
                if (igual > 0 && linia.Substring(0, igual).Trim() == clau) return linia.Substring(igual + 1).Trim();
            }
            return "";
        }

        public DeviceCollection GetDevices(DeviceCompatibilities compatibilitats)
        {
            DeviceCollection dispositius = new DeviceCollection();
            foreach (string nom in Valor("dispositivos").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dispositius.dispositius.Add(new DeviceInfo { ServiceObjectName = nom.Trim(), HardwarePath = "stub:" + nom.Trim() });
            }
            return dispositius;
        }

        public object CreateInstance(DeviceInfo dispositiu)
        {
            string nom = dispositiu.ServiceObjectName.ToUpper();
            if (nom.EndsWith("SCALE")) return new Scale(dispositiu);
            if (nom.EndsWith("POSPRINTER")) return new PosPrinter(dispositiu);
            if (nom.EndsWith("CASHDRAWER")) return new CashDrawer(dispositiu);
            throw new PosControlException("Unknown service object " + dispositiu.ServiceObjectName);
        }
    }

    public class PosControlException : Exception
    {
        public PosControlException(string missatge) : base(missatge) { }
    }

    public class DirectIOEventArgs : EventArgs
    {
        public DirectIOEventArgs(int eventNumber) { EventNumber = eventNumber; }
        public int EventNumber { get; private set; }
    }

    public delegate void DirectIOEventHandler(object sender, DirectIOEventArgs e);

    public abstract class PosCommon
    {
        private readonly DeviceInfo dispositiu;
        private bool obert;
        private bool enabled;

        protected PosCommon(DeviceInfo dispositiu) { this.dispositiu = dispositiu; }

        public event DirectIOEventHandler DirectIOEvent;

        public virtual void Open() { obert = true; Registrar("Open"); }
        public virtual void Close() { obert = false; Registrar("Close"); }
        /// <summary>
        /// The timeout is only logged and Claim returns at once. POS for .NET instead waits up to
        /// timeout milliseconds to get the device.
        /// </summary>
        public void Claim(int timeout) { Comprovar(); Registrar("Claim " + timeout); }

        public bool DeviceEnabled
        {
            get { return enabled; }
            // This only checks that the device is open. POS for .NET requires an exclusive device
            // such as a scale, printer or drawer to be claimed first, and throws
            // PosControlException if it is not.
            set { Comprovar(); enabled = value; Registrar("DeviceEnabled " + value); }
        }

        public void DirectIO(int command, int data, object obj)
        {
            Comprovar();
            Registrar("DirectIO " + command + " " + data + " " + obj);
        }

        protected void Comprovar()
        {
            if (!obert) throw new PosControlException(dispositiu.ServiceObjectName + " is not open");
        }

        protected void Registrar(string linia)
        {
            lock (typeof(PosCommon))
            {
                File.AppendAllText(PosExplorer.Ruta("PointOfService.log"), dispositiu.ServiceObjectName + ": " + linia + Environment.NewLine);
            }
        }

        protected void LlancarDirectIOEvent(int numero)
        {
            DirectIOEventHandler handler = DirectIOEvent;
            if (handler != null) handler(this, new DirectIOEventArgs(numero));
        }
    }

    public class Scale : PosCommon
    {
        private Timer escoltaEvents;

        internal Scale(DeviceInfo dispositiu) : base(dispositiu) { }

        public override void Open()
        {
            base.Open();
            escoltaEvents = new Timer(delegate { ComprovarEvent(); }, null, 100, 100);
        }

        public override void Close()
        {
            if (escoltaEvents != null) escoltaEvents.Dispose();
            base.Close();
        }

        private void ComprovarEvent()
        {
            string fitxer = PosExplorer.Ruta("PointOfService.evento");
            int numero;
            if (!File.Exists(fitxer)) return;
            string text = File.ReadAllText(fitxer);
            File.Delete(fitxer);
            if (int.TryParse(text.Trim(), out numero))
            {
                Registrar("DirectIOEvent " + numero);
                LlancarDirectIOEvent(numero);
            }
        }

        /// <summary>
        /// Returns the peso setting at once and ignores timeout. POS for .NET waits up to timeout
        /// milliseconds for a stable weight.
        /// </summary>
        public decimal ReadWeight(int timeout)
        {
            Comprovar();
            if (!DeviceEnabled) throw new PosControlException("Scale is not enabled");
            return Convert.ToDecimal(PosExplorer.Valor("peso"));
        }

        public decimal UnitPrice
        {
            set { Comprovar(); Registrar("UnitPrice " + value); }
        }

        public void DisplayText(string text)
        {
            Comprovar();
            Registrar("DisplayText " + text);
        }
    }

    public class PosPrinter : PosCommon
    {
        internal PosPrinter(DeviceInfo dispositiu) : base(dispositiu) { }

        public void PrintBitmap(PrinterStation station, string fileName, int width, int alignment)
        {
            Comprovar();
            string carpeta = PosExplorer.Ruta("PointOfService_impresos");
            Directory.CreateDirectory(carpeta);
            string copia = Path.Combine(carpeta, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Path.GetFileName(fileName.Replace('\\', '/')));
            File.Copy(fileName, copia);
            Registrar("PrintBitmap " + station + " " + copia);
        }

        public void MarkFeed(PrinterMarkFeeds type)
        {
            Comprovar();
            Registrar("MarkFeed " + type);
        }
    }

    public class CashDrawer : PosCommon
    {
        internal CashDrawer(DeviceInfo dispositiu) : base(dispositiu) { }

        public void OpenDrawer()
        {
            Comprovar();
            Registrar("OpenDrawer");
        }
    }
}
