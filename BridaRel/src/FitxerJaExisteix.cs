/*
 * Asks whether an upload that clashes with an existing file should replace it or keep both.
 * Replace sets ValorRetorn to 1, keep both sets it to 2, and both set DialogResult to OK. Cancel
 * only closes the form, so ValorRetorn keeps its default 0 and the caller should check
 * DialogResult first.
 */
using System;
using System.Windows.Forms;

namespace BridaRel
{
    public partial class FitxerJaExisteix : Form
    {
        private int valorRetorn;

        public int ValorRetorn
        {
            get { return valorRetorn; }
            set { valorRetorn = value; }
        }

        public FitxerJaExisteix()
        {
            this.InitializeComponent();

            this.Text = Traduccions.obtenirTraduccio("app.nativa.fitxerJaExisteix");
            this.lblFitxerJaExisteix.Text = Traduccions.obtenirTraduccio("app.nativa.fitxerJaExisteixMissatge");
            this.btSubstituir.Text = Traduccions.obtenirTraduccio("app.nativa.sobreescriure");
            this.btConservar.Text = Traduccions.obtenirTraduccio("app.nativa.conservarFitxer");
            this.btCancelar.Text = Traduccions.obtenirTraduccio("app.nativa.cancelar");
        }

        private void btSubstituir_Click(object sender, EventArgs e)
        {
            ValorRetorn = 1;
            this.DialogResult = DialogResult.OK;
        }

        private void btConservar_Click(object sender, EventArgs e)
        {
            ValorRetorn = 2;
            this.DialogResult = DialogResult.OK;
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            // Leaves ValorRetorn at its default 0 and DialogResult unset.
            this.Close();
        }
    }
}
