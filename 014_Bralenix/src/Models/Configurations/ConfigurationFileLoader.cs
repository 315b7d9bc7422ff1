/*
 * Loads settings from an INI file, using the default file when path is empty, and returns the
 * configuration, a success flag and a message. A missing file yields a newly saved default
 * configuration; a parsed file is checked against section count limits and, if an earlier
 * configuration is given, gets its Azure lock mode adjusted; other parse errors give a null
 * configuration. On each failure windowToHide is hidden and the message goes to
 * displayErrorMessageAction when one is supplied.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using Bralenix.Properties;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.ServiceSetting;

namespace Bralenix.Models.Configurations
{
    /// <summary>
    /// Configuration読み込みファイルクラス
    /// </summary>
    public class ConfigurationFileLoader : ConfigurationFileCommon
    {
        /// <summary>
        /// デフォルトのConfigurationシステム設定を読み込む。
        /// </summary>
        /// <param name="displayErrorMessageAction"> デフォルトコンフィグ読み込み失敗した場合に、何を表示するのか差し替えるメソッド </param>
        /// <param name="path"> 設定ファイルのパス </param>
        /// <returns> 読み込んだ設定ファイル、成功/失敗、失敗の原因 </returns>
        public (ConfigurationControl ControlInfo, bool IsLoad, string) LoadDefaultConfigurationControl(
            Action<string, Window> displayErrorMessageAction = null, string path = "",
            ConfigurationControl oldConfig = null, Window windowToHide = null)
        {
            string errMsg;
            // An empty path means the default file; a non-empty path is checked as given.
            if ((path == string.Empty && !File.Exists(DefaultConfigurationFilePath)) || (path != string.Empty && !File.Exists(path)))
            {
                windowToHide?.Hide();
                errMsg = String.Concat(Resources.Message_Error_IniNotFound,
                        Resources.Message_Info_LoadDefaultSetup);
                displayErrorMessageAction?.Invoke(errMsg, Application.Current.MainWindow);
                // The new configuration is saved to the default file even when a custom path was
                // missing; IsLoad is true only when no path was given.
                return (CreateAndSaveNewConfiguration(), path == string.Empty, errMsg);
            }

            var result = ServiceSettingManager.GetSettingData(path == string.Empty ? DefaultConfigurationFilePath : path);
            // Item1 is the parse code, Item2 its detail and Item3 the parsed configuration;
            // SectionNameNotMatch is accepted like success (0).
            if (result.Item1 == 0 || result.Item1 == ConfigurationControlBase.ParseIniFileError.SectionNameNotMatch)
            {
                string invalidSectionCount = String.Empty;
                // The three static group levels share one limit; the checks run in order and only
                // the first exceeded section is reported.
                if (result.Item3.SectionStaticGroup.Count + result.Item3.SectionStaticGroupSub.Count + result.Item3.SectionStaticGroupSubSub.Count > ConstMaxNumberOfProfile.MaxNumOfStaticGroup)
                {
                    invalidSectionCount = "StaticGroup StaticGroupSub StaticGroupSubSub";
                }
                else if (result.Item3.SectionSmartFilter.Count > ConstMaxNumberOfProfile.MaxNumOfSmartFilter)
                {
                    invalidSectionCount = "SmartFilter";
                }
                else if (result.Item3.SectionAzureProfile.Count > 255)
                {
                    invalidSectionCount = "Azure.Profile";
                }

                if (!String.IsNullOrEmpty(invalidSectionCount))
                {
                    windowToHide?.Hide();
                    var message = Environment.NewLine + Resources.Message_Error_IniItemTooMany + Environment.NewLine + Environment.NewLine + Resources.Message_Error_IncorrectSectionName + invalidSectionCount;
                    Logger.Error(LogCategory.CommonConfig, $"The number of {invalidSectionCount} cannot be greater than 255.");
                    displayErrorMessageAction?.Invoke(Resources.Common_DeviceResult_Error_Ini + Environment.NewLine + message, Application.Current.MainWindow);
                    // The earlier configuration is returned if one was passed, otherwise the
                    // parsed one, with IsLoad false.
                    return (oldConfig ?? result.Item3, false, message);
                }

                // The old lock mode must be false to get here, so the copy sets the new first
                // Azure profile to unlocked.
                if (oldConfig != null && oldConfig.SectionAzureConnect.Mode == ModeFilter.Master
                                              && !oldConfig.SectionAzureProfile.First().IsSettingLockMode
                                              && result.Item3.SectionAzureConnect.Mode == ModeFilter.Master)
                {
                    result.Item3.SectionAzureProfile.First().IsSettingLockMode = oldConfig.SectionAzureProfile.First().IsSettingLockMode;
                }

                // A change from a non-Master mode to Master also clears the lock on the first
                // Azure profile.
                if (oldConfig != null && oldConfig.SectionAzureConnect.Mode != ModeFilter.Master
                    && result.Item3.SectionAzureConnect.Mode == ModeFilter.Master)
                {
                    result.Item3.SectionAzureProfile.First().IsSettingLockMode = false;
                }
                return (result.Item3, true, String.Empty);
            }

            windowToHide?.Hide();
            errMsg = IniErrorMessageUtil.MakeMessage(result.Item1, result.Item2);
            displayErrorMessageAction?.Invoke(errMsg, Application.Current.MainWindow);
            // Line breaks are stripped so the logged error stays on one line.
            Logger.Error(LogCategory.CommonConfig, errMsg.Replace(Environment.NewLine, string.Empty));
            return (null, false, errMsg);
        }

        /// <summary>
        /// Scanner用のConfigurationシステムを新規作成して保存、return
        /// </summary>
        /// <returns> 新規作成したファイルを返す </returns>
        protected ConfigurationControl CreateAndSaveNewConfiguration()
        {
            var config = new ConfigurationControl();
            ConfigurationFileSaver saver = new ConfigurationFileSaver();
            // An empty path targets the default file; false skips the update notice to the
            // platform.
            saver.SaveDefaultConfigurationControl(config, "", false);
            return config;
        }
    }
}
