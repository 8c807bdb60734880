namespace BridaRel
{
    partial class FinestraActualitzar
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinestraActualitzar));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblTextSuperior = new System.Windows.Forms.Label();
            this.lblVersioActual = new System.Windows.Forms.Label();
            this.lblVersioDisponible = new System.Windows.Forms.Label();
            this.lblNumVersioActual = new System.Windows.Forms.Label();
            this.lblNumVersioDisponible = new System.Windows.Forms.Label();
            this.lblEstatDescarrega = new System.Windows.Forms.Label();
            this.pbDescarrega = new System.Windows.Forms.ProgressBar();
            this.btActualitzar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::BridaRel.Properties.Resources.actualitzar;
            this.pictureBox1.Location = new System.Drawing.Point(13, 13);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(77, 77);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lblTextSuperior
            // 
            this.lblTextSuperior.Location = new System.Drawing.Point(99, 13);
            this.lblTextSuperior.Name = "lblTextSuperior";
            this.lblTextSuperior.Size = new System.Drawing.Size(378, 25);
            this.lblTextSuperior.TabIndex = 1;
            this.lblTextSuperior.Text = "Hay una nueva actualización de JalroTor disponible para descargar";
            // 
            // lblVersioActual
            // 
            this.lblVersioActual.AutoSize = true;
            this.lblVersioActual.Location = new System.Drawing.Point(99, 52);
            this.lblVersioActual.Name = "lblVersioActual";
            this.lblVersioActual.Size = new System.Drawing.Size(80, 13);
            this.lblVersioActual.TabIndex = 2;
            this.lblVersioActual.Text = "Versión actual: ";
            // 
            // lblVersioDisponible
            // 
            this.lblVersioDisponible.AutoSize = true;
            this.lblVersioDisponible.Location = new System.Drawing.Point(99, 77);
            this.lblVersioDisponible.Name = "lblVersioDisponible";
            this.lblVersioDisponible.Size = new System.Drawing.Size(98, 13);
            this.lblVersioDisponible.TabIndex = 3;
            this.lblVersioDisponible.Text = "Versión disponible: ";
            // 
            // lblNumVersioActual
            // 
            this.lblNumVersioActual.AutoSize = true;
            this.lblNumVersioActual.Location = new System.Drawing.Point(203, 52);
            this.lblNumVersioActual.Name = "lblNumVersioActual";
            this.lblNumVersioActual.Size = new System.Drawing.Size(31, 13);
            this.lblNumVersioActual.TabIndex = 4;
            this.lblNumVersioActual.Text = "2.0.0";
            // 
            // lblNumVersioDisponible
            // 
            this.lblNumVersioDisponible.AutoSize = true;
            this.lblNumVersioDisponible.Location = new System.Drawing.Point(203, 77);
            this.lblNumVersioDisponible.Name = "lblNumVersioDisponible";
            this.lblNumVersioDisponible.Size = new System.Drawing.Size(31, 13);
            this.lblNumVersioDisponible.TabIndex = 5;
            this.lblNumVersioDisponible.Text = "2.0.1";
            // 
            // lblEstatDescarrega
            // 
            this.lblEstatDescarrega.Location = new System.Drawing.Point(13, 108);
            this.lblEstatDescarrega.Name = "lblEstatDescarrega";
            this.lblEstatDescarrega.Size = new System.Drawing.Size(464, 18);
            this.lblEstatDescarrega.TabIndex = 6;
            this.lblEstatDescarrega.Text = "¿Qué deseas hacer?";
            // 
            // pbDescarrega
            // 
            this.pbDescarrega.Location = new System.Drawing.Point(16, 130);
            this.pbDescarrega.Name = "pbDescarrega";
            this.pbDescarrega.Size = new System.Drawing.Size(461, 23);
            this.pbDescarrega.TabIndex = 7;
            this.pbDescarrega.Visible = false;
            // 
            // btActualitzar
            // 
            this.btActualitzar.Location = new System.Drawing.Point(247, 160);
            this.btActualitzar.Name = "btActualitzar";
            this.btActualitzar.Size = new System.Drawing.Size(112, 23);
            this.btActualitzar.TabIndex = 8;
            this.btActualitzar.Text = "Actualizar";
            this.btActualitzar.UseVisualStyleBackColor = true;
            this.btActualitzar.Click += new System.EventHandler(this.btActualitzar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.Location = new System.Drawing.Point(365, 160);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(112, 23);
            this.btCancelar.TabIndex = 9;
            this.btCancelar.Text = "Ahora no";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // FinestraActualitzar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 192);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btActualitzar);
            this.Controls.Add(this.pbDescarrega);
            this.Controls.Add(this.lblEstatDescarrega);
            this.Controls.Add(this.lblNumVersioDisponible);
            this.Controls.Add(this.lblNumVersioActual);
            this.Controls.Add(this.lblVersioDisponible);
            this.Controls.Add(this.lblVersioActual);
            this.Controls.Add(this.lblTextSuperior);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FinestraActualitzar";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FinestraActualitzar";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblTextSuperior;
        private System.Windows.Forms.Label lblVersioActual;
        private System.Windows.Forms.Label lblVersioDisponible;
        private System.Windows.Forms.Label lblNumVersioActual;
        private System.Windows.Forms.Label lblNumVersioDisponible;
        private System.Windows.Forms.Label lblEstatDescarrega;
        private System.Windows.Forms.ProgressBar pbDescarrega;
        private System.Windows.Forms.Button btActualitzar;
        private System.Windows.Forms.Button btCancelar;
    }
}
