using System;
using System.Windows.Forms;
using AssistantsProductInstalation;
using AssistantsSwitch.Managers;
using AssistantsSwitch.Services;

namespace AssistantsSwitch.Forms
{
    public partial class FormMain : Form
    {
        internal readonly ProductInfo ProductInfo;
        private readonly IWindowsSystem WindowsSystem;
        private readonly InstallationManager InstallationManager;
        private readonly InstallationService InstallationService;

        /// <summary>
        /// The order matters. ProductInfo needs WindowsSystem, and both the manager and the service
        /// need ProductInfo.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            WindowsSystem = WindowsSystemFactory.Create();
            ProductInfo = new ProductInfo(WindowsSystem);
            InstallationManager = new InstallationManager(ProductInfo);
            InstallationService = new InstallationService(ProductInfo, WindowsSystem);
            Text = ProductInfo.ProductName;
        }

        private void buttonUninstall_Click(object sender, EventArgs e)
        {
            new UIActionManager().Start(this);
        }

        private void buttonCreateUninstaller_Click(object sender, EventArgs e)
        {
            InstallationManager.CreateAppUninstaller();
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            // This returns at once because the install runs asynchronously. When it succeeds, the
            // service closes this form through the progress bar's Parent.
            InstallationService.InstallApplication(ProductInfo.ClickOnceProductUrl, progressBarInstallation);
        }

        private void buttonClickOnceInit_Click(object sender, EventArgs e)
        {
            // ClickOnceInit closes this form itself after it starts the downloaded helper.
            InstallationManager.ClickOnceInit(this);
        }
    }
}
