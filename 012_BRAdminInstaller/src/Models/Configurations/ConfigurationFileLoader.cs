/*
 * Parses a settings file with ServiceSettingManager.GetSettingData and returns the parsed control,
 * a loaded flag and an error message. An empty or missing path returns (null, false, null) before
 * any parsing. A success or warning result becomes a data-format error when static groups, smart
 * filters or Azure profiles exceed their caps. Any error is formatted by
 * IniErrorMessageUtil.MakeMessage, passed to the optional callback with the main window, and
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using BRAdmin.Installer.Properties;

using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.ServiceSetting;

using static Umbrella.Common.Data.ConfigurationControl.ConfigurationControlBase;

namespace BRAdmin.Installer.Models.Configurations
{
    public class ConfigurationFileLoader
    {
        public (ConfigurationControl? configurationControl, bool isLoaded, string? errorMessage) LoadConfigurationControl(
            Action<string, Window?>? displayErrorMessageAction = null, string path = "")
        {
            if ((path == string.Empty)
                || (path != string.Empty && File.Exists(path) == false))
            {
                return (null, false, null);
            }

            (ParseIniFileError result, List<string> errorItem, ConfigurationControl recentConfigurationControl) =
                ServiceSettingManager.GetSettingData(path);

            var message = string.Empty;
            if (result == ParseIniFileError.ParseIniFileSuccess
                || result == ParseIniFileError.ParseIniFileWarning)
            {
                // All three static group levels share one cap: 10 + 5 + 3 sections total 18, which
                // is compared with MaxNumOfStaticGroup.
                if (recentConfigurationControl.SectionStaticGroup.Count +
                    recentConfigurationControl.SectionStaticGroupSub.Count +
                    recentConfigurationControl.SectionStaticGroupSubSub.Count > ConstMaxNumberOfProfile.MaxNumOfStaticGroup)
                {
                    // Because of the else-if chain, only the first limit that is exceeded is
                    // recorded in errorItem.
                    result = ParseIniFileError.ParseIniFileErrorDataFormat;
                    errorItem.Add("StaticGroup");
                    message = Resources.Message_Error_IniItemTooMany;
                }
                else if (recentConfigurationControl.SectionSmartFilter.Count > ConstMaxNumberOfProfile.MaxNumOfSmartFilter)
                {
                    result = ParseIniFileError.ParseIniFileErrorDataFormat;
                    errorItem.Add("SmartFilter");
                    message = Resources.Message_Error_IniItemTooMany;
                }
                else if (recentConfigurationControl.SectionAzureProfile.Count > 255)
                {
                    result = ParseIniFileError.ParseIniFileErrorDataFormat;
                    errorItem.Add("Azure.Profile");
                    message = Resources.Message_Error_IniItemTooMany;
                }
            }
            // The result is checked again so that a result downgraded above falls through to the
            // error path.
            if (result == ParseIniFileError.ParseIniFileSuccess || result == ParseIniFileError.ParseIniFileWarning)
            {
                // Success carries an empty error string, unlike the null returned for a missing
                // file.
                return (recentConfigurationControl, true, string.Empty);
            }

            var errorMessage = IniErrorMessageUtil.MakeMessage(result, errorItem, message);
            displayErrorMessageAction?.Invoke(errorMessage, Application.Current.MainWindow);

            return (null, false, errorMessage);
        }
    }
}
