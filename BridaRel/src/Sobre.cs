/*
 * About box showing a logo and a label made of the translated "app.nativa.versioActual" text
 * followed by jalrotor.versioJalrotor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BridaRel
{
    public class Sobre : Form
    {
        private PictureBox pbLogo;
        private Label lblVersio;

        public Sobre(Jalrotor jalrotor)
        {
            InitializeComponent();
            lblVersio.Text = Traduccions.obtenirTraduccio("app.nativa.versioActual") + ": " + jalrotor.versioJalrotor;
        }

        private void InitializeComponent()
        {
            pbLogo = new PictureBox();
            lblVersio = new Label();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            pbLogo.Image = Properties.Resources.logoAcercade;
            pbLogo.Location = new Point(12, 12);
            pbLogo.Size = new Size(260, 100);
            pbLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lblVersio
            // 
            lblVersio.AutoSize = true;
            lblVersio.Location = new Point(12, 124);
            // 
            // Sobre
            // 
            this.ClientSize = new Size(284, 152);
            this.Controls.Add(pbLogo);
            this.Controls.Add(lblVersio);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Sobre";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "JalroTor";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
