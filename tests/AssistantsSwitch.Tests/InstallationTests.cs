using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AssistantsSwitch.Forms;
using Xunit;

namespace AssistantsSwitch.Tests
{
    public class InstallationTests
    {
        // A deployment of the product: its deployment manifest, an application manifest listing two files and those files.
        private static string WriteDeployment(string folder, string product)
        {
            string version = Directory.CreateDirectory(Path.Combine(folder, "deploy", "Application Files", "TwojAsystent_1_0")).FullName;
            TestEnvironment.WriteProgram(Path.Combine(version, "TwojAsystent.exe"));
            File.WriteAllText(Path.Combine(version, "TwojAsystent.exe.config"), "<configuration />");
            // The application manifest names TwojAsystent.exe as a dependentAssembly and the
            // config as a file, so exactly these two are downloaded; the manifest itself is not
            // among them.
            File.WriteAllText(Path.Combine(version, "TwojAsystent.exe.manifest"), "<asmv1:assembly xmlns:asmv1=\"urn:schemas-microsoft-com:asm.v1\" xmlns=\"urn:schemas-microsoft-com:asm.v2\">"
                + "<entryPoint><commandLine file=\"TwojAsystent.exe\" parameters=\"\" /></entryPoint>"
                + "<dependency><dependentAssembly dependencyType=\"install\" codebase=\"TwojAsystent.exe\" /></dependency>"
                + "<file name=\"TwojAsystent.exe.config\" /></asmv1:assembly>");
            string manifest = Path.Combine(folder, "deploy", "TwojAsystent.application");
            // Only the product name varies; it picks the install folder Apps/<product> and the
            // name of the start-menu reference, filed under the publisher Twój Asystent.
            File.WriteAllText(manifest, "<asmv1:assembly xmlns:asmv1=\"urn:schemas-microsoft-com:asm.v1\" xmlns:asmv2=\"urn:schemas-microsoft-com:asm.v2\" xmlns=\"urn:schemas-microsoft-com:asm.v2\">"
                + "<asmv1:description asmv2:publisher=\"Twój Asystent\" asmv2:product=\"" + product + "\" />"
                + "<deployment install=\"true\" />"
                + "<dependency><dependentAssembly dependencyType=\"install\" codebase=\"Application Files/TwojAsystent_1_0/TwojAsystent.exe.manifest\" /></dependency>"
                + "</asmv1:assembly>");
            // A file: URI, which is loaded as it stands and against which the relative codebase is
            // resolved.
            return new Uri(manifest).AbsoluteUri;
        }

        private static string WriteHelperZip(string folder)
        {
            string helper = Directory.CreateDirectory(Path.Combine(folder, "helper")).FullName;
            TestEnvironment.WriteProgram(Path.Combine(helper, "ApplicationSwitchClickOnceInstallation.exe"));
            string zip = Path.Combine(folder, "ApplicationSwitchClickOnceInstallation.zip");
            ZipFile.CreateFromDirectory(helper, zip);
            return zip;
        }

        // Sends the first half of a file over HTTP on this machine, then resets the connection.
        private static string ServeHalfOf(string file)
        {
            // Port 0 lets the system pick a free port, which is read back below to build the URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            listener.BeginAcceptSocket(result =>
            {
                using (var socket = listener.EndAcceptSocket(result))
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    // The request is read once and ignored, so any path gets the same answer.
                    socket.Receive(new byte[4096]);
                    // Content-Length announces the whole file while only half is sent, so the
                    // client sees a truncated body rather than a short complete one.
                    socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + bytes.Length + "\r\n\r\n"));
                    socket.Send(bytes, bytes.Length / 2, SocketFlags.None);
                    // The pause lets the client read the half before the reset.
                    System.Threading.Thread.Sleep(300);
                    // Lingering with a zero timeout makes the close at the end of the using block
                    // send a reset instead of an orderly shutdown.
                    socket.LingerState = new LingerOption(true, 0);
                }
                // Only one connection is ever served.
                listener.Stop();
            }, null);
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/" + Path.GetFileName(file);
        }

        [Fact]
        public void InstallButtonInstallsTheDeploymentStartsItAndCloses()
        {
            string folder = TestEnvironment.Enter("install");
            var form = new FormMain();
            form.ProductInfo.ClickOnceProductUrl = WriteDeployment(folder, "Twój Asystent");

            // Without a message box the run ends only when the form closes itself, or after 60
            // seconds with closedByProgram false.
            var messages = TestEnvironment.Click(form, form.buttonInstall, shown => shown.Count > 0, out bool closedByProgram);

            Assert.Empty(messages);
            Assert.True(closedByProgram);
            Assert.Equal(100, form.progressBarInstallation.Value);
            Assert.True(File.Exists(form.ProductInfo.ProductAutoStartFileReferencePath));
            // The entry point of the Twój Asystent deployment, downloaded under
            // LocalApplicationData.
            string entryPoint = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "Twój Asystent", "TwojAsystent.exe");
            Assert.Equal(entryPoint, TestEnvironment.WaitForRun(folder));
        }

        [Theory]
        [InlineData("missing", "Could not download manifest")]
        [InlineData("Asystent Dyrektora", "Plik referencji do aplikacji nie istnieje")]
        public void InstallButtonReportsAMissingManifestOrReference(string product, string message)
        {
            string folder = TestEnvironment.Enter("install-" + product);
            var form = new FormMain();
            string url = WriteDeployment(folder, product);
            // missing points at a manifest that does not exist; Asystent Dyrektora installs, but
            // its reference is named after that product, so no Twój Asystent.appref-ms is written.
            form.ProductInfo.ClickOnceProductUrl = product == "missing" ? url + ".missing" : url;

            var messages = TestEnvironment.Click(form, form.buttonInstall, shown => shown.Count > 0, out bool closedByProgram);

            Assert.StartsWith(message, Assert.Single(messages));
            Assert.False(closedByProgram);
            Assert.False(File.Exists(form.ProductInfo.ProductAutoStartFileReferencePath));
        }

        [Fact]
        public void HelperButtonStartsTheDownloadedHelperAndCloses()
        {
            string folder = TestEnvironment.Enter("helper");
            var form = new FormMain();
            form.ProductInfo.ClickOnceInitUrl = new Uri(WriteHelperZip(folder)).AbsoluteUri;

            var messages = TestEnvironment.Click(form, form.buttonClickOnceInit, shown => shown.Count > 0, out bool closedByProgram);

            Assert.Empty(messages);
            Assert.True(closedByProgram);
            string ran = TestEnvironment.WaitForRun(folder);
            // The helper must be unpacked under the temp folder, in a folder named after it.
            Assert.StartsWith(Path.GetTempPath(), ran);
            Assert.EndsWith(Path.Combine("ApplicationSwitchClickOnceInstallation", "ApplicationSwitchClickOnceInstallation.exe"), ran);
        }

        [Theory]
        [InlineData("missing")]
        [InlineData("cut off")]
        public void HelperButtonReportsAMissingOrCutOffZip(string zip)
        {
            string folder = TestEnvironment.Enter("helper-" + zip);
            var form = new FormMain();
            // A missing file and a download cut off halfway must both end in the same single
            // message.
            form.ProductInfo.ClickOnceInitUrl = zip == "missing" ? new Uri(Path.Combine(folder, "missing.zip")).AbsoluteUri : ServeHalfOf(WriteHelperZip(folder));

            var messages = TestEnvironment.Click(form, form.buttonClickOnceInit, shown => shown.Count > 0, out bool closedByProgram);

            Assert.Equal(new[] { "brak pliku z aktualizacją" }, messages);
            Assert.False(closedByProgram);
        }
    }
}
