/*
 * Supplies the live folder locations behind IWindowsSystem by asking the .NET runtime on every
 * property read, with no caching. The values therefore follow the account the process runs under.
 */
using System;
using System.IO;

namespace AssistantsProductInstalation
{
    public class WindowsSystemTen : IWindowsSystem
    {
        public string StartMenuDirectoryPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            }
        }
        public string CommonStartMenuDirectoryPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            }
        }
        public string AutoStartDirectoryPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            }
        }

        public string UserTempDirectoryPath
        {
            get
            {
                // GetTempPath returns a path that ends in a directory separator, unlike the
                // GetFolderPath results here.
                return Path.GetTempPath();
            }
        }

        public string UserAppDirectoryPath
        {
            get
            {
                // This is the current user's roaming application-data folder. ProductInfo builds
                // its product-folder and configuration-file paths on this root.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }
    }
}
