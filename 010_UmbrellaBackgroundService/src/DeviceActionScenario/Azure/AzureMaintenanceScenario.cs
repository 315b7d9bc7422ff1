/*
 * Runs the immediate Azure maintenance pass for each configured Azure profile, one profile after
 * another. Inactive profiles are skipped. For each active profile, the instant-task processing is
 * awaited first and the blob-file maintenance second. Both calls get the same proxy section and
 * the same task valid period in hours from the configuration.
 */
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.BackgroundService.DeviceActionScenario.Azure
{
    /// <summary>
    /// ストレージ（Blobストレージ、ファイルストレージ、テーブルストレージ）の保守クラス
    /// </summary>
    public static class AzureMaintenanceScenario
    {
        /// <summary>
        /// 即時のメンテナンスタスクを行う
        /// </summary>
        public static async Task MaintenanceInstantTaskAsync(ConfigurationControl config)
        {
            // 設定ごとに作業を行う。
            foreach (var profile in config.SectionAzureProfile)
            {
                // An inactive profile is only logged at debug level, and neither maintenance call
                // runs for it.
                if (!profile.Active)
                {
                    Logger.Debug(LogCategory.Azure, $"MaintenanceInstantTask Profile is not active ({profile.ProfileName})");
                    continue;
                }

                Logger.Debug(LogCategory.Azure, $"MaintenanceInstantTask Start ({profile.ProfileName})");

                // TaskTableから即時性がある作業データを引き取り、作業を行う
                await PF.BusinessLogic.Azure.Azure.MaintenanceTaskInstantTaskAsync(
                    profile,
                    config.SectionProxy,
                    config.SectionAzureMaster.TaskValidPeriodHour);

                // 一時モニタリング記憶領域と一時ログ記憶領域のJSONファイルを削除する
                await PF.BusinessLogic.Azure.Azure.MaintenanceBlobFileAsync(
                    profile,
                    config.SectionProxy,
                    config.SectionAzureMaster.TaskValidPeriodHour);

                // This log line is reached only if both awaited calls finish. There is no
                // try/catch, so an exception from either call leaves the loop and later profiles
                // are not processed.
                Logger.Debug(LogCategory.Azure, $"MaintenanceInstantTask End ({profile.ProfileName})");
            }
        }
    }
}
