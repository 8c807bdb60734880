/*
 * Tells the user that the open file cannot be saved in read mode and offers to close or to save a
 * local copy of it. The constructor keeps the file's local path and swaps the designer's fixed
 * texts for translated ones. The copy button asks for a destination, copies the file there and
 * closes the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace BridaRel
{
    public partial class GuardarNomesLectura : Form
    {
        /// <summary>
        /// Local path of the open file, used both to build the suggested name and as the source of
        /// the copy.
        /// </summary>
        string rutaLocalFitxerObert = "";

        public GuardarNomesLectura(string rutaLocalFitxerObert)
        {
            InitializeComponent();

            this.rutaLocalFitxerObert = rutaLocalFitxerObert;

            // The translated texts overwrite the ones set in InitializeComponent, so that call has
            // to come first.
            this.Text = Traduccions.obtenirTraduccio("app.nativa.titolNoEsPotGuardar");
            lblNoEsPotGuardar.Text = Traduccions.obtenirTraduccio("app.nativa.noEsPotGuardarModeLectura");
            btAcceptar.Text = Traduccions.obtenirTraduccio("app.nativa.acceptar");
            btGuardarCopia.Text = Traduccions.obtenirTraduccio("app.nativa.guardarCopiaLocal");
        }

        private void btAcceptar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btGuardarCopia_Click(object sender, EventArgs e)
        {
            
            // The path must be absolute, because Uri rejects a relative one.
            Uri uriFitxerAGuardarCopia = new Uri(rutaLocalFitxerObert);

            string nomFitxer = System.IO.Path.GetFileName(uriFitxerAGuardarCopia.ToString());
            string extensio = System.IO.Path.GetExtension(uriFitxerAGuardarCopia.ToString());

            //Si es del tipus xxx.dwg.ow3, treure les tres ultimes extensions
            if (extensio.Contains(".ow"))
            {
                // When the extension contains ".ow", a fixed 21 characters are cut from the end of
                // the name, and the filter extension below is read from what remains.
                nomFitxer = nomFitxer.Substring(0, nomFitxer.Length - 21);
            }

            string extensioARetornar = System.IO.Path.GetExtension(nomFitxer);

            var guardar = new SaveFileDialog();
            guardar.FileName = nomFitxer;
            // The filter lists the extension taken from the name first, then all files; for
            // plan.dwg it offers *.dwg.
            guardar.Filter = "Archivo (*" + extensioARetornar + ")|*" + extensioARetornar + "|Todos los ficheros (*.*)|*.*";

            // The dialog, the copy and Close run through Invoke on this form's thread. Copy
            // overwrites an existing target, and the form closes whether or not a copy was made.
            this.Invoke(new Action(() =>
            {
                DialogResult result = guardar.ShowDialog();

                if (result == DialogResult.OK)
                {
                    System.IO.File.Copy(rutaLocalFitxerObert, guardar.FileName, true);
                }
                guardar.Dispose();

                this.Close();
            }));

        }

    }
}
