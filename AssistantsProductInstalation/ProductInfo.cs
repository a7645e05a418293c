/*
 * Holds the installer's fixed names, web addresses and file-system locations in one object, and
 * builds paths by joining the roots from an IWindowsSystem with those names. The constructor
 * stores the system object and computes two directory fields once. Every other path is a property
 * recomputed on each read, so it follows the current field values and system folders. No member
 * creates, checks or opens any file.
 */
using System.IO;

namespace AssistantsProductInstalation
{
    public class ProductInfo
    {
        /// <summary>
        /// Source of every root folder, read by the constructor and by each computed property.
        /// </summary>
        private readonly IWindowsSystem WindowsSystem;

        public string SwitchApplicationDirectory;
        public string ProductUserDirectory;
        public string[] ProductProcessNames = new string[] { "TwojAsystent", "AsystentDyrektora", "Twój Asystent" };

        /// <summary>
        /// These fields are public and mutable, and the properties read them at call time. Changing
        /// one after construction alters later property results but not the two directory fields
        /// set in the constructor.
        /// </summary>
        public string ProductName = @"Twój Asystent";
        public string AlternativeProductName = @"Twoj Asystent";
        public string OriginProductName = @"Asystent Dyrektora";
        public string ClickOnceProductReferenceExtension = @"appref-ms";
        public string UnInstallerApplicationName = @"AssistantsUninstaller";
        public string ProdutMenuStartDirectoryName = @"Twój Asystent";
        /// <summary>
        /// Folder name under the application-data root that the constructor and the per-user file
        /// properties combine with UserAppDirectoryPath.
        /// </summary>
        public string ProductUserDirectoryName = @"TalratorToolbar";
        public string ProductConfigurationStatusFileName = @"status";
        public string ProductConfigurationFileName = @"Configuration";
        public string ProductConfigurationIdFileName = @"ID";
        public string UninstallationProductName = @"Odinstaluj Twojego Asystenta";
        public string UninstallationAlternativeProductName = @"Odinstaluj Asystenta Dyrektora";
        public string UnsinstaationReasonSurvey = @"https://product.example/ankieta";
        public string ProductDeployedUrl = @"https://product.example/download/TwojAsystent.exe";
        public string ProductDefaultPortalApiUrl = @"https://portal.example/api/v1/";
        public string AssistantsSwitchUrl = @"https://deploy.example/Switch/AssistantsSwitch.zip";
        public string ProductGlobalAutoStartFullFilePath = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Twój Asystent\Odinstaluj Twojego Asystenta.lnk";
        public string ClickOnceProductUrl = @"https://deploy.example/App/Twój Asystent.application";
        public string ClickOnceInitUrl = @"https://deploy.example/ClickOnceInit/ApplicationSwitchClickOnceInstallation.zip";

        public string LogErrorUrl= @"https://product.example/api/logs/error";
        public string ProductFileArchchiveFilesUrl = @"https://product.example/download/asystent.zip";
        public string ProductMasterApiUrl = @"https://product.example/api/portals";
        public string ProductReleaseVersion= @"https://product.example/download/TwojAsystent-version.txt";
        public string ProductEventUrl = @"https://product.example/api/logs/event";

        public ProductInfo(IWindowsSystem windowsSystem)
        {
            WindowsSystem = windowsSystem;

            // The trailing separator keeps a directory-style ending. With application data at R
            // and folder name D, this gives R\D\Switch\, so plain string concatenation later still
            // lands inside the folder.
            SwitchApplicationDirectory = Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName, "Switch\\");

            // Appending the separator to the name yields R\D\, whereas ProductUserAppDirectoryPath
            // returns R\D without it.
            ProductUserDirectory = Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName + "\\");
        }
        public string UninstallerApplicationDirectory
        {
            get
            {
                return Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName, "UnInstaller\\");
            }
        }

        public string ProductUserAppDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName);
            }
        }
        /// <summary>
        /// The three user Start Menu properties differ only in the name placed under Programs. The
        /// three common ones below repeat the pattern with the all-users root.
        /// </summary>
        public string ProductStartMenuDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.StartMenuDirectoryPath, "Programs", ProductName);
            }
        }
        public string AlternativeProductStartMenuDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.StartMenuDirectoryPath, "Programs", AlternativeProductName);
            }
        }
        public string OriginProductStartMenuDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.StartMenuDirectoryPath, "Programs", OriginProductName);
            }
        }

        public string ProductCommonStartMenuDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.CommonStartMenuDirectoryPath, "Programs", ProductName);
            }
        }
        public string AlternativeProductCommonStartMenuDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.CommonStartMenuDirectoryPath, "Programs", AlternativeProductName);
            }
        }
        public string OriginProductCommonStartMenuDirectoryPath
        {
            get
            {
                return Path.Combine(WindowsSystem.CommonStartMenuDirectoryPath, "Programs", OriginProductName);
            }
        }

        /// <summary>
        /// The .lnk suffix is added after Combine, so it extends only the last segment. For Start
        /// Menu root S this gives S\Programs\ProductName\UninstallationProductName.lnk.
        /// </summary>
        public string UninstallationProductStatMenuFilePath
        {
            get
            {               
                return Path.Combine(WindowsSystem.StartMenuDirectoryPath, "Programs", ProductName, UninstallationProductName) + ".lnk";
            }
        }

        public string UninstallationAlternativeProductStartMenuFilePath
        {
            get
            {
                return Path.Combine(WindowsSystem.StartMenuDirectoryPath, "Programs", ProductName, UninstallationAlternativeProductName) + ".lnk";

            }
        }

        /// <summary>
        /// Builds the file name as name, dot, extension, so name N and extension E give N.E. It
        /// then places that file in the user Start Menu folder for ProductName.
        /// </summary>
        public string ProductStartMenuReferenceFilePath
        {
            get
            {
                var file = ProductName + "." + ClickOnceProductReferenceExtension;
                return Path.Combine(ProductStartMenuDirectoryPath, file);
            }
        }
        /// <summary>
        /// The status, ID and configuration files all sit directly in R\D. The first two use .txt
        /// and the third uses .json.
        /// </summary>
        public string ProductConfigurationStatusFilePath
        {
            get
            {
                var file = ProductConfigurationStatusFileName + ".txt";
                return Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName, file);
            }
        }
        
        public string ProductConfigurationIdFilePath
        {
            get
            {
                var file = ProductConfigurationIdFileName + ".txt";
                return Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName, file);
            }
        }
        public string ProductConfigurationFilePath
        {
            get
            {
                var file = ProductConfigurationFileName + ".json";
                return Path.Combine(WindowsSystem.UserAppDirectoryPath, ProductUserDirectoryName, file);
            }
        }

        /// <summary>
        /// The uninstaller folder already ends in a separator, so Combine adds none and the result
        /// is R\D\UnInstaller\name.exe.
        /// </summary>
        public string UnInstallerApplicationFilePath
        {
            get
            {
                var file = UnInstallerApplicationName + ".exe";
                return Path.Combine(UninstallerApplicationDirectory, file);
            }
        }

        /// <summary>
        /// Uses the same file name as ProductStartMenuReferenceFilePath but places it in the user
        /// Startup folder, where Windows launches items at sign-in.
        /// </summary>
        public string ProductAutoStartFileReferencePath
        {
            get
            {
                var file = ProductName + "." + ClickOnceProductReferenceExtension; 
                return Path.Combine(WindowsSystem.AutoStartDirectoryPath, file);
            }
        }
    }

}
