namespace BridaRel
{
    partial class FitxerJaExisteix
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FitxerJaExisteix));
            this.lblFitxerJaExisteix = new System.Windows.Forms.Label();
            this.btSubstituir = new System.Windows.Forms.Button();
            this.btConservar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFitxerJaExisteix
            // 
            this.lblFitxerJaExisteix.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblFitxerJaExisteix.Location = new System.Drawing.Point(0, 0);
            this.lblFitxerJaExisteix.Name = "lblFitxerJaExisteix";
            this.lblFitxerJaExisteix.Size = new System.Drawing.Size(410, 23);
            this.lblFitxerJaExisteix.TabIndex = 0;
            this.lblFitxerJaExisteix.Text = "El fitxer que intentes pujar ja existeix, que vols fer?";
            this.lblFitxerJaExisteix.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btSubstituir
            // 
            this.btSubstituir.Location = new System.Drawing.Point(12, 26);
            this.btSubstituir.Name = "btSubstituir";
            this.btSubstituir.Size = new System.Drawing.Size(124, 23);
            this.btSubstituir.TabIndex = 1;
            this.btSubstituir.Text = "Substituir";
            this.btSubstituir.UseVisualStyleBackColor = true;
            this.btSubstituir.Click += new System.EventHandler(this.btSubstituir_Click);
            // 
            // btConservar
            // 
            this.btConservar.Location = new System.Drawing.Point(142, 26);
            this.btConservar.Name = "btConservar";
            this.btConservar.Size = new System.Drawing.Size(124, 23);
            this.btConservar.TabIndex = 3;
            this.btConservar.Text = "Conservar ambdos";
            this.btConservar.UseVisualStyleBackColor = true;
            this.btConservar.Click += new System.EventHandler(this.btConservar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.Location = new System.Drawing.Point(272, 26);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(124, 23);
            this.btCancelar.TabIndex = 4;
            this.btCancelar.Text = "Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // FitxerJaExisteix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(410, 58);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btConservar);
            this.Controls.Add(this.btSubstituir);
            this.Controls.Add(this.lblFitxerJaExisteix);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FitxerJaExisteix";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "El fitxer ja existeix";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblFitxerJaExisteix;
        private System.Windows.Forms.Button btSubstituir;
        private System.Windows.Forms.Button btConservar;
        private System.Windows.Forms.Button btCancelar;
    }
}
