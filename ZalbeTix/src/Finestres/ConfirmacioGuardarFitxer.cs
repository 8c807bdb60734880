/*
 * Dialog whose texts come from Traduccions, replacing the designer's fixed labels. Each of the
 * three save buttons sets ValorRetorn and DialogResult.OK. Cancel only closes the dialog, so a
 * caller that used ShowDialog gets a result other than OK and ValorRetorn stays at 0.
 */
using System;
using System.Windows.Forms;
using BridaRel;

namespace ZalbeTix.Finestres
{
    /// <summary>
    /// Asked before a save-back when the server copy changed after the file was opened.
    /// </summary>
    public partial class ConfirmacioGuardarFitxer : Form
    {
        /// <summary>
        /// 1 saves with versions, 2 without versions, 3 saves a local copy. It stays 0 if Cancel
        /// is used.
        /// </summary>
        private int valorRetorn;

        public int ValorRetorn
        {
            get { return valorRetorn; }
            set { valorRetorn = value; }
        }

        public ConfirmacioGuardarFitxer()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the translations overwrite the designer texts; a
            // key that has no translation is shown as the key itself.
            this.Text = Traduccions.obtenirTraduccio("app.nativa.fitxerModificat");
            lblFitxerModificat.Text = Traduccions.obtenirTraduccio("app.nativa.fitxerModificatMissatge");
            btAmbVersions.Text = Traduccions.obtenirTraduccio("app.nativa.guardarAmbVersions");
            btSenseVersions.Text = Traduccions.obtenirTraduccio("app.nativa.guardarSenseVersions");
            btCopiaLocal.Text = Traduccions.obtenirTraduccio("app.nativa.guardarCopiaLocal");
            btCancelar.Text = Traduccions.obtenirTraduccio("app.nativa.cancelar");
        }

        private void btAmbVersions_Click(object sender, EventArgs e)
        {
            ValorRetorn = 1;
            // On a form shown with ShowDialog, setting DialogResult hides the form and makes
            // ShowDialog return this value; the other two save handlers rely on the same
            // behaviour.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btSenseVersions_Click(object sender, EventArgs e)
        {
            ValorRetorn = 2;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btCopiaLocal_Click(object sender, EventArgs e)
        {
            ValorRetorn = 3;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
