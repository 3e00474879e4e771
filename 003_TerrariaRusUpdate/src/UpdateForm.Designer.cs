namespace TerrariaRusUpdate
{
    partial class UpdateForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof(UpdateForm) );
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.labelLastVer = new System.Windows.Forms.Label();
            this.labelCurVer = new System.Windows.Forms.Label();
            this.labelLastVersion = new System.Windows.Forms.Label();
            this.labelCurrentVersion = new System.Windows.Forms.Label();
            this.comboBoxGameVer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxRusVer = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxServer = new System.Windows.Forms.CheckBox();
            this.radioButtonSteam = new System.Windows.Forms.RadioButton();
            this.radioButtonGOG = new System.Windows.Forms.RadioButton();
            this.radioButtonServer = new System.Windows.Forms.RadioButton();
            this.buttonSettings = new System.Windows.Forms.Button();
            this.linkLabelLanviVex = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources( this.buttonCancel, "buttonCancel" );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler( this.buttonCancel_Click );
            // 
            // buttonUpdate
            // 
            resources.ApplyResources( this.buttonUpdate, "buttonUpdate" );
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler( this.buttonUpdate_Click );
            // 
            // labelLastVer
            // 
            resources.ApplyResources( this.labelLastVer, "labelLastVer" );
            this.labelLastVer.Name = "labelLastVer";
            // 
            // labelCurVer
            // 
            resources.ApplyResources( this.labelCurVer, "labelCurVer" );
            this.labelCurVer.Name = "labelCurVer";
            // 
            // labelLastVersion
            // 
            resources.ApplyResources( this.labelLastVersion, "labelLastVersion" );
            this.labelLastVersion.Name = "labelLastVersion";
            // 
            // labelCurrentVersion
            // 
            resources.ApplyResources( this.labelCurrentVersion, "labelCurrentVersion" );
            this.labelCurrentVersion.Name = "labelCurrentVersion";
            // 
            // comboBoxGameVer
            // 
            resources.ApplyResources( this.comboBoxGameVer, "comboBoxGameVer" );
            this.comboBoxGameVer.FormattingEnabled = true;
            this.comboBoxGameVer.Name = "comboBoxGameVer";
            this.comboBoxGameVer.SelectedIndexChanged += new System.EventHandler( this.comboBoxGameVer_SelectedIndexChanged );
            // 
            // label2
            // 
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // comboBoxRusVer
            // 
            resources.ApplyResources( this.comboBoxRusVer, "comboBoxRusVer" );
            this.comboBoxRusVer.FormattingEnabled = true;
            this.comboBoxRusVer.Name = "comboBoxRusVer";
            // 
            // label3
            // 
            resources.ApplyResources( this.label3, "label3" );
            this.label3.Name = "label3";
            // 
            // checkBoxServer
            // 
            resources.ApplyResources( this.checkBoxServer, "checkBoxServer" );
            this.checkBoxServer.Checked = true;
            this.checkBoxServer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxServer.Name = "checkBoxServer";
            this.checkBoxServer.UseVisualStyleBackColor = true;
            // 
            // radioButtonSteam
            // 
            resources.ApplyResources( this.radioButtonSteam, "radioButtonSteam" );
            this.radioButtonSteam.Checked = true;
            this.radioButtonSteam.Name = "radioButtonSteam";
            this.radioButtonSteam.TabStop = true;
            this.radioButtonSteam.UseVisualStyleBackColor = true;
            this.radioButtonSteam.CheckedChanged += new System.EventHandler( this.radioButtonSteam_CheckedChanged );
            // 
            // radioButtonGOG
            // 
            resources.ApplyResources( this.radioButtonGOG, "radioButtonGOG" );
            this.radioButtonGOG.Name = "radioButtonGOG";
            this.radioButtonGOG.UseVisualStyleBackColor = true;
            this.radioButtonGOG.CheckedChanged += new System.EventHandler( this.radioButtonGOG_CheckedChanged );
            // 
            // radioButtonServer
            // 
            resources.ApplyResources( this.radioButtonServer, "radioButtonServer" );
            this.radioButtonServer.Name = "radioButtonServer";
            this.radioButtonServer.TabStop = true;
            this.radioButtonServer.UseVisualStyleBackColor = true;
            this.radioButtonServer.CheckedChanged += new System.EventHandler( this.radioButtonServer_CheckedChanged );
            // 
            // buttonSettings
            // 
            resources.ApplyResources( this.buttonSettings, "buttonSettings" );
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.UseVisualStyleBackColor = true;
            this.buttonSettings.Click += new System.EventHandler( this.buttonSettings_Click );
            // 
            // linkLabelLanviVex
            // 
            resources.ApplyResources( this.linkLabelLanviVex, "linkLabelLanviVex" );
            this.linkLabelLanviVex.Name = "linkLabelLanviVex";
            this.linkLabelLanviVex.TabStop = true;
            this.linkLabelLanviVex.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkLabelLanviVex_LinkClicked );
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::TerrariaRusUpdate.Properties.Resources.Logo;
            resources.ApplyResources( this.pictureBox1, "pictureBox1" );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // UpdateForm
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.pictureBox1 );
            this.Controls.Add( this.linkLabelLanviVex );
            this.Controls.Add( this.buttonSettings );
            this.Controls.Add( this.radioButtonServer );
            this.Controls.Add( this.radioButtonGOG );
            this.Controls.Add( this.radioButtonSteam );
            this.Controls.Add( this.checkBoxServer );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.comboBoxRusVer );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.comboBoxGameVer );
            this.Controls.Add( this.buttonCancel );
            this.Controls.Add( this.buttonUpdate );
            this.Controls.Add( this.labelLastVer );
            this.Controls.Add( this.labelCurVer );
            this.Controls.Add( this.labelLastVersion );
            this.Controls.Add( this.labelCurrentVersion );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "UpdateForm";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.Label labelLastVer;
        private System.Windows.Forms.Label labelCurVer;
        private System.Windows.Forms.Label labelLastVersion;
        private System.Windows.Forms.Label labelCurrentVersion;
        private System.Windows.Forms.ComboBox comboBoxGameVer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxRusVer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxServer;
        private System.Windows.Forms.RadioButton radioButtonSteam;
        private System.Windows.Forms.RadioButton radioButtonGOG;
        private System.Windows.Forms.RadioButton radioButtonServer;
        private System.Windows.Forms.Button buttonSettings;
        private System.Windows.Forms.LinkLabel linkLabelLanviVex;
        private System.Windows.Forms.PictureBox pictureBox1;

    }
}
