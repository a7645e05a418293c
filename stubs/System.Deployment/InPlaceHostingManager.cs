// Stand-in for ClickOnce's System.Deployment.Application (Windows only; Mono's System.Deployment is empty).
// Does an in-place install for real: reads the deployment manifest, downloads the application manifest and its
// files into LocalApplicationData and writes the start-menu .appref-ms as an executable launcher run with mono.
// Events are raised on the synchronization context of the thread that created the manager.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace System.Deployment.Application
{
    public class GetManifestCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetManifestCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }
    }

    public class DownloadApplicationCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DownloadApplicationCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }
    }

    public class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DownloadProgressChangedEventArgs(int progressPercentage) : base(progressPercentage, null)
        {
        }
    }

    public class InPlaceHostingManager
    {
        private readonly Uri DeploymentUri;
        private readonly SynchronizationContext Context;
        private XDocument DeploymentManifest;

        public event EventHandler<GetManifestCompletedEventArgs> GetManifestCompleted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<DownloadApplicationCompletedEventArgs> DownloadApplicationCompleted;

        /// <summary>
        /// launchInHostProcess is ignored in this stub; in ClickOnce it decides whether the
        /// application runs inside the host process.
        /// </summary>
        public InPlaceHostingManager(Uri deploymentManifest, bool launchInHostProcess)
        {
            DeploymentUri = deploymentManifest;
            Context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public void GetManifestAsync()
        {
            Run(() =>
            {
                var manifest = XDocument.Load(DeploymentUri.AbsoluteUri);
                if (Element(manifest, "deployment") == null)
                    throw new InvalidDataException("To nie jest manifest wdrożenia: " + DeploymentUri);
                DeploymentManifest = manifest;
            }, error => GetManifestCompleted?.Invoke(this, new GetManifestCompletedEventArgs(error)));
        }

        /// <summary>
        /// grantApplicationTrust is ignored and only a loaded manifest is checked, whereas
        /// ClickOnce also checks platform requirements and trust here.
        /// </summary>
        public void AssertApplicationRequirements(bool grantApplicationTrust)
        {
            if (DeploymentManifest == null)
                throw new InvalidOperationException("Manifest wdrożenia nie został pobrany.");
        }

        public void DownloadApplicationAsync()
        {
            Run(() =>
            {
                var description = Element(DeploymentManifest, "description");
                string product = Attribute(description, "product");
                var applicationUri = new Uri(DeploymentUri, Attribute(Element(DeploymentManifest, "dependentAssembly"), "codebase"));
                var applicationManifest = XDocument.Load(applicationUri.AbsoluteUri);
                var files = applicationManifest.Descendants()
                    .Select(e => e.Name.LocalName == "file" ? Attribute(e, "name") : e.Name.LocalName == "dependentAssembly" ? Attribute(e, "codebase") : null)
                    .Where(f => f != null).ToList();
                string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", product);
                using (var client = new WebClient())
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        string file = Path.Combine(directory, files[i]);
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        client.DownloadFile(new Uri(applicationUri, files[i]), file);
                        var progress = new DownloadProgressChangedEventArgs((i + 1) * 100 / files.Count);
                        Context.Post(state => DownloadProgressChanged?.Invoke(this, progress), null);
                    }
                }
                string entryPoint = Path.Combine(directory, Attribute(Element(applicationManifest, "commandLine"), "file"));
                string reference = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs",
                    Attribute(description, "publisher"), Attribute(description, "suiteName") ?? "", product + ".appref-ms");
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(reference)));
                // The .appref-ms is a shell launcher here, unlike ClickOnce, which writes an
                // application reference.
                File.WriteAllText(reference, "#!/bin/sh\nexec mono \"" + entryPoint + "\" \"$@\"\n");
                chmod(reference, Convert.ToInt32("755", 8));
            }, error => DownloadApplicationCompleted?.Invoke(this, new DownloadApplicationCompletedEventArgs(error)));
        }

        private void Run(Action work, Action<Exception> completed)
        {
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    work();
                }
                catch (Exception exception)
                {
                    error = exception;
                }
                Context.Post(state => completed(error), null);
            });
        }

        private static XElement Element(XDocument manifest, string name)
        {
            return manifest.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
        }

        private static string Attribute(XElement element, string name)
        {
            return element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
        }

        [DllImport("libc")]
        private static extern int chmod(string path, int mode);
    }
}
