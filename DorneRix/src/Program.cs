using System;
using System.Windows.Forms;

namespace DorneRix
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the hidden tray form's message loop, which drives its polling timer.
            Application.Run(new Form1());
        }
    }
}
