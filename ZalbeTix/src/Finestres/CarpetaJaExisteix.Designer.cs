namespace ZalbeTix.Finestres {
    partial class CarpetaJaExisteix {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CarpetaJaExisteix));
            this.lblCarpetaJaExisteix = new System.Windows.Forms.Label();
            this.btCombinar = new System.Windows.Forms.Button();
            this.btConservar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblCarpetaJaExisteix
            // 
            this.lblCarpetaJaExisteix.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblCarpetaJaExisteix.Location = new System.Drawing.Point(0, 0);
            this.lblCarpetaJaExisteix.Name = "lblCarpetaJaExisteix";
            this.lblCarpetaJaExisteix.Size = new System.Drawing.Size(411, 23);
            this.lblCarpetaJaExisteix.TabIndex = 0;
            this.lblCarpetaJaExisteix.Text = "La carpeta que intentes pujar ja existeix, que vols fer?";
            this.lblCarpetaJaExisteix.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btCombinar
            // 
            this.btCombinar.Location = new System.Drawing.Point(12, 26);
            this.btCombinar.Name = "btCombinar";
            this.btCombinar.Size = new System.Drawing.Size(124, 23);
            this.btCombinar.TabIndex = 1;
            this.btCombinar.Text = "Combinar";
            this.btCombinar.UseVisualStyleBackColor = true;
            this.btCombinar.Click += new System.EventHandler(this.btCombinar_Click);
            // 
            // btConservar
            // 
            this.btConservar.Location = new System.Drawing.Point(142, 26);
            this.btConservar.Name = "btConservar";
            this.btConservar.Size = new System.Drawing.Size(124, 23);
            this.btConservar.TabIndex = 3;
            this.btConservar.Text = "Conservar ambdues";
            this.btConservar.UseVisualStyleBackColor = true;
            this.btConservar.Click += new System.EventHandler(this.btConservar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.Location = new System.Drawing.Point(275, 26);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(124, 23);
            this.btCancelar.TabIndex = 4;
            this.btCancelar.Text = "Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // CarpetaJaExisteix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(411, 58);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btConservar);
            this.Controls.Add(this.btCombinar);
            this.Controls.Add(this.lblCarpetaJaExisteix);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CarpetaJaExisteix";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "La carpeta ja existeix";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblCarpetaJaExisteix;
        private System.Windows.Forms.Button btCombinar;
        private System.Windows.Forms.Button btConservar;
        private System.Windows.Forms.Button btCancelar;
    }
}
