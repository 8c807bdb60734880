/*
 * Window with one button per entity; a click opens that entity's subfolder of the given path
 * through Jalrotor.connectarJalrotor, and then the window closes. The constructor stores the
 * arguments before InitializeComponent because it uses nomMostrar as the title. The buttons are
 * added after it, since they go into the panel it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BridaRel
{
    //Seleccio de l'entitat de la qual es volen veure les plantilles (una carpeta per entitat dins de /plantillas)
    public class SeleccionarEntitatPlantilla : Form
    {
        private Jalrotor jalrotor;
        private string rutaNavegar;
        private int permisos;
        private string nomMostrar;
        private FlowLayoutPanel flpEntitats;

        public SeleccionarEntitatPlantilla(Jalrotor jalrotor, string rutaNavegar, int permisos, string nomMostrar)
        {
            this.jalrotor = jalrotor;
            this.rutaNavegar = rutaNavegar;
            this.permisos = permisos;
            this.nomMostrar = nomMostrar;
            InitializeComponent();

            // Each button's name is appended to rutaNavegar as a folder name, so these strings
            // must match the folder names under the navigated path.
            afegirEntitat("actividades", Properties.Resources.actividades);
            afegirEntitat("almacenes", Properties.Resources.almacenes);
            afegirEntitat("articulos", Properties.Resources.articulos);
            afegirEntitat("cContables", Properties.Resources.cContables);
            afegirEntitat("clientes", Properties.Resources.clientes);
            afegirEntitat("empresa", Properties.Resources.empresa);
            afegirEntitat("proveedores", Properties.Resources.proveedores);
            afegirEntitat("resHotel", Properties.Resources.resHotel);
            afegirEntitat("vendedores", Properties.Resources.vendedores);
        }

        /// <summary>
        /// The click handler reads back Name, not Text, so relabelling a button does not change the
        /// folder it opens.
        /// </summary>
        private void afegirEntitat(string entitat, Image imatge)
        {
            Button btEntitat = new Button();
            btEntitat.Name = entitat;
            btEntitat.Text = entitat;
            btEntitat.Image = imatge;
            btEntitat.TextImageRelation = TextImageRelation.ImageAboveText;
            btEntitat.Size = new Size(110, 90);
            btEntitat.Click += new EventHandler(btEntitat_Click);
            flpEntitats.Controls.Add(btEntitat);
        }

        private void btEntitat_Click(object sender, EventArgs e)
        {
            //Obrir l'explorador a la carpeta de plantilles de l'entitat
            string entitat = ((Button)sender).Name;
            // For example, rutaNavegar "/plantillas" and button "clientes" give
            // "/plantillas/clientes". The window closes whether or not the connection worked,
            // after the error box when it failed.
            if (!jalrotor.connectarJalrotor(rutaNavegar + "/" + entitat, nomMostrar, permisos))
            {
                MessageBox.Show("Error en connectar");
            }
            this.Close();
        }

        private void InitializeComponent()
        {
            flpEntitats = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flpEntitats
            // 
            flpEntitats.Dock = DockStyle.Fill;
            flpEntitats.Padding = new Padding(8);
            // 
            // SeleccionarEntitatPlantilla
            // 
            this.ClientSize = new Size(600, 220);
            this.Controls.Add(flpEntitats);
            this.Name = "SeleccionarEntitatPlantilla";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = nomMostrar;
            this.ResumeLayout(false);
        }
    }
}
