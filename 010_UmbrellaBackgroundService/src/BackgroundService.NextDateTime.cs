/*
 * Works out the next run time of each cyclic task that has no scenario and saves it in the
 * platform data store. The entry method loads the stored platform data, or a new object if none is
 * stored. Each helper then overwrites one NextDateTime field from its BaseDateTime, the current
 * time and an interval from _config, and the object is written back. Day intervals are turned into
 * hours for CalcCyclicScheduleTaskStartTime, so a firmware interval of 7 days becomes 168 hours.
 * Client polling intervals go to ClientAzureCheckStartTime in seconds, and the Azure connection
 * mode decides which helpers run.
 */
using System;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.PlatformData;
using Umbrella.DataService.PlatformDataManager;

namespace Umbrella.BackgroundService
{
    /// <summary>バックグランド処理サービスクラス</summary>
    public partial class BackgroundService : System.ServiceProcess.ServiceBase
    {
        #region データ保存
        /// <summary>プラットフォームデータ保存</summary>
        private void SetCyclicNoScenarioTaskNextDateTime()
        {
            // The using block disposes the manager at its end, so loading, updating and saving all
            // go through this one instance.
            using (var pfDataManager = new PlatformDataManager(_dataBasePath))
            {
                // With nothing stored, a new PlatformData gives the helpers an object to write
                // into, and its base date-times are whatever a new instance holds.
                PlatformData pfData = pfDataManager.GetPlatformData() ?? new PlatformData();

                //ファームウェア自動更新チェック
                SetNextDateTimeFirmwareUpdateCheck(pfData);

                //DBメンテナンス
                SetNextDateTimeDbMaintenance(pfData);

                //Sendb初回ログ送信
                SetNextDateTimeCyclicSendBFirstLog(pfData);

                //アズール追加機能
                if (_config.SectionAzureConnect.Mode == ModeFilter.Master
                    && _config.SectionAzureProfile.Any())
                {
                    //Instant通知のメンテナンス
                    //アズールで使用している場合
                    SetNextDateTimeAzureInstantTaskMaintenance(pfData);
                }
                // Master and Client are tested separately, so any other mode gets only the three
                // common tasks. Unlike the Master branch, this branch does not check for profiles
                // here; each client helper returns early on its own when none exists.
                if (_config.SectionAzureConnect.Mode == ModeFilter.Client)
                {
                    //クライアント端末向け
                    //Azure側の状態をチェック
                    SetNextDateTimeClientAzureCheck(pfData);
                    //クライアント端末で実施するログ送信
                    SetNextDateTimeClientDeviceLog(pfData);
                    //npsw -l実施タイミングを決定
                    SetNextDateTimeClientNotificationNet(pfData);
                    //usbファイルチェックのタイミングを決定
                    SetNextDateTimeClientNotificationUsb(pfData);
                }

                // Saving comes after every helper has run, so all times computed in this call are
                // stored together. Any field a helper skipped keeps the value loaded above.
                pfDataManager.AddPlatformData(pfData);
            }
        }

        /// <summary>ファーム更新のタイミング決定</summary>
        private void SetNextDateTimeFirmwareUpdateCheck(PlatformData pfData)
        {
            // 更新間隔（日数）を時間に換算
            var passTimeHour = _config.SectionDashBoard.FirmwareInterval * 24;

            // ファームウェア更新間隔後の更新確認日時
            pfData.FirmwareUpdateCheckNextDateTime = CalcCyclicScheduleTaskStartTime(
                pfData.FirmwareUpdateCheckBaseDateTime,
                DateTimeOffset.Now,
                passTimeHour
            );
        }

        /// <summary>Azureの状態チェックのタイミング決定</summary>
        private void SetNextDateTimeClientAzureCheck(PlatformData pfData)
        {
            // Only the first Azure profile is read, and the other profiles play no part in client
            // scheduling.
            var profile = _config.SectionAzureProfile.FirstOrDefault();

            // 設定がない場合は何もしない
            if (profile is null)
            {
                // Returning early leaves ClientAzureCheckNextDateTime as it was loaded, so the
                // previous schedule is saved again unchanged.
                return;
            }

            // 接続チェックポーリング間隔 ～ sec
            var interval = profile.ConnectionPollingInterval;

            // 次回実行する日時 
            pfData.ClientAzureCheckNextDateTime = ClientAzureCheckStartTime(
                pfData.ClientAzureCheckBaseDateTime,
                DateTimeOffset.Now,
                interval
            );
        }

        /// <summary>log送信のタイミング決定</summary>
        private void SetNextDateTimeClientDeviceLog(PlatformData pfData)
        {
            // The log schedule uses the same first-profile lookup and the same
            // ClientAzureCheckStartTime calculation as the Azure check. Only the interval and the
            // base and next fields differ.
            var profile = _config.SectionAzureProfile.FirstOrDefault();

            // 設定がない場合は何もしない
            if (profile is null)
            {
                // With no profile, ClientDeviceLogNextDateTime keeps its loaded value.
                return;
            }

            // ログ送信間隔 ～ sec
            var interval = profile.ConnectionLogInterval;

            // 次回実行する日時 
            pfData.ClientDeviceLogNextDateTime = ClientAzureCheckStartTime(
                pfData.ClientDeviceLogBaseDateTime,
                DateTimeOffset.Now,
                interval
            );
        }

        /// <summary>ネットワーク状況取得のタイミング決定</summary>
        private void SetNextDateTimeClientNotificationNet(PlatformData pfData)
        {
            // This again reads the first profile, here for the interval that sets when network
            // notifications are fetched.
            var profile = _config.SectionAzureProfile.FirstOrDefault();

            // 設定がない場合は何もしない
            if (profile is null)
            {
                // With no profile, ClientNotificationNetNextDateTime keeps its loaded value.
                return;
            }

            // Azure端末ネットワーク通知取得判定 ～ sec
            var interval = profile.ClientNetworkInterval;

            // 次回実行する日時 
            pfData.ClientNotificationNetNextDateTime = ClientAzureCheckStartTime(
                pfData.ClientNotificationNetBaseDateTime,
                DateTimeOffset.Now,
                interval
            );
        }

        /// <summary>USBファイルチェックのタイミング決定</summary>
        private void SetNextDateTimeClientNotificationUsb(PlatformData pfData)
        {
            // This reads the first profile for the USB file check interval, and the next time is
            // worked out the same way as the other client tasks.
            var profile = _config.SectionAzureProfile.FirstOrDefault();

            // 設定がない場合は何もしない
            if (profile is null)
            {
                // With no profile, ClientNotificationUsbNextDateTime keeps its loaded value.
                return;
            }

            // USBファイルチェックポーリング間隔 ～ sec
            var interval = profile.ClientUsbInterval;

            // 次回実行する日時 
            pfData.ClientNotificationUsbNextDateTime = ClientAzureCheckStartTime(
                pfData.ClientNotificationUsbBaseDateTime,
                DateTimeOffset.Now,
                interval
            );
        }

        /// <summary>DBメンテナンスのタイミング決定</summary>
        private void SetNextDateTimeDbMaintenance(PlatformData pfData)
        {
            // メンテナンス間隔（日数）を時間に換算
            var passTimeHour = _config.SectionDbMaintenance.MaintenanceInterval * 24;

            // メンテナンス間隔後の実行日時
            pfData.DbMaintenanceNextDateTime = CalcCyclicScheduleTaskStartTime(
                pfData.DbMaintenanceBaseDateTime,
                DateTimeOffset.Now,
                passTimeHour
            );
        }

        /// <summary>アズールタスクのInstant通知メンテナンスのタイミング決定</summary>
        private void SetNextDateTimeAzureInstantTaskMaintenance(PlatformData pfData)
        {
            // メンテナンス間隔 hour
            var passTimeHour = _config.SectionAzureMaster.TaskMaintenanceIntervalHour;

            // メンテナンス間隔後の実行日時
            pfData.AzureInstantTaskMaintenanceNextDateTime = CalcCyclicScheduleTaskStartTime(
                pfData.AzureInstantTaskMaintenanceBaseDateTime,
                DateTimeOffset.Now,
                passTimeHour
            );
        }

        /// <summary>Sendb：初回ログ送信のタイミング決定</summary>
        private void SetNextDateTimeCyclicSendBFirstLog(PlatformData pfData)
        {
            // 送信間隔 hour
            var passTimeHour = 360;

            // 送信間隔後の実行日時
            pfData.CyclicSendBFirstLogNextDateTime = CalcCyclicScheduleTaskStartTime(
                pfData.CyclicSendBFirstLogBaseDateTime,
                DateTimeOffset.Now,
                passTimeHour
            );
        }
        #endregion
    }
}
