namespace DalteRia.Wizard.UI.Steps
{
    partial class StepChooseTemplate
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepChooseTemplate));
            this.butTempDir = new System.Windows.Forms.Button();
            this.grpPreview = new System.Windows.Forms.GroupBox();
            this.picPreview = new System.Windows.Forms.PictureBox();
            this.txtTemplDir = new System.Windows.Forms.TextBox();
            this.cboTemplName = new System.Windows.Forms.ComboBox();
            this.lblTemplName = new System.Windows.Forms.Label();
            this.lblTemplDir = new System.Windows.Forms.Label();
            this.grpPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // butTempDir
            // 
            this.butTempDir.BackColor = System.Drawing.SystemColors.Control;
            this.butTempDir.Image = ((System.Drawing.Image)(resources.GetObject("butTempDir.Image")));
            this.butTempDir.Location = new System.Drawing.Point(455, 4);
            this.butTempDir.Name = "butTempDir";
            this.butTempDir.Size = new System.Drawing.Size(24, 20);
            this.butTempDir.TabIndex = 16;
            this.butTempDir.UseVisualStyleBackColor = false;
            this.butTempDir.Click += new System.EventHandler(this.OnButTemplatesDirClick);
            // 
            // grpPreview
            // 
            this.grpPreview.Controls.Add(this.picPreview);
            this.grpPreview.Location = new System.Drawing.Point(108, 56);
            this.grpPreview.Name = "grpPreview";
            this.grpPreview.Size = new System.Drawing.Size(264, 192);
            this.grpPreview.TabIndex = 15;
            this.grpPreview.TabStop = false;
            this.grpPreview.Text = "Preview";
            // 
            // picPreview
            // 
            this.picPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picPreview.Location = new System.Drawing.Point(3, 16);
            this.picPreview.Name = "picPreview";
            this.picPreview.Size = new System.Drawing.Size(258, 173);
            this.picPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picPreview.TabIndex = 8;
            this.picPreview.TabStop = false;
            // 
            // txtTemplDir
            // 
            this.txtTemplDir.Location = new System.Drawing.Point(146, 5);
            this.txtTemplDir.Name = "txtTemplDir";
            this.txtTemplDir.Size = new System.Drawing.Size(308, 20);
            this.txtTemplDir.TabIndex = 10;
            this.txtTemplDir.TextChanged += new System.EventHandler(this.OnTemplatesDirTextChanged);
            // 
            // cboTemplName
            // 
            this.cboTemplName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTemplName.Location = new System.Drawing.Point(146, 31);
            this.cboTemplName.Name = "cboTemplName";
            this.cboTemplName.Size = new System.Drawing.Size(308, 21);
            this.cboTemplName.TabIndex = 12;
            this.cboTemplName.SelectedIndexChanged += new System.EventHandler(this.OnTemplateSelectedIndexChanged);
            // 
            // lblTemplName
            // 
            this.lblTemplName.AutoSize = true;
            this.lblTemplName.Location = new System.Drawing.Point(3, 34);
            this.lblTemplName.Name = "lblTemplName";
            this.lblTemplName.Size = new System.Drawing.Size(102, 13);
            this.lblTemplName.TabIndex = 14;
            this.lblTemplName.Text = "Available Templates";
            // 
            // lblTemplDir
            // 
            this.lblTemplDir.AutoSize = true;
            this.lblTemplDir.Location = new System.Drawing.Point(3, 7);
            this.lblTemplDir.Name = "lblTemplDir";
            this.lblTemplDir.Size = new System.Drawing.Size(88, 13);
            this.lblTemplDir.TabIndex = 11;
            this.lblTemplDir.Text = "Templates Folder";
            // 
            // StepChooseTemplate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.butTempDir);
            this.Controls.Add(this.grpPreview);
            this.Controls.Add(this.txtTemplDir);
            this.Controls.Add(this.cboTemplName);
            this.Controls.Add(this.lblTemplName);
            this.Controls.Add(this.lblTemplDir);
            this.Name = "StepChooseTemplate";
            this.grpPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grpPreview;
        private System.Windows.Forms.PictureBox picPreview;
        private System.Windows.Forms.TextBox txtTemplDir;
        private System.Windows.Forms.ComboBox cboTemplName;
        private System.Windows.Forms.Label lblTemplName;
        private System.Windows.Forms.Label lblTemplDir;
        private System.Windows.Forms.Button butTempDir;


    }
}
