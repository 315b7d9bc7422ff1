using System.Collections.Generic;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Security;
using Umbrella.Common.Data.ConfigurationControl;
using System;

namespace Umbrella.Common.ServiceSetting
{
    /// <summary>
    /// Class providing methods related to reading and writing configuration ini files.
    /// </summary>
    public static class ServiceSettingManager
    {
        /// <summary>
        /// Reads values from configuration ini file and converts to ServiceSettingsData instance.
        /// </summary>
        /// <param name="filePath">The ini file path to read configuration values from. (Null can be specified)</param>
        /// <returns>Array consisting of the result status, error information, and ServiceSettingsData instance.</returns>
        public static (ConfigurationControlBase.ParseIniFileError status,
                       List<string> error,
                       Data.ConfigurationControl.ConfigurationControl settingInfo) GetSettingData(string filePath = null)
        {
            var settingInfo = new Data.ConfigurationControl.ConfigurationControl();
            var fileResult = settingInfo.GetFileWithErrorCode(filePath, false);
            return (fileResult.Item1, fileResult.Item2, settingInfo);
        }

        /// <summary>
        /// Writes the values of the ConfigurationControl instance to the configuration ini file.
        /// </summary>
        /// <param name="config">The ConfigurationControl instance to write to the configuration ini.</param>
        /// <param name="filePath">The ini file path to write configuration values to. (Null can be specified)</param>
        /// <returns>Array consisting of register status and error information.</returns>
        public static (int status, string error) SetSettingData(Data.ConfigurationControl.ConfigurationControl config, string filePath = null)
        {
            return config.SetFile(filePath);
        }

        /// <summary>
        /// Checks the password of the admin setting UI.
        /// </summary>
        /// <param name="password">Password to check.</param>
        /// <returns>True for a match.</returns>
        public static bool CheckPassword(string password, bool forMdt = false)
        {
            if (password == null)
            {
                return false;
            }

            // Get the setting ini data.
            var settingInfo = new Data.ConfigurationControl.ConfigurationControl();
            var fileResult = settingInfo.GetFileWithErrorCode(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"), forMdt);
            // A file that was read but normalised (NormalModified) still counts as readable; any
            // other parse error denies the check.
            if (fileResult.Item1 != ConfigurationControlBase.ParseIniFileError.Normal
                && fileResult.Item1 != ConfigurationControlBase.ParseIniFileError.NormalModified)
            {
                // It will return false if data file cannot be read.
                return false;
            }

            // Check if a password is set yet.
            if (string.IsNullOrEmpty(settingInfo.SectionSecurity.LockPasswordHash))
            {
                // If no password is set, it is a mismatch.
                return false;
            }

            // Check the password.
            var passwordHash = new PasswordHash();
            // The stored hash is loaded and compared inside PasswordHash; the plain password is
            // never written back to settings.
            passwordHash.Load(settingInfo.SectionSecurity.LockPasswordHash);
            return passwordHash.Compare(password);
        }

        /// <summary>
        /// Checks the password against a lock password hash already read from setting.ini (014's
        /// start-up lock); no hash is a mismatch, as in CheckPassword.
        /// </summary>
        public static bool CheckPassword(string password, string passwordHash)
        {
            if (password == null || string.IsNullOrEmpty(passwordHash))
            {
                return false;
            }

            var hash = new PasswordHash();
            hash.Load(passwordHash);
            return hash.Compare(password);
        }

        /// <summary>
        /// Reads the password is set yet.
        /// </summary>
        public static bool? HasPassword(bool forMdt = false)
        {
            var settingInfo = new Data.ConfigurationControl.ConfigurationControl();    
            var fileResult = settingInfo.GetFileWithErrorCode(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, "\\user"), forMdt);
            // Uses the same readability rule as CheckPassword, so both agree on when the settings
            // file counts as readable.
            if (fileResult.Item1 != ConfigurationControlBase.ParseIniFileError.Normal
                && fileResult.Item1 != ConfigurationControlBase.ParseIniFileError.NormalModified)
            {
                // It will return null if data file cannot be read.
                return null;
            }
            // True only when a non-empty hash is stored; null means the file could not be read,
            // not that no password exists.
            return !string.IsNullOrEmpty(settingInfo.SectionSecurity.LockPasswordHash);
        }
    }
}
