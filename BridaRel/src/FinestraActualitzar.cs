/*
 * Offers to download a newer version shown next to the current one, downloads it as a zip file,
 * then extracts it into a folder under jalrotor.rutaManager. Two flags, actualitzant and
 * actualitzat, record the stage reached and decide what the second button does: cancel the
 * download, connect through jalrotor.connectarJalrotor and close, or just dismiss. A cancelled or
 * failed download, or a failed extraction, deletes the zip and closes the form. Closing the form
 * also cancels the download and removes the zip unless Funcions.IsFileLocked reports it locked.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using Ionic.Zip;

namespace BridaRel
{
    public partial class FinestraActualitzar : Form
    {
        /// <summary>
        /// True from the start of the download until extraction succeeds; while it is set, the
        /// second button cancels the download instead of dismissing the form.
        /// </summary>
        private bool actualitzant = false;
        /// <summary>
        /// Set only after the zip has been extracted; from then on the second button connects and
        /// closes.
        /// </summary>
        private bool actualitzat = false;
        WebClient wcDescarrega = new WebClient();
        private Jalrotor jalrotor;
        /// <summary>
        /// Built once in the constructor and shared by the download, the extraction and every
        /// cleanup path.
        /// </summary>
        private String rutaZip;
        /// <summary>
        /// Held only to be passed to connectarJalrotor once the update has been extracted.
        /// </summary>
        private String rutaNavegar;
        private int permisos;
        private string nomMostrar;

        public FinestraActualitzar(Jalrotor jalrotor, String rutaNavegar, int permisos, string nomMostrar, String versioRemota)
        {
            this.jalrotor = jalrotor;
            this.rutaNavegar = rutaNavegar;
            this.permisos = permisos;
            this.nomMostrar = nomMostrar;
            this.rutaZip = jalrotor.rutaManager + System.IO.Path.DirectorySeparatorChar + Constants.nomFitxerActualitzacions;
            this.InitializeComponent();
            // Replaces the fixed version numbers that InitializeComponent writes into these
            // labels.
            this.lblNumVersioActual.Text = this.jalrotor.versioJalrotor;
            this.lblNumVersioDisponible.Text = versioRemota;
            this.FormClosing += new FormClosingEventHandler(this.FinestraActualitzar_FormClosing);
            this.lblTextSuperior.Text = Traduccions.obtenirTraduccio("app.nativa.actualitzacio1");
            this.Text = Traduccions.obtenirTraduccio("app.nativa.titolFinestraActualitzacio");
            this.lblVersioActual.Text = Traduccions.obtenirTraduccio("app.nativa.versioActual") + ":";
            this.lblVersioDisponible.Text = Traduccions.obtenirTraduccio("app.nativa.versioDisponible") + ":";
            this.lblEstatDescarrega.Text = Traduccions.obtenirTraduccio("app.nativa.queDesitgesFer");
            this.btActualitzar.Text = Traduccions.obtenirTraduccio("app.nativa.actualitzar");
            this.btCancelar.Text = Traduccions.obtenirTraduccio("app.nativa.araNo");
        }

        /// <summary>
        /// Runs on every way the form closes, including the Close calls in the download handlers. A
        /// zip that is still locked is left on disk.
        /// </summary>
        private void FinestraActualitzar_FormClosing(object sender, FormClosingEventArgs e)
        {
            wcDescarrega.CancelAsync();
            // Eliminar fitxer temporal, si existeix
            if(System.IO.File.Exists(rutaZip)) {
                if (!Funcions.IsFileLocked(new System.IO.FileInfo(rutaZip)))
                {
                    System.IO.File.Delete(rutaZip);
                }                
            }
        }

        /// <summary>
        /// The current version is sent as ver, and each query value is escaped with
        /// Uri.EscapeDataString, with null becoming an empty string.
        /// </summary>
        private void btActualitzar_Click(object sender, EventArgs e)
        {
            // Url: {URL_APIV3}/pluginUpdate/descarregarVersio&u={usuari|urlencode}&ps={contrasenya|urlencode}&ver={versio|urlencode}
            String url = Constants.urlApiv3 
                + System.IO.Path.AltDirectorySeparatorChar
                + Constants.pluginUpdate
                + "/descarregarVersio&u="
                + Uri.EscapeDataString(jalrotor.usuariJalrotor ?? "")
                + "&ps="
                + Uri.EscapeDataString(jalrotor.contrasenyaJalrotor ?? "")
                + "&ver="
                + Uri.EscapeDataString(jalrotor.versioJalrotor ?? "");

            // Amagar botó actualitzar i mostrar barra de progès
            btActualitzar.Visible = false;
            pbDescarrega.Visible = true;
            lblEstatDescarrega.Text = Traduccions.obtenirTraduccio("app.nativa.descarregantActualitzacions");
            this.btCancelar.Text = Traduccions.obtenirTraduccio("app.nativa.cancelar");
            // Set before the download starts, so that pressing the second button during the
            // transfer cancels it.
            actualitzant = true;
            // Començar descarrega
            wcDescarrega.DownloadFileAsync(new Uri(url), rutaZip);
            wcDescarrega.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wcDescarrega_DownloadProgressChanged);
            wcDescarrega.DownloadFileCompleted += new AsyncCompletedEventHandler(wcDescarrega_DownloadFileCompleted);
        }

        private void wcDescarrega_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cancelled covers both the second button and the CancelAsync in the closing handler.
            // Only a complete, error-free download reaches the extraction below.
            if (e.Cancelled || e.Error != null)
            {
                // Eliminar fitxer temporal, si existeix
                if (System.IO.File.Exists(rutaZip))
                {
                    if (!Funcions.IsFileLocked(new System.IO.FileInfo(rutaZip)))
                    {
                        System.IO.File.Delete(rutaZip);
                    }
                }

                this.Close();
                return;
            }

            try
            {
                lblEstatDescarrega.Text = Traduccions.obtenirTraduccio("app.nativa.processantActualitzacio");
                String rutaCarpetaDesti = jalrotor.rutaManager + System.IO.Path.DirectorySeparatorChar + Constants.nomCarpetaActualitzada;
                // Crear carpeta si no existeix
                if (!System.IO.Directory.Exists(rutaCarpetaDesti))
                {
                    System.IO.Directory.CreateDirectory(rutaCarpetaDesti);
                }

                // Any exception from reading or extracting the zip, or from creating the folder
                // above, is caught below, where the zip is deleted and the form closed.
                using (ZipFile zFitxer = ZipFile.Read(rutaZip))
                {
                    zFitxer.ExtractAll(rutaCarpetaDesti);
                }

                this.actualitzant = false;
                this.actualitzat = true;

                lblEstatDescarrega.Text = Traduccions.obtenirTraduccio("app.nativa.actualitzacionsDescarregades");
                // The second button's caption now matches its new action, handled by the
                // actualitzat branch of btCancelar_Click.
                this.btCancelar.Text = Traduccions.obtenirTraduccio("app.nativa.anarJalrotor");
            }
            catch (Exception)
            {
                // Eliminar fitxer temporal, si existeix
                if (System.IO.File.Exists(rutaZip))
                {
                    if (!Funcions.IsFileLocked(new System.IO.FileInfo(rutaZip)))
                    {
                        System.IO.File.Delete(rutaZip);
                    }
                }

                this.Close();
            }
        }

        private void wcDescarrega_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesRebuts = e.BytesReceived;
            double bytesTotals = e.TotalBytesToReceive;
            // The total is not positive when the download size is unknown, so the bar is left
            // unchanged rather than dividing by it.
            if (bytesTotals <= 0)
            {
                return;
            }
            double percentatge = bytesRebuts / bytesTotals * 100;

            // The bar keeps its default 0 to 100 range, so the value is clamped to it; for
            // example, 512 of 2048 bytes gives 25.
            this.pbDescarrega.Value = Math.Min(100, Math.Max(0, Convert.ToInt32(percentatge)));
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            if (this.actualitzant)
            {
                wcDescarrega.CancelAsync();
            }
            else if (this.actualitzat)
            {
                // Connectar a Jalrotor i tancar finestra
                if (!this.jalrotor.connectarJalrotor(this.rutaNavegar, this.nomMostrar, this.permisos))
                {
                    MessageBox.Show("Error en connectar");
                }

                this.Close();
            }
            else
            {
                // Ends the dialog without starting any download or connection.
                this.DialogResult = DialogResult.Cancel;
            }
        }
    }
}
