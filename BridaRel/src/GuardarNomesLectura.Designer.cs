namespace BridaRel
{
    partial class GuardarNomesLectura
    {
        private System.Windows.Forms.Label lblNoEsPotGuardar;
        private System.Windows.Forms.Button btAcceptar;
        private System.Windows.Forms.Button btGuardarCopia;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GuardarNomesLectura));
            this.lblNoEsPotGuardar = new System.Windows.Forms.Label();
            this.btAcceptar = new System.Windows.Forms.Button();
            this.btGuardarCopia = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblNoEsPotGuardar
            // 
            this.lblNoEsPotGuardar.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblNoEsPotGuardar.Location = new System.Drawing.Point(0, 0);
            this.lblNoEsPotGuardar.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.lblNoEsPotGuardar.Name = "lblNoEsPotGuardar";
            this.lblNoEsPotGuardar.Size = new System.Drawing.Size(268, 23);
            this.lblNoEsPotGuardar.TabIndex = 0;
            this.lblNoEsPotGuardar.Text = "L'arxiu no es pot guardar en mode lectura";
            this.lblNoEsPotGuardar.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btAcceptar
            // 
            this.btAcceptar.Location = new System.Drawing.Point(12, 26);
            this.btAcceptar.Name = "btAcceptar";
            this.btAcceptar.Size = new System.Drawing.Size(75, 23);
            this.btAcceptar.TabIndex = 1;
            this.btAcceptar.Text = "Acceptar";
            this.btAcceptar.UseVisualStyleBackColor = true;
            this.btAcceptar.Click += new System.EventHandler(this.btAcceptar_Click);
            // 
            // btGuardarCopia
            // 
            this.btGuardarCopia.Location = new System.Drawing.Point(119, 26);
            this.btGuardarCopia.Name = "btGuardarCopia";
            this.btGuardarCopia.Size = new System.Drawing.Size(137, 23);
            this.btGuardarCopia.TabIndex = 2;
            this.btGuardarCopia.Text = "Guardar una copia local";
            this.btGuardarCopia.UseVisualStyleBackColor = true;
            this.btGuardarCopia.Click += new System.EventHandler(this.btGuardarCopia_Click);
            // 
            // GuardarNomesLectura
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(268, 57);
            this.Controls.Add(this.btGuardarCopia);
            this.Controls.Add(this.btAcceptar);
            this.Controls.Add(this.lblNoEsPotGuardar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GuardarNomesLectura";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "L'arxiu no es pot guardar";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
