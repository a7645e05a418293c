/*
 * Installs a ClickOnce application from a deployment manifest URL in asynchronous steps chained by
 * events: download the manifest, check its requirements and start the application download, then
 * react to completion. The handlers share the InPlaceHostingManager field and the progress bar,
 * both set in InstallApplication, so that method must run first. On success the product's Start
 * menu reference file is copied to the autostart location and launched, and the form hosting the
 * progress bar is closed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AssistantsProductInstalation;
using System.Deployment.Application;
using System.Diagnostics;
using System.Threading;

namespace AssistantsSwitch.Services
{
    public class InstallationService
    {
        /// <summary>
        /// Created anew on each InstallApplication call; the handlers act on the current instance.
        /// </summary>
        private InPlaceHostingManager iphm;
        /// <summary>
        /// Its parent must be a Form, which is closed after a successful install.
        /// </summary>
        private ProgressBar LoadApplicationProgressBar;
        private ProductInfo ProductInfo;
        private IWindowsSystem WindowsSystem;

        public InstallationService(ProductInfo productInfo, IWindowsSystem windowsSystem)
        {
            ProductInfo = productInfo;
            WindowsSystem = windowsSystem;
        }

        /// <summary>
        /// Returns once the manifest download starts. An invalid URL or an unsupported platform
        /// ends it early with a message, before any handler is registered.
        /// </summary>
        public void InstallApplication(string deployManifestUriStr, ProgressBar loadApplicationProgressBar)
        {
            LoadApplicationProgressBar = loadApplicationProgressBar;
            // figure out the ApplicationIdentity for the application
            try
            {
                Uri deplUri = new Uri(deployManifestUriStr);
                // false: the application is not hosted in this process.
                iphm = new InPlaceHostingManager(deplUri, false);
            }
            catch (UriFormatException uriEx)
            {
                MessageBox.Show("Cannot install the application: The deployment manifest URL supplied is not a valid URL. Error: " + uriEx.Message);
                return;
            }
            catch (PlatformNotSupportedException platformEx)
            {
                MessageBox.Show("Cannot install the application: This program requires Windows XP or higher. Error: " + platformEx.Message);
                return;
            }
            catch (ArgumentException argEx)
            {
                MessageBox.Show("Cannot install the application: The deployment manifest URL supplied is not a valid URL. Error: " + argEx.Message);
                return;
            }

            //Register event handlers
            iphm.GetManifestCompleted += new EventHandler<GetManifestCompletedEventArgs>(iphm_GetManifestCompleted);

            // Initiate download of the application manifest
            iphm.GetManifestAsync();
        }


        #region Event Handling

        /// <summary>
        /// Runs after the manifest arrives. Each failure shows a message and stops the chain, so no
        /// download starts.
        /// </summary>
        private void iphm_GetManifestCompleted(object sender, GetManifestCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Could not download manifest. Error: " + e.Error.Message);
                return;
            }

            //Verify that the application meets security requirements
            try
            {
                // true grants the application trust as part of the check; unmet requirements throw
                // and are reported below.
                iphm.AssertApplicationRequirements(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while verifying the application. Error: " + ex.Message);
                return;
            }

            // Register for download progress notifications
            iphm.DownloadProgressChanged += new EventHandler<DownloadProgressChangedEventArgs>(iphm_DownloadProgressChanged);

            // Register for the download completed notification
            iphm.DownloadApplicationCompleted += new EventHandler<DownloadApplicationCompletedEventArgs>(iphm_DownloadApplicationCompleted);

            // Initiate the download of the application
            try
            {
                iphm.DownloadApplicationAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot initiate download of application. Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Any exception while handling the result, including from the file copy or the Form cast,
        /// is shown as a message instead of propagating.
        /// </summary>
        private void iphm_DownloadApplicationCompleted(object sender, DownloadApplicationCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    MessageBox.Show("Could not download and install application. Error: " + e.Error.Message);
                }
                else
                {
                    // Without the Start menu reference file nothing is launched and the form stays
                    // open.
                    if (File.Exists(ProductInfo.ProductStartMenuReferenceFilePath))
                    {
                        // File.Copy does not overwrite, so an existing autostart copy is deleted
                        // first.
                        if (File.Exists(ProductInfo.ProductAutoStartFileReferencePath))
                        {
                            File.Delete(ProductInfo.ProductAutoStartFileReferencePath);
                        }
                        File.Copy(ProductInfo.ProductStartMenuReferenceFilePath, ProductInfo.ProductAutoStartFileReferencePath);
                        Process.Start(ProductInfo.ProductAutoStartFileReferencePath);
                        // Blocks the calling thread for 1.2 seconds after the launch, then closes
                        // the form holding the progress bar.
                        Thread.Sleep(1200);
                        ((Form)LoadApplicationProgressBar.Parent).Close();
                    }
                    else
                    {
                        MessageBox.Show($"Plik referencji do aplikacji nie istnieje w podanej lokalizacji.");
                        return;
                    }
                }
            }
            catch(Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// ProgressPercentage runs from 0 to 100, matching the ProgressBar's default range; a
        /// Maximum below 100 would make this setter throw.
        /// </summary>
        private void iphm_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            LoadApplicationProgressBar.Value = e.ProgressPercentage;
        }

        #endregion
    }
}
