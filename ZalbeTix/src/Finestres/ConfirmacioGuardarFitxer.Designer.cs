namespace ZalbeTix.Finestres {
    partial class ConfirmacioGuardarFitxer {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmacioGuardarFitxer));
            this.lblFitxerModificat = new System.Windows.Forms.Label();
            this.btAmbVersions = new System.Windows.Forms.Button();
            this.btSenseVersions = new System.Windows.Forms.Button();
            this.btCopiaLocal = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFitxerModificat
            // 
            this.lblFitxerModificat.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblFitxerModificat.Location = new System.Drawing.Point(0, 0);
            this.lblFitxerModificat.Name = "lblFitxerModificat";
            this.lblFitxerModificat.Size = new System.Drawing.Size(538, 23);
            this.lblFitxerModificat.TabIndex = 0;
            this.lblFitxerModificat.Text = "El fitxer ha canviat al servidor des que el vas obrir, que vols fer?";
            this.lblFitxerModificat.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btAmbVersions
            // 
            this.btAmbVersions.Location = new System.Drawing.Point(12, 26);
            this.btAmbVersions.Name = "btAmbVersions";
            this.btAmbVersions.Size = new System.Drawing.Size(124, 23);
            this.btAmbVersions.TabIndex = 1;
            this.btAmbVersions.Text = "Guardar amb versions";
            this.btAmbVersions.UseVisualStyleBackColor = true;
            this.btAmbVersions.Click += new System.EventHandler(this.btAmbVersions_Click);
            // 
            // btSenseVersions
            // 
            this.btSenseVersions.Location = new System.Drawing.Point(142, 26);
            this.btSenseVersions.Name = "btSenseVersions";
            this.btSenseVersions.Size = new System.Drawing.Size(124, 23);
            this.btSenseVersions.TabIndex = 2;
            this.btSenseVersions.Text = "Guardar sense versions";
            this.btSenseVersions.UseVisualStyleBackColor = true;
            this.btSenseVersions.Click += new System.EventHandler(this.btSenseVersions_Click);
            // 
            // btCopiaLocal
            // 
            this.btCopiaLocal.Location = new System.Drawing.Point(272, 26);
            this.btCopiaLocal.Name = "btCopiaLocal";
            this.btCopiaLocal.Size = new System.Drawing.Size(124, 23);
            this.btCopiaLocal.TabIndex = 3;
            this.btCopiaLocal.Text = "Guardar una copia local";
            this.btCopiaLocal.UseVisualStyleBackColor = true;
            this.btCopiaLocal.Click += new System.EventHandler(this.btCopiaLocal_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.Location = new System.Drawing.Point(402, 26);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(124, 23);
            this.btCancelar.TabIndex = 4;
            this.btCancelar.Text = "Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // ConfirmacioGuardarFitxer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(538, 58);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btCopiaLocal);
            this.Controls.Add(this.btSenseVersions);
            this.Controls.Add(this.btAmbVersions);
            this.Controls.Add(this.lblFitxerModificat);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmacioGuardarFitxer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "El fitxer ha canviat";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblFitxerModificat;
        private System.Windows.Forms.Button btAmbVersions;
        private System.Windows.Forms.Button btSenseVersions;
        private System.Windows.Forms.Button btCopiaLocal;
        private System.Windows.Forms.Button btCancelar;
    }
}
