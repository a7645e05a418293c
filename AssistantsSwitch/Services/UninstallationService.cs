/*
 * Removes the product from the machine in one synchronous pass. UninstallShell first kills the
 * product's running processes. Uninstall then deletes desktop shortcuts under three product names,
 * and the install folders recorded in two registry keys under HKLM\SOFTWARE together with those
 * keys. It next removes three common Start menu folders and the global autostart file, and finally
 * an entry under the Windows Uninstall registry key. Files, folders and keys are checked for
 * existence first, so parts already gone are skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AssistantsSwitch.Enums;
using AssistantsSwitch.Forms;
using AssistantsProductInstalation;
using Microsoft.Win32;

namespace AssistantsSwitch.Services
{
    internal static class UninstallationService
    {
        private static readonly string DataPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\" + "WipToolbar\\";
        internal static UninstallationPhase CurrentPhase { get; set; }
        /// <summary>
        /// Kills every process matching each product process name, pausing one second after each
        /// kill; with no matches nothing waits. Kill returns before the process has fully exited,
        /// and the pause gives it time to release its files.
        /// </summary>
        private static void TerminateAppProcesses(ProductInfo productInfo)
        {
            foreach (string processName in productInfo.ProductProcessNames)
            {
                foreach (var process in Process.GetProcessesByName(processName))
                {
                    process.Kill();
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Processes are stopped before deletion because files held open by a running process
        /// cannot be deleted.
        /// </summary>
        public static void UninstallShell(ProductInfo productInfo)
        {
            TerminateAppProcesses(productInfo);
            Uninstall(productInfo);
        }
        private static void Uninstall(ProductInfo productInfo)
        {
            // Shortcut file names for the current, alternative and original product names; each
            // one is deleted from the current user's desktop if present.
            string fileName = productInfo.ProductName + ".lnk";
            string oldFileName = productInfo.AlternativeProductName + ".lnk";
            string originFileName = productInfo.OriginProductName + ".lnk";
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName)))
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName));

            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), oldFileName)))
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), oldFileName));

            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), originFileName)))
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), originFileName));
            
            // On a 64-bit OS the 64-bit registry view is opened explicitly, so a 32-bit process
            // reads the same keys as a 64-bit one; otherwise the default HKLM key is used.
            using (var localKey = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine)
            {
                using (var mySoft = localKey.OpenSubKey("SOFTWARE\\TwojAsystent"))
                {
                    if (mySoft != null)
                    {
                        // The key must hold a 'path' value: a missing one makes ToString throw and
                        // stops every later step. The folder it names is deleted only if it
                        // exists.
                        DeleteAllFiles(mySoft.GetValue("path").ToString());
                        // false: no exception is thrown if the key is already gone.
                        localKey.DeleteSubKey("SOFTWARE\\TwojAsystent", false);
                    }
                }
            }

            using (var localKey = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine)
            {
                using (var mySoft = localKey.OpenSubKey("SOFTWARE\\AsystentDyrektora"))
                {
                    if (mySoft != null)
                    {
                        DeleteAllFiles(mySoft.GetValue("path").ToString());
                        localKey.DeleteSubKey("SOFTWARE\\AsystentDyrektora", false);
                    }
                }
            }

            // Each of these three Start menu folders is removed together with its contents.
            if (Directory.Exists(productInfo.ProductCommonStartMenuDirectoryPath))
                DeleteFolder(productInfo.ProductCommonStartMenuDirectoryPath);

            if (Directory.Exists(productInfo.OriginProductCommonStartMenuDirectoryPath))
                DeleteFolder(productInfo.OriginProductCommonStartMenuDirectoryPath);

            if (Directory.Exists(productInfo.AlternativeProductCommonStartMenuDirectoryPath))
                DeleteFolder(productInfo.AlternativeProductCommonStartMenuDirectoryPath);

            if (File.Exists(productInfo.ProductGlobalAutoStartFullFilePath))
                File.Delete(productInfo.ProductGlobalAutoStartFullFilePath);


            using (var localKey = Environment.Is64BitOperatingSystem ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine)
            {
                // Removed last, and only when present, since DeleteSubKey without the flag throws
                // on a missing key.
                using (var mySoft = localKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{4F2C4D7F-8F16-4F66-ACD4-C8E49DABC4A1}"))
                {
                    if (mySoft != null)
                    {
                        localKey.DeleteSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{4F2C4D7F-8F16-4F66-ACD4-C8E49DABC4A1}");
                    }
                }
            }
        }
        
        private static void PerformStep(int step)
        {
        }

        /// <summary>
        /// Used for the folders read from the registry; does the same as DeleteFolder.
        /// </summary>
        private static void DeleteAllFiles(string path)
        {
            DeleteFolder(path);
        }

        /// <summary>
        /// A missing path does nothing. Attributes are cleared first because deleting a read-only
        /// file throws. Directory.Delete is non-recursive, so it needs the folder that
        /// ClearDirectory has just emptied.
        /// </summary>
        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                ClearAttributes(path);                
                ClearDirectory(path);
                Directory.Delete(path);
            }
        }

        /// <summary>
        /// Recursively sets Normal on the folder, its files and every subfolder, so no read-only
        /// flag blocks deletion.
        /// </summary>
        private static void ClearAttributes(string currentDir)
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
        /// Deletes this level's files, recurses into each subfolder, then removes that subfolder
        /// once it has no files; its own subfolders were already removed by the deeper call.
        /// </summary>
        private static void ClearDirectory(string path)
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
                if(subdirectory.GetFiles().Length == 0)
                    subdirectory.Delete();
            }
        }

        /// <summary>
        /// Struktura przechowująca portale
        /// </summary>
        private class PortalData
        {
            public string newPortal { get; set; }
            public string oldPortal { get; set; }
        }

    }
}
