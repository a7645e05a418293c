namespace AssistantsSwitch.Forms
{
    partial class FormMain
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.progressBarInstallation = new System.Windows.Forms.ProgressBar();
            this.buttonUninstall = new System.Windows.Forms.Button();
            this.buttonCreateUninstaller = new System.Windows.Forms.Button();
            this.buttonInstall = new System.Windows.Forms.Button();
            this.buttonClickOnceInit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBarInstallation
            // 
            this.progressBarInstallation.Location = new System.Drawing.Point(12, 12);
            this.progressBarInstallation.Name = "progressBarInstallation";
            this.progressBarInstallation.Size = new System.Drawing.Size(360, 23);
            this.progressBarInstallation.TabIndex = 0;
            // 
            // buttonUninstall
            // 
            this.buttonUninstall.Location = new System.Drawing.Point(12, 45);
            this.buttonUninstall.Name = "buttonUninstall";
            this.buttonUninstall.Size = new System.Drawing.Size(360, 30);
            this.buttonUninstall.TabIndex = 1;
            this.buttonUninstall.Text = "Usuń starą instalację";
            this.buttonUninstall.Click += new System.EventHandler(this.buttonUninstall_Click);
            // 
            // buttonCreateUninstaller
            // 
            this.buttonCreateUninstaller.Location = new System.Drawing.Point(12, 81);
            this.buttonCreateUninstaller.Name = "buttonCreateUninstaller";
            this.buttonCreateUninstaller.Size = new System.Drawing.Size(360, 30);
            this.buttonCreateUninstaller.TabIndex = 2;
            this.buttonCreateUninstaller.Text = "Utwórz deinstalator";
            this.buttonCreateUninstaller.Click += new System.EventHandler(this.buttonCreateUninstaller_Click);
            // 
            // buttonInstall
            // 
            this.buttonInstall.Location = new System.Drawing.Point(12, 117);
            this.buttonInstall.Name = "buttonInstall";
            this.buttonInstall.Size = new System.Drawing.Size(360, 30);
            this.buttonInstall.TabIndex = 3;
            this.buttonInstall.Text = "Zainstaluj";
            this.buttonInstall.Click += new System.EventHandler(this.buttonInstall_Click);
            // 
            // buttonClickOnceInit
            // 
            this.buttonClickOnceInit.Location = new System.Drawing.Point(12, 153);
            this.buttonClickOnceInit.Name = "buttonClickOnceInit";
            this.buttonClickOnceInit.Size = new System.Drawing.Size(360, 30);
            this.buttonClickOnceInit.TabIndex = 4;
            this.buttonClickOnceInit.Text = "Zainstaluj przez program pomocniczy";
            this.buttonClickOnceInit.Click += new System.EventHandler(this.buttonClickOnceInit_Click);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(384, 195);
            this.Controls.Add(this.progressBarInstallation);
            this.Controls.Add(this.buttonUninstall);
            this.Controls.Add(this.buttonCreateUninstaller);
            this.Controls.Add(this.buttonInstall);
            this.Controls.Add(this.buttonClickOnceInit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.ProgressBar progressBarInstallation;
        internal System.Windows.Forms.Button buttonUninstall;
        internal System.Windows.Forms.Button buttonCreateUninstaller;
        internal System.Windows.Forms.Button buttonInstall;
        internal System.Windows.Forms.Button buttonClickOnceInit;
    }
}
