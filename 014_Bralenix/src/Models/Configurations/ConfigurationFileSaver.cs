/*
 * Writes a configuration to an INI file through ServiceSettingManager and, on success, can tell
 * the platform to reload its settings.
 */
using System.IO;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.ServiceSetting;

namespace Bralenix.Models.Configurations
{
    /// <summary>
    /// Configuration保存ファイルクラス
    /// </summary>
    internal class ConfigurationFileSaver : ConfigurationFileCommon
    {
        /// <summary>
        /// デフォルトのConfigurationシステム設定を保存する
        /// </summary>
        /// <param name="data"> 保存する設定データ </param>
        /// <param name="path"> 設定ファイルのパス </param>
        /// <param name="needUpdate"> サービスに更新通知を送る </param>
        /// <returns> ok/fail,fail_msg </returns>
        public (bool, string) SaveDefaultConfigurationControl(ConfigurationControl data, string path = "", bool needUpdate = true)
        {
            // ディレクトリ存在チェック
            if (!Directory.Exists(DefaultConfigurationFileDirectoryPath))
            {
                // Only the default directory is created, even when a custom path is passed.
                Directory.CreateDirectory(DefaultConfigurationFileDirectoryPath);
            }

            var (result, reason) = ServiceSettingManager.SetSettingData(data, path == string.Empty ? DefaultConfigurationFilePath : path);
            // SetSettingData returns a code and a reason; only code 0 counts as success, and the
            // reason is passed back on failure.
            if (result == SuccessCode)
            {
                if (needUpdate)
                {
                    // Skipped when needUpdate is false, as CreateAndSaveNewConfiguration does.
                    PlatformAccess.Instance.UpdateConfig(false);
                }

                return (true, string.Empty);
            }

            return (false, reason);
        }

        protected int SuccessCode => 0;
    }
}
