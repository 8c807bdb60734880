namespace BridaRel
{
    partial class QuotaExcedida
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuotaExcedida));
            this.btAcceptar = new System.Windows.Forms.Button();
            this.lblQuotaExcedida = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btAcceptar
            // 
            this.btAcceptar.Location = new System.Drawing.Point(136, 35);
            this.btAcceptar.Name = "btAcceptar";
            this.btAcceptar.Size = new System.Drawing.Size(75, 23);
            this.btAcceptar.TabIndex = 0;
            this.btAcceptar.Text = "Acceptar";
            this.btAcceptar.UseVisualStyleBackColor = true;
            this.btAcceptar.Click += new System.EventHandler(this.btAcceptar_Click);
            // 
            // lblQuotaExcedida
            // 
            this.lblQuotaExcedida.Location = new System.Drawing.Point(12, 9);
            this.lblQuotaExcedida.Name = "lblQuotaExcedida";
            this.lblQuotaExcedida.Size = new System.Drawing.Size(338, 23);
            this.lblQuotaExcedida.TabIndex = 1;
            this.lblQuotaExcedida.Text = "Has arribat al limit del teu espai d\'usuari, no es pot completar l\'acció";
            this.lblQuotaExcedida.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // QuotaExcedida
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 69);
            this.Controls.Add(this.lblQuotaExcedida);
            this.Controls.Add(this.btAcceptar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QuotaExcedida";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Limit excedit";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btAcceptar;
        private System.Windows.Forms.Label lblQuotaExcedida;
    }
}
