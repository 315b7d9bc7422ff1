using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    /// <summary>
    ///     Class to retrieve Pro4 registry information and directory paths
    /// </summary>
    public static class AppInfo
    {
        /// <summary>User folder name</summary>
        public const string UserFolderName = "\\user";

        /// <summary>Temp folder name</summary>
        public const string TempFolderName = "\\temp";

        /// <summary>Image folder name</summary>
        public const string ImageFolderName = "\\img\\";

        /// <summary>Application log folder name</summary>
        public const string ApplicationLogFolderName = "\\applilog\\";

        /// <summary>Data base folder name</summary>
        public const string DataBaseFolderName = "\\database\\";

        /// <summary>
        ///     ProductName for using database
        /// </summary>
        public const string DbName = "Umbrella";

        /// <summary>
        ///     Log4Net Application Name
        /// </summary>
        public const string LogApplicationName = "BraleNix";

        /// <summary>
        ///     Log semaphore name
        /// </summary>
        public const string LogSemaphoreName = "BraleNixLogSemaphore";

        /// <summary>
        ///     default connection max
        /// </summary>
        public const int ConnectionMax = 1000;

        /// <summary>Select the registry path for the 32/64 bit Operating System</summary>
        public static string GetRegistryPath(string pro4RegistryPath32BitOs, string pro4RegistryPath64BitOs)
        {
            // The 64-bit paths point under WOW6432Node, where a 32-bit install records its keys on
            // a 64-bit OS.
            if (!Environment.Is64BitOperatingSystem)
            {
                return pro4RegistryPath32BitOs;
            }

            return pro4RegistryPath64BitOs;
        }

        /// <summary>Product name from the registry</summary>
        public static string GetProductName(string regPath)
        {
            string productName = null;
            try
            {
                // Registry.GetValue returns null when the key is missing, so the empty-string
                // check below covers both a missing key and a missing value.
                productName = (string)Registry.GetValue(regPath, "Product Name", string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

            // Callers never receive null; an unreadable name becomes empty.
            if (string.IsNullOrEmpty(productName))
            {
                productName = string.Empty;
            }

            return productName;
        }

        /// <summary>Product version from the registry</summary>
        public static string GetProductVersion(string regPath)
        {
            string productVersion = null;
            try
            {
                productVersion = (string)Registry.GetValue(regPath, "Product Version", string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

            if (string.IsNullOrEmpty(productVersion))
            {
                // A missing version falls back to a parseable placeholder instead of empty.
                productVersion = "0.0.0.0";
            }

            return productVersion;
        }

        /// <summary>Copyright from the registry</summary>
        public static string GetCopyRight(string regPath)
        {
            string copyRight = null;
            try
            {
                copyRight = (string)Registry.GetValue(regPath, "CopyRight", string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

            if (string.IsNullOrEmpty(copyRight))
            {
                copyRight = string.Empty;
            }

            return copyRight;
        }

        /// <summary>Customer registry UUID from the registry; null when the installer left none.</summary>
        public static string GetCustomerRegistryUuid(string regPath)
        {
            try
            {
                return (string)Registry.GetValue(regPath, "Customer Registry Uuid", null);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The installer's silent-start mark ("TRUE" when the program was started by a silent install);
        /// null when the registry holds none.
        /// </summary>
        public static string GetSilentStartedStatus(string regPath)
        {
            try
            {
                return Registry.GetValue(regPath, "SilentStarted", null) as string;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>Database name</summary>
        public static string GetDbName()
        {
            return "UmbrellaBraleNix";
        }

        /// <summary>Display version from the registry</summary>
        public static string GetDisplayVersion(string regPath)
        {
            string displayVersion = null;
            try
            {
                displayVersion = (string)Registry.GetValue(regPath, "Display Version", string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }

            if (string.IsNullOrEmpty(displayVersion))
            {
                displayVersion = "Version 0.00.0000";
            }

            return displayVersion;
        }

        /// <summary>The setting file editor (011), installed beside the program in the installation folder.</summary>
        public static string GetSettingFileEditorPath()
        {
            return Path.Combine(Path.GetFullPath(GetInstallationFolder(Pro4RegistryPath) ?? Directory.GetCurrentDirectory()), "SettingFileEditor.exe");
        }

        /// <summary>Installation folder from the registry</summary>
        public static string GetInstallationFolder(string regPath)
        {
            try
            {
                // Unlike the other getters this can return null, and callers must handle it, as
                // ReadDeviceListCsvColumnFile does with ?? string.Empty.
                return (string)Registry.GetValue(regPath, "Installation Folder", null);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>User folder, created if missing</summary>
        public static string UserFolder
        {
            get
            {
                try
                {
                    // The user folder sits under the data folder, which falls back to the current
                    // directory. Any failure here returns an empty string, so TempFolder and
                    // GetDataBaseFolder would then build relative paths such as "\temp".
                    var folder = Path.GetFullPath(GetDataFolder(Pro4RegistrySubPath) + UserFolderName);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    return folder;
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>Temp folder, created if missing</summary>
        public static string TempFolder
        {
            get
            {
                try
                {
                    // Reading UserFolder may create the user folder as a side effect.
                    var folder = UserFolder + TempFolderName;
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    return folder;
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>Database folder, created if missing</summary>
        public static string GetDataBaseFolder()
        {
            try
            {
                // DataBaseFolderName ends with a separator, so the result ends with "\".
                var folder = UserFolder + DataBaseFolderName;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return folder;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>Data folder from the registry, or the current directory</summary>
        public static string GetDataFolder(string regPath)
        {
            try
            {
                // Takes a path under HKLM without the hive prefix, i.e. the SubPath values, not
                // the FullPath ones.
                var key = Registry.LocalMachine.OpenSubKey(regPath);
                if (key == null || !key.GetValueNames().Contains("Data Folder"))
                {
                    // With no registry entry the result depends on the process's current
                    // directory.
                    return Environment.CurrentDirectory;
                }

                // If the Data Folder value is empty, CreateDirectory throws and the catch falls
                // back to the current directory.
                var dataFolder = (string)key.GetValue("Data Folder");
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }

                return dataFolder;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Other, MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
                return Environment.CurrentDirectory;
            }
        }

        /// <summary>Installed .NET Framework version</summary>
        public static string GetDotNetVer()
        {
            // Reads through the 32-bit registry view, regardless of the process bitness.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (key?.GetValue("Release") == null)
                {
                    return "Version 4.5 or later is not detected.";
                }

                // The cast assumes Release is a DWORD; a value of any other type would throw, and
                // nothing here catches it.
                var release = (int)key.GetValue("Release");
                // The thresholds must be checked from highest to lowest, because each one is a
                // minimum release value.
                if (release >= 528040) return string.Format("4.8 or later ({0})", release);
                if (release >= 461808) return "4.7.2";
                if (release >= 461308) return "4.7.1";
                if (release >= 460798) return "4.7";
                if (release >= 394802) return "4.6.2";
                if (release >= 394254) return "4.6.1";
                if (release >= 393295) return "4.6";
                if (release >= 379893) return "4.5.2";
                if (release >= 378675) return "4.5.1";
                if (release >= 378389) return "4.5";
                return "No 4.5 or later version detected";
            }
        }

        /// <summary>Path of setting.ini</summary>
        public static string GetSettingIniPath(string regPath, string userfolder = UserFolderName)
        {
            // The user folder is not created here, only combined into the path.
            return Path.Combine(Path.GetFullPath(GetDataFolder(regPath) + userfolder), "setting.ini");
        }

        /// <summary>Registry full path 64bit OS</summary>
        public static readonly string Pro4RegistryFullPath64BitOs =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Fabrikam\BraleNix Professional 4";
        /// <summary>Registry subpath 64bit OS</summary>
        public static readonly string Pro4RegistrySubPath64BitOs =
            @"SOFTWARE\WOW6432Node\Fabrikam\BraleNix Professional 4";

        /// <summary>Registry full path 32bit OS</summary>
        public static readonly string Pro4RegistryFullPath32BitOs =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Fabrikam\BraleNix Professional 4";
        /// <summary>Registry subpath 32bit OS</summary>
        public static readonly string Pro4RegistrySubPath32BitOs = @"SOFTWARE\Fabrikam\BraleNix Professional 4";

        // Registry subpath as per 32/64 bit Operating System
        public static readonly string Pro4RegistryPath = GetRegistryPath(Pro4RegistryFullPath32BitOs, Pro4RegistryFullPath64BitOs);

        /// <summary>
        /// Both registry paths are fixed when the type initializes and do not change for the life
        /// of the process.
        /// </summary>
        public static readonly string Pro4RegistrySubPath =
            GetRegistryPath(Pro4RegistrySubPath32BitOs, Pro4RegistrySubPath64BitOs);

        /// <summary>Other device definition folder</summary>
        private static string OtherDeviceDefinitionDataUserFolderName { get; } = "\\dev";

        /// <summary>Other device definition folder</summary>
        private static string OtherDeviceDefinitionDataFolderName { get; } = "dev";

        /// <summary>Other device definition global folder</summary>
        public static string OtherDeviceDefinitionDataFolder { get; set; } = OtherDeviceDefinitionDataFolderName;

        /// <summary>Other device definition user folder</summary>
        public static string OtherDeviceDefinitionUserDataFolder { get; set; } =
            UserFolderName + OtherDeviceDefinitionDataUserFolderName;

        /// <summary>error license file name</summary>
        public static readonly string ErrorCodeFileName = "license_code_error_log";

        /// <summary>error machine file name</summary>
        public static readonly string ErrorMachineFileName = "machine_error_log";

        /// <summary>License Confirmation Result File Name</summary>
        public static readonly string LicenseConfirmationFileName = "license_confirmation_result";

        /// <summary>registry file name</summary>
        public static readonly string RegistryFileName = "BraleNixPro4RegistryKey.txt";

        /// <summary>default zip file name</summary>
        public static readonly string DefaultZipFileName = "BraleNixLog.zip";

        /// <summary> Database file name. </summary>
        public static readonly string DbFileName = "BraleNix.sqlite";

        /// <summary>Default data path.</summary>
        public static string DefaultDataPath = Environment.GetFolderPath(
                                                   Environment.SpecialFolder.CommonApplicationData) +
                                               @"\Fabrikam BraleNix\" + "BraleNix Professional 4";

        /// <summary>
        /// device specific settings file path.
        /// </summary>
        public static readonly string DeviceSpecificSettingsFilePath = Path.Combine(UserFolder, "config", "device_specific_settings.txt");

        /// <summary>
        /// Whether a client PC runs an older version than the master; a client version that does
        /// not parse counts as older, a master version that does not parse asks for no update.
        /// </summary>
        public static bool IsNeedUpdateClient(string masterVersion, string clientVersion)
        {
            if (!Version.TryParse(masterVersion, out var master))
            {
                return false;
            }

            return !Version.TryParse(clientVersion, out var client) || client < master;
        }
    }
}
