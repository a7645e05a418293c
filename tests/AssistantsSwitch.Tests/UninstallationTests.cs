using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AssistantsProductInstalation;
using AssistantsSwitch.Forms;
using Microsoft.Win32;
using Xunit;

namespace AssistantsSwitch.Tests
{
    public class UninstallationTests
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{4F2C4D7F-8F16-4F66-ACD4-C8E49DABC4A1}";

        [Fact]
        public void ProductPathsFollowTheUsersFolders()
        {
            TestEnvironment.Enter("paths");
            var productInfo = new ProductInfo(WindowsSystemFactory.Create());
            // Under Mono, ApplicationData follows XDG_CONFIG_HOME, which TestEnvironment sets.
            string appData = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "TalratorToolbar");

            // A backslash is an ordinary character on Unix, so the expected paths keep it
            // literally.
            Assert.Equal(Path.Combine(appData, "UnInstaller\\", "AssistantsUninstaller.exe"), productInfo.UnInstallerApplicationFilePath);
            Assert.Equal(Path.Combine(appData, "Switch\\"), productInfo.SwitchApplicationDirectory);
            Assert.Equal(Path.Combine(appData, "status.txt"), productInfo.ProductConfigurationStatusFilePath);
            // Start-menu paths are relative under Mono and resolve against the folder Enter made
            // current.
            Assert.Equal(Path.Combine("Programs", "Twój Asystent", "Twój Asystent.appref-ms"), productInfo.ProductStartMenuReferenceFilePath);
            Assert.Equal(Path.Combine("Programs", "Twój Asystent", "Odinstaluj Twojego Asystenta.lnk"), productInfo.UninstallationProductStatMenuFilePath);
            Assert.Equal("Twój Asystent.appref-ms", productInfo.ProductAutoStartFileReferencePath);
        }

        [Fact]
        public void RemoveButtonDeletesTheOldInstallation()
        {
            string folder = TestEnvironment.Enter("remove");
            var productInfo = new ProductInfo(WindowsSystemFactory.Create());
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Inny program is not one of the product's names, so its shortcut must survive.
            var shortcuts = new[] { productInfo.ProductName, productInfo.AlternativeProductName, productInfo.OriginProductName, "Inny program" }
                .Select(name => Path.Combine(desktop, name + ".lnk")).ToArray();
            foreach (string shortcut in shortcuts)
                File.WriteAllText(shortcut, "");
            var keys = new[] { @"SOFTWARE\TwojAsystent", @"SOFTWARE\AsystentDyrektora" };
            // Substring(9) drops the nine characters of SOFTWARE\, giving the folders TwojAsystent
            // and AsystentDyrektora.
            var installations = keys.Select(key => Path.Combine(folder, key.Substring(9))).ToArray();
            for (int i = 0; i < keys.Length; i++)
            {
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(installations[i], "bin")).FullName, "TwojAsystent.exe"), "");
                using (var key = Registry.LocalMachine.CreateSubKey(keys[i]))
                    key.SetValue("path", installations[i]);
            }
            Registry.LocalMachine.CreateSubKey(UninstallKey).Close();
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(productInfo.OriginProductCommonStartMenuDirectoryPath).FullName, "Asystent Dyrektora.lnk"), "");
            // A copy of sleep named TwojAsystent gives removal a running process of that name to
            // end.
            string sleep = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "process")).FullName, "TwojAsystent");
            File.Copy("/bin/sleep", sleep);
            // 60 seconds outlasts the test, so an exit within 5 seconds shows that removal ended
            // it.
            var process = Process.Start(new ProcessStartInfo(sleep, "60") { UseShellExecute = false });

            var form = new FormMain();
            // Messages are not checked; the form closes at the first tick with no box open.
            TestEnvironment.Click(form, form.buttonUninstall, messages => true, out _);

            Assert.True(process.WaitForExit(5000));
            Assert.Equal(new[] { shortcuts[3] }, shortcuts.Where(File.Exists));
            Assert.DoesNotContain(installations, Directory.Exists);
            Assert.Null(Registry.LocalMachine.OpenSubKey(keys[0]));
            Assert.Null(Registry.LocalMachine.OpenSubKey(keys[1]));
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
            Assert.False(Directory.Exists(productInfo.OriginProductCommonStartMenuDirectoryPath));
        }

        [Fact]
        public void CreateUninstallerButtonUnpacksTheUninstallerAndSavesItsShortcut()
        {
            TestEnvironment.Enter("uninstaller");
            var form = new FormMain();
            var productInfo = form.ProductInfo;
            string shortcut = Path.Combine(productInfo.ProductStartMenuDirectoryPath, "Odinstaluj Twojego Asystenta.lnk");
            var uninstaller = (byte[])Properties.Resources.ResourceManager.GetObject("AssistantsUninstaller");

            var messages = TestEnvironment.Click(form, form.buttonCreateUninstaller, shown => shown.Count > 0, out _);

            // The form reports the shortcut path as its only message.
            Assert.Equal(new[] { shortcut }, messages);
            Assert.Equal(uninstaller, File.ReadAllBytes(productInfo.UnInstallerApplicationFilePath));
            // The shortcut is read as text lines holding Path= and IconLocation= entries.
            var lines = File.ReadAllLines(shortcut);
            Assert.Contains("Path=" + productInfo.UnInstallerApplicationFilePath, lines);
            Assert.Contains("IconLocation=" + productInfo.UnInstallerApplicationFilePath + ",0", lines);

            // Overwriting the file checks that a second click replaces an existing uninstaller.
            File.WriteAllText(productInfo.UnInstallerApplicationFilePath, "stary deinstalator");
            form = new FormMain();
            TestEnvironment.Click(form, form.buttonCreateUninstaller, shown => shown.Count > 0, out _);
            Assert.Equal(uninstaller, File.ReadAllBytes(productInfo.UnInstallerApplicationFilePath));
        }
    }
}
