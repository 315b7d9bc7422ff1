/*
 * Keeps stored base date-times for cyclic tasks in step with the configuration, so that each
 * interval counts from the moment its schedule was set or changed. For log profiles, device-list
 * export profiles and target schedules (firmware), it compares the cyclic hours in the current and
 * previous configuration and rewrites the base-time list held in the platform data. Fixed-interval
 * tasks (firmware check, DB maintenance, Azure tasks) take "now" when their base is unset, when
 * their interval changed, or when the stored offset differs from the local offset. Each update
 * loads platform data through its own PlatformDataManager, changes it and writes it back with
 * AddPlatformData. A client-mode helper separately stamps the end times in the Azure progress
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.DataService.PlatformDataManager;
using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;

namespace Umbrella.BackgroundService;

public partial class BackgroundService
{
    /// <summary>
    /// Requires a non-null config, while preConfig may be null. Any exception is logged and
    /// swallowed, and because saving is the last step, a failure leaves the stored data as it was.
    /// </summary>
    private void UpdateCyclicScheduleTaskBaseDateTime(ConfigurationControl config, ConfigurationControl preConfig, string dbPath)
    {
        try
        {
            // With no previous config the current config is compared against itself, so only
            // missing base times are added.
            if (preConfig == null)
            {
                // preConfigがない（初回起動など）場合は、
                // 現在の設定と比較して未登録のものだけ追加する
                preConfig = config;
            }

            // Disposed when the try block ends, after the save below.
            using var dataManager = new PlatformDataManager(dbPath);

            // With no stored record a fresh PlatformData is used, so the save at the end creates
            // one.
            var pfd = dataManager.GetPlatformData() ?? new PlatformData();
            // The helper changes this list in place and returns the same instance, so changes
            // reach pfd without reassigning the property.
            var baseTimeInfoList = pfd.ScheduleTaskCyclicBaseDatetimeInfoList;

            // ログCyclic
            var deviceLogProfiles = config.SectionDeviceLogProfile;
            if (deviceLogProfiles != null)
            {
                foreach (var deviceLogProfile in deviceLogProfiles)
                {
                    // Only Cyclic-period schedules count. The result is null when the profile has
                    // no schedule section, and the helper then removes that profile's entries.
                    var currentIntervals =
                        deviceLogProfile.SectionDeviceLogSchedule?.Where(x => x.Period == SchedulePeriod.Cyclic)
                            .Select(x => x.CyclicHour).ToList();
                    // Previous intervals are matched by profile Id. A new profile gives null, so
                    // the helper treats it as changed and stamps now.
                    var preIntervals =
                        preConfig.SectionDeviceLogProfile?.FirstOrDefault(x => x.Id == deviceLogProfile.Id)
                        ?.SectionDeviceLogSchedule?.Where(x => x.Period == SchedulePeriod.Cyclic)
                            .Select(x => x.CyclicHour).ToList();
                    // Called once per profile, so each profile's entry is decided independently.
                    baseTimeInfoList = CompareIntervalsAndImproveBaseDateTimeInfoList(
                        currentIntervals, preIntervals, ActionType.Log, baseTimeInfoList, deviceLogProfile.Id);
                }
            }

            // エクスポートCyclic
            var deviceListExportProfiles = config.SectionDeviceListProfile;
            if (deviceListExportProfiles != null)
            {
                foreach (var deviceListExportProfile in deviceListExportProfiles)
                {
                    var currentIntervalsExport =
                        deviceListExportProfile.SectionDeviceListSchedule?.Where(x => x.Period == SchedulePeriod.Cyclic)
                            .Select(x => x.CyclicHour).ToList();
                    var preIntervalsExport =
                        preConfig.SectionDeviceListProfile?.FirstOrDefault(x => x.Id == deviceListExportProfile.Id)
                        ?.SectionDeviceListSchedule?.Where(x => x.Period == SchedulePeriod.Cyclic)
                            .Select(x => x.CyclicHour).ToList();
                    baseTimeInfoList = CompareIntervalsAndImproveBaseDateTimeInfoList(
                        currentIntervalsExport, preIntervalsExport, ActionType.Export, baseTimeInfoList,
                        deviceListExportProfile.Id);
                }
            }

            // シナリオ
            var currentIntervalsScenario =
                config.SectionDeviceTargetSchedule?.Where(x => x.Period == SchedulePeriod.Cyclic)
                    .Select(x => x.CyclicHour).ToList();
            var preIntervalsScenario =
                preConfig.SectionDeviceTargetSchedule?.Where(x => x.Period == SchedulePeriod.Cyclic)
                    .Select(x => x.CyclicHour).ToList();
            // Target schedules form one group keyed by action type alone, hence the empty profile
            // id.
            baseTimeInfoList = CompareIntervalsAndImproveBaseDateTimeInfoList(
                currentIntervalsScenario, preIntervalsScenario, ActionType.Firmware, baseTimeInfoList, "");

            // 設定から削除されたプロファイルを抽出
            var delProfileIdList = new List<string>();
            // Collects ids of Log and Export entries whose profile no longer exists. All is true
            // when no current profile has the entry's id, and also when the profile list is empty.
            // A null profile section yields null, so nothing is collected for that type. Firmware
            // entries are never collected.
            baseTimeInfoList.ForEach(x =>
            {
                if (x.ActionTypeMainId == ActionType.Log)
                {
                    if (deviceLogProfiles?.All(
                            profile => x.ActionTypeMainId == ActionType.Log && profile.Id != x.ProfileId) == true)
                    {
                        // Removal happens afterwards in one pass, because List.ForEach throws if
                        // the list is changed while it iterates. That pass matches on ProfileId
                        // alone, whatever the action type.
                        delProfileIdList.Add(x.ProfileId);
                    }
                }
                else if (x.ActionTypeMainId == ActionType.Export
                         && deviceListExportProfiles?.All(
                             profile => x.ActionTypeMainId == ActionType.Export && profile.Id != x.ProfileId) == true)
                {
                    delProfileIdList.Add(x.ProfileId);
                }
            });

            // 不一致のデータを適正化
            baseTimeInfoList.RemoveAll(x => delProfileIdList.Contains(x.ProfileId));

            // DB更新
            dataManager.AddPlatformData(pfd);
        }
        catch (Exception e)
        {
            // Logs the whole exception text, stack trace included.
            Logger.Error(LogCategory.System, $"{e}");
        }
    }

    /// <summary>
    /// Chooses by whether a previous config exists. With none, only unset base times are filled;
    /// otherwise bases are reset where intervals changed. The record is saved in both cases.
    /// </summary>
    private void UpdateCyclicNoScenarioTaskBaseDateTime()
    {
        using var dataManager = new PlatformDataManager(_dataBasePath);
        var pfd = dataManager.GetPlatformData() ?? new PlatformData();
        if (_preConfig == null)
        {
            SetNowToBaseDateTimeIfNothing(pfd);
        }
        else
        {
            SetNowToBaseDateTimeIfChanged(pfd);
        }

        // DB更新
        dataManager.AddPlatformData(pfd);
    }

    /// <summary>
    /// サービス起動時は何もないところで、Nullだったら設定
    /// </summary>
    private void SetNowToBaseDateTimeIfNothing(PlatformData pfData)
    {
        // One timestamp is shared, so every base set in this call gets the same value.
        var now = DateTimeOffset.Now;
        // DateTimeOffset.MinValue marks a base that was never set.
        if (pfData.FirmwareUpdateCheckBaseDateTime == DateTimeOffset.MinValue)
        {
            pfData.FirmwareUpdateCheckBaseDateTime = now;
        }

        if (pfData.DbMaintenanceBaseDateTime == DateTimeOffset.MinValue)
        {
            pfData.DbMaintenanceBaseDateTime = now;
        }

        if (pfData.CyclicSendBFirstLogBaseDateTime == DateTimeOffset.MinValue)
        {
            pfData.CyclicSendBFirstLogBaseDateTime = now;
        }

        // マスタサーバの場合だけ（プロファイルが存在しないときはやってもやらなくても問題ないが、念のため）
        if (_config.SectionAzureConnect.Mode == ModeFilter.Master
            && _config.SectionAzureProfile.Any()
            && pfData.AzureInstantTaskMaintenanceBaseDateTime == DateTimeOffset.MinValue)
        {
            // Set only in Master mode, with at least one Azure profile and no stored base.
            pfData.AzureInstantTaskMaintenanceBaseDateTime = now;
        }

        // クライアントサーバの場合だけ
        if (_config.SectionAzureConnect.Mode == ModeFilter.Client)
        {
            // Client mode fills four client-side bases, each only if it is still unset.
            if (pfData.ClientAzureCheckBaseDateTime == DateTimeOffset.MinValue)
            {
                pfData.ClientAzureCheckBaseDateTime = now;
            }

            if (pfData.ClientDeviceLogBaseDateTime == DateTimeOffset.MinValue)
            {
                pfData.ClientDeviceLogBaseDateTime = now;
            }

            if (pfData.ClientNotificationUsbBaseDateTime == DateTimeOffset.MinValue)
            {
                pfData.ClientNotificationUsbBaseDateTime = now;
            }

            if (pfData.ClientNotificationNetBaseDateTime == DateTimeOffset.MinValue)
            {
                pfData.ClientNotificationNetBaseDateTime = now;
            }
        }
    }

    /// <summary>
    /// サービス停止からの再起動時に、設定が変更されていたら設定
    /// </summary>
    private void SetNowToBaseDateTimeIfChanged(PlatformData pfData)
    {
        // FW更新_インターバルが変更されたらベースを更新
        var now = DateTimeOffset.Now;
        // IsSetBaseDateTime is true when the interval changed, when the stored offset differs from
        // the current local offset, or when the base is unset.
        if (IsSetBaseDateTime(
                _preConfig.SectionDashBoard.FirmwareInterval,
                _config.SectionDashBoard.FirmwareInterval,
                pfData.FirmwareUpdateCheckBaseDateTime))
        {
            pfData.FirmwareUpdateCheckBaseDateTime = now;
        }

        // DB保守_インターバルが変更されたらベースを更新
        if (IsSetBaseDateTime(
                _preConfig.SectionDbMaintenance.MaintenanceInterval,
                _config.SectionDbMaintenance.MaintenanceInterval,
                pfData.DbMaintenanceBaseDateTime))
        {
            pfData.DbMaintenanceBaseDateTime = now;
        }

        // Passing equal intervals leaves only the offset and unset checks, since no interval is
        // compared for this base.
        if (IsSetBaseDateTime(0, 0, pfData.CyclicSendBFirstLogBaseDateTime))
        {
            pfData.CyclicSendBFirstLogBaseDateTime = now;
        }

        // 以下、サーバ接続設定がある場合は見る
        var serverMode = _config.SectionAzureConnect.Mode;
        // The Azure task maintenance base is considered only in Master mode with an Azure profile
        // configured.
        if (serverMode == ModeFilter.Master
            && _config.SectionAzureProfile.Any()
            && IsSetBaseDateTime(
                _preConfig.SectionAzureMaster.TaskMaintenanceIntervalHour,
                _config.SectionAzureMaster.TaskMaintenanceIntervalHour,
                pfData.AzureInstantTaskMaintenanceBaseDateTime))
        {
            pfData.AzureInstantTaskMaintenanceBaseDateTime = now;
        }

        if (serverMode == ModeFilter.Client)
        {
            // クライアントサーバの場合だけ
            var preAzureProfile = _preConfig.SectionAzureProfile.FirstOrDefault();
            // Only the first Azure profile of each config is compared.
            var azureProfile = _config.SectionAzureProfile.FirstOrDefault();
            // Returning here skips only the client bases. The bases already updated in pfData are
            // still saved by the caller.
            if (azureProfile == null)
            {
                return;
            }

            // A missing previous profile passes null, which never equals the current int, so every
            // client base is reset to now.
            if (IsSetBaseDateTime(
                    preAzureProfile?.ConnectionPollingInterval,
                    azureProfile.ConnectionPollingInterval,
                    pfData.ClientAzureCheckBaseDateTime))
            {
                pfData.ClientAzureCheckBaseDateTime = now;
            }

            if (IsSetBaseDateTime(
                    preAzureProfile?.ConnectionLogInterval,
                    azureProfile.ConnectionLogInterval,
                    pfData.ClientDeviceLogBaseDateTime))
            {
                pfData.ClientDeviceLogBaseDateTime = now;
            }

            if (IsSetBaseDateTime(
                    preAzureProfile?.ClientUsbInterval,
                    azureProfile.ClientUsbInterval,
                    pfData.ClientNotificationUsbBaseDateTime))
            {
                pfData.ClientNotificationUsbBaseDateTime = now;
            }

            if (IsSetBaseDateTime(
                    preAzureProfile?.ClientNetworkInterval,
                    azureProfile.ClientNetworkInterval,
                    pfData.ClientNotificationNetBaseDateTime))
            {
                pfData.ClientNotificationNetBaseDateTime = now;
            }
        }
    }

    /// <summary>
    /// Being async void, callers cannot await it or observe its failures. It runs only in client
    /// mode and reads the progress record identified by the client-progress partition key, the
    /// profile's client id and "BRAdmin".
    /// </summary>
    private async void UpdateClientProgressDataEndTime()
    {
        if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
        {
            return;
        }

        // Skipped while either operation runs, so end times are stamped only when both are idle.
        if (_isRefreshBusy || _isDiscoverBusy)
        {
            return;
        }

        var azureProfiles = _config.SectionAzureProfile.FirstOrDefault();
        if (azureProfiles == null)
        {
            return;
        }

        var (bradminTableEntity, errorCode) = await AzureCommonBase.GetTableDataSingleAsync(
            azureProfiles.TableUri,
            _config.SectionProxy, AzureUtil.PartitionKeyClientProgress,
            azureProfiles.ModeClientId,
            "BRAdmin").ConfigureAwait(false);
        // A null entity means the read failed; the returned error code is logged and nothing is
        // uploaded.
        if (bradminTableEntity == null)
        {
            Logger.Error(LogCategory.AzureSystem, errorCode);
            return;
        }

        // Progress JSON that deserializes to null also ends the method without an upload.
        var progressData = JsonUtil.Deserialize<ClientProgressData>(bradminTableEntity.Progress);
        if (progressData == null)
        {
            return;
        }

        // Discover、Refreshが動いていないときは書き換える
        progressData.DiscoverEndTime = DateTimeOffset.Now;
        // Now is read twice, so the two end times can differ by a few ticks.
        progressData.RefreshEndTime = DateTimeOffset.Now;
        bradminTableEntity.Progress = JsonUtil.Serialize(progressData);
        // Uploads the whole entity, with its other fields as they were read.
        await AzureCommonBase.UploadTableAsync(
            azureProfiles,
            _config.SectionProxy, new List<BradminTableEntity> { bradminTableEntity },
            AzureUtil.AppIdClient).ConfigureAwait(false);
    }

    /// <summary>
    ///     スケジュール時間設定の追加・変更等を比較し、必要ならPlatformDataに書き込めるように格納
    /// </summary>
    /// <param name="currentIntervals">現在の設定のスケジュールのリスト</param>
    /// <param name="preIntervals">1世代前の設定のスケジュールのリスト</param>
    /// <param name="actionType">アクションタイプ</param>
    /// <param name="baseTimeInfoList">PlatformDataのスケジュール時間情報</param>
    /// <param name="profileId">編集Profileのid(Action = Log or Export のとき限定)</param>
    private static List<ScheduleTaskCyclicBaseDatetimeInfo> CompareIntervalsAndImproveBaseDateTimeInfoList(
        IReadOnlyCollection<int> currentIntervals, IReadOnlyCollection<int> preIntervals, ActionType actionType,
        List<ScheduleTaskCyclicBaseDatetimeInfo> baseTimeInfoList, string profileId = "")
    {
        // A null or empty current list drops the group's entries. Firmware entries are dropped by
        // action type because their id is empty; the others are dropped by profile id.
        if (currentIntervals == null || !currentIntervals.Any())
        {
            // スケジュールタスクがない場合はPlatformDataから削除して次へ
            if (actionType == ActionType.Firmware)
            {
                baseTimeInfoList.RemoveAll(x => x.ActionTypeMainId == actionType);
            }
            else
            {
                baseTimeInfoList.RemoveAll(x => x.ProfileId == profileId);
            }

            return baseTimeInfoList;
        }

        // An order-insensitive equality test. Example: current [6,12] and previous [12,6] have
        // equal counts, and their intersect {6,12} has count 2, so they are unchanged. Intersect
        // removes duplicates, so current [6,6] against previous [6,6] gives count 1 ≠ 2 and goes
        // down the changed path.
        if (preIntervals != null && preIntervals.Any()
                                 && preIntervals.Count == currentIntervals.Count
                                 && currentIntervals.Intersect(preIntervals).ToList().Count
                                 == currentIntervals.Count)
        {
            // 一致していた場合
            if (actionType == ActionType.Firmware)
            {
                // When nothing changed, the existing base is kept so the cycle is not restarted.
                // An entry is added only when none exists yet.
                if (baseTimeInfoList.All(
                        x => x.ActionTypeMainId != ActionType.Firmware))
                {
                    // Firmwareが一度もなかった場合
                    baseTimeInfoList.Add(
                        new ScheduleTaskCyclicBaseDatetimeInfo
                        {
                            ActionTypeMainId = actionType,
                            ProfileId = profileId,
                            BaseDateTime = DateTimeOffset.Now
                        });
                    Logger.Debug(
                        LogCategory.Schedule,
                        $"Add ScheduleTaskCyclicBaseDatetimeInfo ({actionType}, {profileId})");
                }
            }
            else if (!baseTimeInfoList.Select(x => x.ProfileId).Contains(profileId))
            {
                // baseTimeInfoListにprofliIdが存在していなかった場合
                baseTimeInfoList.Add(
                    new ScheduleTaskCyclicBaseDatetimeInfo
                    {
                        ActionTypeMainId = actionType,
                        ProfileId = profileId,
                        BaseDateTime = DateTimeOffset.Now
                    });
                // The entry is added only when no entry of any action type carries this ProfileId.
                Logger.Debug(
                    LogCategory.Schedule,
                    $"Add ScheduleTaskCyclicBaseDatetimeInfo ({actionType}, {profileId})");
            }

            return baseTimeInfoList;
        }

        // 一致していなかった場合 （新規設定・変更あり）
        if (actionType == ActionType.Firmware)
        {
            // New or changed schedules replace the group's entries with one stamped now,
            // restarting the cycle from this moment.
            baseTimeInfoList.RemoveAll(x => x.ActionTypeMainId == actionType);
        }
        else
        {
            baseTimeInfoList.RemoveAll(x => x.ProfileId == profileId);
        }

        baseTimeInfoList.Add(
            new ScheduleTaskCyclicBaseDatetimeInfo
            {
                ActionTypeMainId = actionType,
                ProfileId = profileId,
                BaseDateTime = DateTimeOffset.Now
            });

        Logger.Debug(
            LogCategory.Schedule,
            $"Add ScheduleTaskCyclicBaseDatetimeInfo ({actionType}, {profileId})");
        // This is the same list instance that was passed in.
        return baseTimeInfoList;
    }

    /// <summary>
    /// Example: previous 24, current 24, base at +09:00 and local offset +09:00 gives false for a
    /// set base. Previous 24 and current 12 gives true. Previous null gives true.
    /// </summary>
    private static bool IsSetBaseDateTime(int? preInterval, int currentInterval, DateTimeOffset baseDateTime)
    {
        // The offset check also resets the base when the local offset has changed since the base
        // was stored, for example from +01:00 to +02:00.
        if (preInterval == currentInterval && baseDateTime.Offset == DateTimeOffset.Now.Offset)
        {
            return baseDateTime == DateTimeOffset.MinValue;
        }

        return true;
    }
}
