/*
 * Topmost fixed-size dialog reporting an exceeded space quota, with translated title, message and
 * button; the button closes it.
 */
using System;
using System.Windows.Forms;

namespace BridaRel
{
    public partial class QuotaExcedida : Form
    {
        public QuotaExcedida()
        {
            InitializeComponent();
            // Runs after InitializeComponent so these translations overwrite the designer's
            // default texts.
            this.Text = Traduccions.obtenirTraduccio("app.nativa.quotaExcedida");
            lblQuotaExcedida.Text = Traduccions.obtenirTraduccio("app.nativa.lblQuotaExcedida");
            btAcceptar.Text = Traduccions.obtenirTraduccio("app.nativa.acceptar");
        }

        private void btAcceptar_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
