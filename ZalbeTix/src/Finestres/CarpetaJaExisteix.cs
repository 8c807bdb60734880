/*
 * Modal choice shown when a dropped folder's name already exists on the server. The constructor
 * swaps the designer captions for translated texts. The first two buttons store choice code 1 or 2
 * in ValorRetorn and set DialogResult to OK, which closes the modal form, so callers read
 * ValorRetorn only after an OK result.
 */
using System;
using BridaRel;
using System.Windows.Forms;

namespace ZalbeTix.Finestres
{
    public partial class CarpetaJaExisteix : Form
    {
        private int valorRetorn;

        public int ValorRetorn
        {
            get { return valorRetorn; }
            set { valorRetorn = value; }
        }


        public CarpetaJaExisteix()
        {
            InitializeComponent();
            this.Text = Traduccions.obtenirTraduccio("app.nativa.carpetaJaExisteix");
            lblCarpetaJaExisteix.Text = Traduccions.obtenirTraduccio("app.nativa.carpetaJaExisteixMissatge");
            btCombinar.Text = Traduccions.obtenirTraduccio("app.nativa.combinar");
            btConservar.Text = Traduccions.obtenirTraduccio("app.nativa.conservarCarpeta");
            btCancelar.Text = Traduccions.obtenirTraduccio("app.nativa.cancelar");
        }

        private void btCombinar_Click(object sender, EventArgs e)
        {
            ValorRetorn = 1;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btConservar_Click(object sender, EventArgs e)
        {
            ValorRetorn = 2;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return Cancel, so the caller
            // queues nothing.
            this.Close();
        }
    }
}
