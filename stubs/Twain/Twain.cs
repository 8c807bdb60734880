// Stand-in for Saraff.Twain, which drives a scanner device that this machine has none of.
// Its one source is the folder named by the environment variable ESCANER_CARPETA: Acquire takes
// the images in it, by name, as the scanned pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Saraff.Twain
{
    public class Twain32
    {
        [Flags]
        public enum TwainStateFlag { DSMOpen = 1, DSOpen = 2 }

        public class TwainStateEventArgs : EventArgs
        {
            public TwainStateFlag TwainState { get; internal set; }
        }

        public event EventHandler<TwainStateEventArgs> TwainStateChanged;
        public event EventHandler AcquireCompleted;

        private readonly List<Image> imatges = new List<Image>();

        public Twain32()
        {
        }

        public Twain32(System.ComponentModel.IContainer container)
        {
        }
        private TwainStateFlag estat;

        private static string Carpeta
        {
            get { return Environment.GetEnvironmentVariable("ESCANER_CARPETA") ?? ""; }
        }

        private void CanviarEstat(TwainStateFlag nouEstat)
        {
            estat = nouEstat;
            if (TwainStateChanged != null) TwainStateChanged(this, new TwainStateEventArgs { TwainState = estat });
        }

        public void OpenDSM()
        {
            CanviarEstat(TwainStateFlag.DSMOpen);
        }

        public void CloseDataSource()
        {
            CanviarEstat(estat & ~TwainStateFlag.DSOpen);
        }

        /// <summary>
        /// The folder is the one source offered here, while Saraff.Twain shows the TWAIN dialog of
        /// installed sources.
        /// </summary>
        public bool SelectSource()
        {
            using (Form finestra = new Form { Text = "Select Source", ClientSize = new Size(300, 120) })
            {
                ListBox fonts = new ListBox { Dock = DockStyle.Fill };
                fonts.Items.Add(Carpeta);
                fonts.SelectedIndex = 0;
                Button acceptar = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                finestra.Controls.Add(fonts);
                finestra.Controls.Add(acceptar);
                finestra.AcceptButton = acceptar;
                return finestra.ShowDialog() == DialogResult.OK;
            }
        }

        public void Acquire()
        {
            if (!Directory.Exists(Carpeta)) throw new InvalidOperationException("No scanner source: " + Carpeta);
            CanviarEstat(estat | TwainStateFlag.DSOpen);
            imatges.Clear();
            foreach (string fitxer in Directory.GetFiles(Carpeta).OrderBy(f => f))
            {
                imatges.Add(Image.FromFile(fitxer));
            }
            if (AcquireCompleted != null) AcquireCompleted(this, EventArgs.Empty);
        }

        public int ImageCount
        {
            get { return imatges.Count; }
        }

        public Image GetImage(int index)
        {
            return imatges[index];
        }
    }
}
