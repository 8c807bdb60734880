/*
 * Runs as a hidden tray-icon form that exits at load when another process with the same name is
 * running. Otherwise it polls _enlaceBalanza every 50 ms and handles a pending request on each
 * tick.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace DorneRix
{
    public partial class Form1 : Form
    {
        private BL_EnlaceBalanza _enlaceBalanza = new BL_EnlaceBalanza();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if (ProgramaEjecutandose())
            {
                //Cierra la aplicacion, el programa ya se esta ejecutando.
                Application.Exit();
                return;
            }
            notifyIcon1.Visible = true;
            this.Visible = false;
            timEspera.Enabled = true;
        }

        private bool ProgramaEjecutandose()
        {
            Process[] instancias;
            // Counts processes named like this executable without its extension; the current
            // process is among them, so more than one means another instance.
            string nombreProceso = Process.GetCurrentProcess().MainModule.ModuleName;
            string nombrePrograma = Path.GetFileNameWithoutExtension(nombreProceso);
            instancias = Process.GetProcessesByName(nombrePrograma);
            if (instancias.Length > 1)
            {
                return true;
            }
            return false;
        }

        private void timEspera_Tick(object sender, EventArgs e)
        {
            // The timer is stopped during the work so a slow request cannot start another tick,
            // and the finally restarts it; exceptions are swallowed so polling continues.
            this.timEspera.Enabled = false;
            try
            {
                try
                {
                    if (_enlaceBalanza.GetHayPeticion())
                    {
                        _enlaceBalanza.CustomTratarPeticionAndRespuesta();
                    }
                }
                catch
                {
                }
            }
            finally
            {
                this.timEspera.Enabled = true;
            }
        }
    }
}
