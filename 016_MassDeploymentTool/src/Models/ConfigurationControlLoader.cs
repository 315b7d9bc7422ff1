/*
 * Reads the tool's ConfigurationControl from setting.ini. When IsNowBRAdminDependency is on, the
 * file comes from the user subfolder of the shared data folder; otherwise it comes from the tool's
 * own folder. Load never surfaces file errors: a missing file, a nonzero result from GetFileForMdt
 * or an exception all yield a fresh default ConfigurationControl.
 */
using MassDeploymentTool.Properties;
using System.IO;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;

namespace MassDeploymentTool.Models
{
    internal class ConfigurationControlLoader : IConfigurationControlLoader
    {
        public ConfigurationControl Load()
        {
            // The path is built before the try, so a failure while computing it propagates to the
            // caller.
            string settingFile = Properties.Settings.Default.IsNowBRAdminDependency ? Path.Combine(AppInfo.GetDataFolder(AppInfo.Pro4RegistrySubPath) + @"\user", "setting.ini") : IniFilePathPath;
            try
            {
                // ファイルが無い場合は、デフォルトの設定を取得する。
                if (!File.Exists(settingFile))
                {
                    return new ConfigurationControl();
                }

                var settingFileCC = new ConfigurationControl();
                if (settingFileCC.GetFileForMdt(settingFile) != 0)
                {
                    return new ConfigurationControl();
                }
                return settingFileCC;
            }
            catch
            {
                return new ConfigurationControl();
            }
        }
        public static string IniFileFolderPath => ApplicationService.CurrentFolderPath;
        protected static string IniFilePathPath => Path.Combine(IniFileFolderPath, IniFileName);
        private static string CompanyFolderName => "Contoso";
        private static string IniFileName => "setting.ini";

        /// <summary>
        /// Writes a default setting.ini into the tool's folder only when none exists, and leaves an
        /// existing file untouched.
        /// </summary>
        public static void PrepareIniFile()
        {
            // When .ini file is not found, create new config object and save it as .ini file. 
            if (!File.Exists(IniFilePathPath))
            {
                new ConfigurationControl().SetFile(IniFilePathPath);
            }
        }
    }
}
