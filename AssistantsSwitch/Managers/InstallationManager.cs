/*
 * Installs and removes files for one product described by the ProductInfo passed to the
 * constructor. ClickOnceInit downloads a zipped installer into a fresh temporary folder, unpacks
 * it, starts its executable and closes the main form. CreateAppUninstaller rebuilds the
 * uninstaller folder from the embedded resources, then saves a shortcut to it in the product's
 * Start menu folder through the shell link COM types declared at the bottom. Folder removal clears
 * file attributes first and then deletes contents bottom-up, so read-only files do not stop the
 * deletion.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.IO.Compression;
using AssistantsSwitch.Forms;
using System.Text;
using AssistantsSwitch.Managers;
using System.Runtime.InteropServices;
using AssistantsProductInstalation;
using System.Linq;
using System.Diagnostics;

namespace AssistantsSwitch.Managers
{
    internal sealed partial class InstallationManager
    {
        /// <summary>
        /// Supplies every path, name and URL the methods here use; it is set once in the
        /// constructor.
        /// </summary>
        private readonly ProductInfo ProductInfo;
        internal InstallationManager(ProductInfo productInfo)
        {
            ProductInfo = productInfo;
        }
        /// <summary>
        /// Empties the product's Start menu folder when it exists, then empties path. Path itself
        /// is not checked, so a missing path throws from File.SetAttributes.
        /// </summary>
        private void DeleteAllFiles(string path)
        {
            if (Directory.Exists(ProductInfo.ProductStartMenuDirectoryPath))
                DeleteFolder(ProductInfo.ProductStartMenuDirectoryPath);

            DeleteFolder(path);
        }

        /// <summary>
        /// Attributes go first because deleting a read-only file throws. Only the contents go; the
        /// folder at path itself is left in place.
        /// </summary>
        private void DeleteFolder(string path)
        {
            ClearAttributes(path);
            ClearDirectory(path);
        }

        /// <summary>
        /// Walks the tree depth-first, setting Normal on the folder, on each file directly in it
        /// and, by recursion, on every subfolder and its files.
        /// </summary>
        private void ClearAttributes(string currentDir)
        {
            File.SetAttributes(currentDir, FileAttributes.Normal);

            string[] files = Directory.GetFiles(currentDir);
            string[] dirs = Directory.GetDirectories(currentDir);

            foreach (string file in files)
                File.SetAttributes(file, FileAttributes.Normal);

            foreach (string dir in dirs)
                ClearAttributes(dir);
        }

        /// <summary>
        /// Deletes the files at this level, then recurses into each subfolder and removes that
        /// subfolder once it holds no files; by then its own subfolders were removed by the deeper
        /// call.
        /// </summary>
        private void ClearDirectory(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);

            FileInfo[] files = directory.GetFiles();
            foreach (FileInfo file in files)
            {
                file.Delete();
            }

            DirectoryInfo[] directories = directory.GetDirectories();            
            foreach (DirectoryInfo subdirectory in directories)
            {
                ClearDirectory(subdirectory.FullName);
                if (subdirectory.GetFiles().Length == 0)
                    subdirectory.Delete();
            }
        }

        /// <summary>
        /// True when at least one name in appNames matches a running process. Every name is checked
        /// even after a match, and an empty array gives false. Names are taken as
        /// Process.GetProcessesByName expects them, without the .exe extension.
        /// </summary>
        private static bool IsProductProcessRunning(string[] appNames)
        {
            bool foundAnyProcessesByName = false;

            foreach (string appName in appNames)
            {
                if(Process.GetProcessesByName(appName).Any())
                    foundAnyProcessesByName = true;
            }

            return foundAnyProcessesByName;
        }

        /// <summary>
        /// Returns as soon as the download starts; the rest runs in the completion handler.
        /// </summary>
        public void ClickOnceInit(FormMain formMain)
        {
            // A new GUID per call gives a unique temp folder, e.g.
            // ApplicationSwitchClickOnceInstallation_<guid>. ExtractToDirectory throws when a
            // target file already exists, so it never meets files from an earlier run.
            var unicCatalogName = Guid.NewGuid().ToString();
            string basePath = Path.Combine(Path.GetTempPath(), "ApplicationSwitchClickOnceInstallation" + "_" + unicCatalogName);
            Directory.CreateDirectory(basePath);
            WebClient client = new WebClient();
            string extractPath = Path.Combine(basePath, "ApplicationSwitchClickOnceInstallation");
            string zipPath = Path.Combine(basePath, "ApplicationSwitchClickOnceInstallation" + ".zip");
            client.Headers.Add("Accept: text/html, application/xhtml+xml, */*");
            client.Headers.Add("User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)");
            // Registered before DownloadFileAsync starts so the completion cannot be missed.
            // WebClient raises it on the synchronization context captured when the download
            // starts, so when started from the UI thread, formMain.Close runs there.
            client.DownloadFileCompleted += (sender, e) =>
            {
                // A failed, missing or zero-byte download ends here with a message; nothing is
                // extracted and the form stays open.
                if (e.Error != null || !File.Exists(zipPath) || new FileInfo(zipPath).Length == 0)
                {
                    MessageBox.Show("brak pliku z aktualizacją");
                    return;
                }

                ZipFile.ExtractToDirectory(zipPath, extractPath);
                // The executable is expected under the same base name as the zip, at the root of
                // the extracted folder.
                ProcessStartInfo psInfo = new ProcessStartInfo(Path.Combine(extractPath, "ApplicationSwitchClickOnceInstallation" + ".exe"));
                // Starts the process directly rather than through the shell, with the extraction
                // folder as its working directory so it finds the files next to it.
                psInfo.UseShellExecute = false;
                psInfo.WorkingDirectory = extractPath;
                psInfo.LoadUserProfile = true;
                System.Diagnostics.Process.Start(psInfo);
                // The form closes only after the new process has been launched.
                formMain.Close();
            };
            string url = ProductInfo.ClickOnceInitUrl;
            // An invalid or relative URL throws here, before any download begins.
            client.DownloadFileAsync(new Uri(url), zipPath);
        }

        /// <summary>
        /// Makes sure the user directory exists, empties any previous uninstaller folder, writes
        /// the embedded resources into it and adds the Start menu shortcut. The Start menu folder
        /// is created first because saving the shortcut into a missing folder fails.
        /// </summary>
        public void CreateAppUninstaller()
        {
            if (!Directory.Exists(ProductInfo.ProductUserDirectory))
                Directory.CreateDirectory(ProductInfo.ProductUserDirectory);

            // Existing contents are removed so files from an earlier uninstaller do not linger.
            // CreateDirectory below does nothing when the emptied folder remains.
            if (Directory.Exists(ProductInfo.UninstallerApplicationDirectory))
                DeleteFolder(ProductInfo.UninstallerApplicationDirectory);

            Directory.CreateDirectory(ProductInfo.UninstallerApplicationDirectory);
            
            // Enumerates the resources for the current UI culture, loading the set if needed and
            // falling back to parent cultures.
            foreach (System.Collections.DictionaryEntry entry in Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true))
            {
                string resource = entry.Key.ToString();
                // String resources are written as text and byte arrays as raw bytes; any other
                // resource type is skipped.
                if (entry.Value is string)
                {
                    string fileContents = entry.Value.ToString();
                    // Paths are joined by concatenation, so UninstallerApplicationDirectory must
                    // end with a separator.
                    File.WriteAllText(ProductInfo.UninstallerApplicationDirectory + GetFileName(resource), fileContents);
                    continue;
                }

                if (entry.Value is byte[])
                {
                    byte[] fileData = (byte[])entry.Value;
                    File.WriteAllBytes(ProductInfo.UninstallerApplicationDirectory + GetFileName(resource), fileData);
                }
            }

            if (!Directory.Exists(ProductInfo.ProductStartMenuDirectoryPath))
                Directory.CreateDirectory(ProductInfo.ProductStartMenuDirectoryPath);

            AddUninstallerShortCut();
        }

        /// <summary>
        /// Target and icon both point at the uninstaller executable, with icon index 0. The full
        /// shortcut path is shown in a message box before the .lnk file is written through
        /// IPersistFile.Save.
        /// </summary>
        private void AddUninstallerShortCut()
        {
            var link = (IShellLink)new ShellLink();
            link.SetDescription("Odinstaluj Twojego Asystenta");
            link.SetPath(Path.Combine(ProductInfo.UninstallerApplicationDirectory, ProductInfo.UnInstallerApplicationName + ".exe"));
            link.SetIconLocation(Path.Combine(ProductInfo.UninstallerApplicationDirectory, ProductInfo.UnInstallerApplicationName + ".exe"), 0);
            MessageBox.Show(Path.Combine(ProductInfo.ProductStartMenuDirectoryPath, "Odinstaluj Twojego Asystenta" + ".lnk"));
            link.Save(Path.Combine(ProductInfo.ProductStartMenuDirectoryPath, "Odinstaluj Twojego Asystenta" + ".lnk"), false);
        }

        /// <summary>
        /// Maps a resource key to a file name. The uninstaller's own name, compared
        /// case-insensitively, gets .exe, e.g. 'uninstaller' becomes 'uninstaller.exe'. This check
        /// comes first, so it wins over the next one.
        /// </summary>
        private string GetFileName(string fileName)
        {
            if (fileName.Equals(ProductInfo.UnInstallerApplicationName, StringComparison.CurrentCultureIgnoreCase))
            {
                return fileName + ".exe";
            }

            // Any other key ending in 'exe' (case-sensitive) gets '.config', e.g. 'Toolexe'
            // becomes 'Toolexe.config'. Everything else gets '.dll', e.g. 'Core' becomes
            // 'Core.dll'.
            if(fileName.EndsWith("exe"))
                return fileName + ".config";

            return fileName + ".dll";
        }

        private void PerformStep(int step)
        {            
            while (step-- != 0)
            {
            }
        }       
        
        /// <summary>
        /// COM class for the shell link object. Creating it with new and casting to IShellLink
        /// obtains the interface through COM.
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLink
        {
        }

        /// <summary>
        /// Members must stay in the native interface's order, since COM calls go by slot position;
        /// adding, removing or reordering one makes every later call hit the wrong method. The Save
        /// used for the shortcut comes from the inherited IPersistFile.
        /// </summary>
        [ComImport]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellLink : System.Runtime.InteropServices.ComTypes.IPersistFile
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
    }    
}
