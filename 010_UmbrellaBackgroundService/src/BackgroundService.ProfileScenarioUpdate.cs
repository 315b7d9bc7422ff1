/*
 * Keeps scenario lists in step with profile and device settings, for the partial background
 * service class. The three Update methods each handle one action type with sub id 1. Each removes
 * that type's scenarios from the given list and from the scenario store, then stores scenarios
 * converted from the profiles. It then reloads that type from the store and appends it, so the
 * caller gets back the same list instance, changed in place. The device master settings and
 * certificate paths may also set a task status to Standby and send a notification. The two
 * IsChange methods prune the shared _scenarioList of schedule scenarios whose profile no device
 * still references, and report whether anything was removed.
 */
#pragma warning disable CS0168

namespace Umbrella.BackgroundService
{
    #region Using
    using Umbrella.Common.Data.AutoProvisioning;
    using Umbrella.Common.Data.Device;
    using Umbrella.Common.Data.DeviceActionScenario;
    using Umbrella.Common.Data.TaskStatus;
    using Umbrella.Common.Util;
    using Umbrella.DataService.DeviceActionScenarioManager;
    using Umbrella.DataService.DeviceManager;
    using Umbrella.DataService.TaskStatusManager;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceProcess;
    #endregion Using

    /// <summary>
    /// Background service
    /// </summary>
    public partial class BackgroundService : ServiceBase
    {
        #region Method

        /// <summary>
        /// Update Device Master Settings Scenario
        /// </summary>
        /// <param name="scenarioList">list of Scenario</param>
        /// <param name="deviceMasterSettingsProfileList">list of Device Master Settings Profile</param>
        private List<DeviceActionScenarioData> UpdateDeviceMasterSettingsScenario(
            List<DeviceActionScenarioData> scenarioList,
            List<DeviceMasterSettingsProfile> deviceMasterSettingsProfileList)
        {
            // One store connection covers the remove, add and reload steps, and it is disposed
            // before the list is returned.
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                // Extract Device Master Settings SCENARIO
                List<DeviceActionScenarioData> delList = new List<DeviceActionScenarioData>();
                // Only main type DeviceMasterSettings with sub id 1 is replaced here. Scenarios of other
                // types, or other sub ids, stay in the list and in the store.
                scenarioList.ForEach(x =>
                {
                    // Scenarios are matched by reference here, so the later Remove calls take out
                    // exactly these objects from scenarioList.
                    if (x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceMasterSettings && x.ActionTypeSubId == 1)
                    {
                        delList.Add(x);
                    }
                });

                // Convert DeviceMasterSettingsProfileData to DeviceActionScenarioData
                var newDeviceMasterSettingsScenarioList = new List<DeviceActionScenarioData>();
                // With an empty profile list nothing is converted and no task status changes, but
                // old scenarios of this type are still deleted below and an empty list is passed
                // to the add call.
                if (deviceMasterSettingsProfileList.Any())
                {
                    newDeviceMasterSettingsScenarioList =
                        ConvertDeviceMasterSettingsProfileToDeviceActionScenarioData(deviceMasterSettingsProfileList);

                    #region Update TaskStatus
                    // Both projections are lazy and are not materialized, so the existing-ids
                    // sequence is deserialized again for each Contains check made by Any.
                    var newProfileIds = newDeviceMasterSettingsScenarioList.Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).InstantTask.DeviceActionCommon.DeviceMasterSettings.DeviceMasterSettingsProfile);
                    var existScenarioProfileIds = delList.Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).InstantTask.DeviceActionCommon.DeviceMasterSettings.DeviceMasterSettingsProfile);
                    // Status changes only when some new profile id was absent before. For example,
                    // new ids {5, 7} against existing {5} flag 7 and trigger the update. New ids
                    // {5} against existing {5, 9} do not, because a profile that was only removed
                    // does not mark the task.
                    if (newProfileIds.Any(x => !existScenarioProfileIds.Contains(x)))
                    {
                        using (var taskstatusManager = new TaskStatusManager(_dataBasePath))
                        {
                            // If no status record is stored yet, a fresh one is used, so the
                            // Standby flag is still written.
                            var taskStatusData = taskstatusManager.GetTaskStatusData() ?? new TaskStatusData();
                            // A task that is already InProgress keeps that status; only other
                            // states are reset to Standby.
                            if (taskStatusData.DeviceMasterSettingsStatus != TaskStatusData.TaskStatus.InProgress)
                            {
                                taskStatusData.DeviceMasterSettingsStatus = TaskStatusData.TaskStatus.Standby;
                                // The whole status record is written back, so other status fields
                                // read from the store are saved unchanged.
                                taskstatusManager.AddTaskStatusData(taskStatusData);
                                // Listeners are notified only after the status has been saved.
                                NotifyUpdateTaskStatus();
                            }
                        }
                    }
                    #endregion
                }

                // Remove Old DeviceMasterSettings scenario
                delList.ForEach(x => { scenarioList.Remove(x); });
                // Ids are converted to Int64 because the remove call takes a list of long ids.
                var deleteScenarioIds = delList.Select(x => Convert.ToInt64(x.DeviceActionScenarioId)).ToList();
                // The delete call is skipped when no scenario of this type was in the list.
                if (deleteScenarioIds.Any())
                {
                    deviceActionScenarioManager.RemoveDeviceActionScenario(deleteScenarioIds);
                }

                // Add new DeviceMasterSettings scenario
                deviceActionScenarioManager.AddDeviceActionScenario(newDeviceMasterSettingsScenarioList);

                // Get result of Device Master Settings SCENARIO from DB
                var dmsScenario = deviceActionScenarioManager.GetDeviceActionScenario()
                    .Where(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceMasterSettings && x.ActionTypeSubId == 1)
                    .ToList();
                // The appended items are the rows as the store returns them for this type, not the
                // converted objects. Rows that are stored but were not in the input list also come
                // back here.
                scenarioList.AddRange(dmsScenario);
            }

            // The returned list is the caller's own instance, so callers that ignore the return
            // value still see the change.
            return scenarioList;
        }

        ///<summary>
        /// Update scenario of Manage Certificate
        /// </summary>
        /// <param name="scenarioList">Scenario list</param>
        /// <param name="manageCertificateProfileList">Manage Certificate Profile list</param>
        private List<DeviceActionScenarioData> UpdateManageCertificateScenario(
            List<DeviceActionScenarioData> scenarioList,
            List<ManageCertificateProfile> manageCertificateProfileList)
        {
            // Same remove, add and reload sequence as the device master settings method, applied
            // to main type ManageCertificate with sub id 1.
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                List<DeviceActionScenarioData> delList = new List<DeviceActionScenarioData>();
                scenarioList.ForEach(x =>
                {
                    if (x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ManageCertificate && x.ActionTypeSubId == 1)
                    {
                        delList.Add(x);
                    }
                });

                var newManageCertificateScenarioList = new List<DeviceActionScenarioData>();
                // An empty profile list skips conversion and status handling, but the old
                // certificate scenarios are still removed.
                if (manageCertificateProfileList.Any())
                {
                    newManageCertificateScenarioList = ConvertManageCertificateProfileToDeviceActionScenarioData(manageCertificateProfileList);
                    #region Update TaskStatus
                    var newProfileIds = newManageCertificateScenarioList.Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfile);
                    var existScenarioProfileIds = delList.Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).InstantTask.DeviceActionCommon.ManageCertificate.ManageCertificateProfile);
                    // The same rule applies as for device master settings: only a profile id that
                    // was not in the replaced scenarios sets ManageCertificateStatus to Standby.
                    if (newProfileIds.Any(x => !existScenarioProfileIds.Contains(x)))
                    {
                        using (var taskstatusManager = new TaskStatusManager(_dataBasePath))
                        {
                            var taskStatusData = taskstatusManager.GetTaskStatusData() ?? new TaskStatusData();
                            // An InProgress certificate task is left untouched.
                            if (taskStatusData.ManageCertificateStatus != TaskStatusData.TaskStatus.InProgress)
                            {
                                taskStatusData.ManageCertificateStatus = TaskStatusData.TaskStatus.Standby;
                                taskstatusManager.AddTaskStatusData(taskStatusData);
                                NotifyUpdateTaskStatus();
                            }
                        }
                    }
                    #endregion
                }

                delList.ForEach(x => { scenarioList.Remove(x); });
                var deleteScenarioIds = delList.Select(x => Convert.ToInt64(x.DeviceActionScenarioId)).ToList();
                // The delete call only runs when something of this type was extracted.
                if (deleteScenarioIds.Any())
                {
                    deviceActionScenarioManager.RemoveDeviceActionScenario(deleteScenarioIds);
                }
                deviceActionScenarioManager.AddDeviceActionScenario(newManageCertificateScenarioList);

                var mcScenario = deviceActionScenarioManager.GetDeviceActionScenario()
                    .Where(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ManageCertificate && x.ActionTypeSubId == 1)
                    .ToList();
                // The reloaded certificate scenarios are appended after the scenarios of other
                // types already in the list.
                scenarioList.AddRange(mcScenario);
            }

            // The same list instance that was passed in is returned.
            return scenarioList;
        }

        /// <summary>
        /// Update scenario of Scheduled AutoConfiguration
        /// </summary>
        /// <param name="scenarioList">Scenario list</param>
        /// <param name="autoConfigurationProfileList">AutoConfiguration Profile list</param>
        private List<DeviceActionScenarioData> UpdateScheduledAutoConfigurationScenario(
            List<DeviceActionScenarioData> scenarioList,
            List<AutoConfigurationProfile> autoConfigurationProfileList)
        {
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(this._dataBasePath))
            {
                // Convert Scheduled AutoConfiguration profiles to scenario
                var newScheduledAutoConfigurationScenario = new List<DeviceActionScenarioData>();
                // Only profiles whose trigger is Scheduled become scenarios; profiles with other
                // triggers are ignored here.
                var scheduledAutoConfigurationProfileList = autoConfigurationProfileList
                    .Where(x => x.Trigger == TriggerType.Scheduled)
                    .ToList();
                if (scheduledAutoConfigurationProfileList.Any())
                {
                    // Conversion runs before the old AutoConfiguration scenarios are removed, so
                    // the converter still sees them in scenarioList. This method also makes no
                    // task status update.
                    newScheduledAutoConfigurationScenario = ConvertAutoConfigurationProfileToScheduledAutoConfigurationScenario(scheduledAutoConfigurationProfileList, scenarioList);
                }
                // Extract Scheduled AutoConfiguration SCENARIO
                List<DeviceActionScenarioData> delList = new List<DeviceActionScenarioData>();
                // Even when no scheduled profiles exist, the old AutoConfiguration sub id 1
                // scenarios are still extracted and deleted.
                scenarioList.ForEach(x =>
                {
                    if (x.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoConfiguration && x.ActionTypeSubId == 1)
                    {
                        delList.Add(x);
                    }
                });
                // Remove Old Scheduled AutoConfiguration scenario
                delList.ForEach(x => { scenarioList.Remove(x); });
                var deleteScenarioIds = delList.Select(x => Convert.ToInt64(x.DeviceActionScenarioId)).ToList();
                // This tests delList rather than the id list; both hold the same number of items.
                if (delList.Any())
                {
                    deviceActionScenarioManager.RemoveDeviceActionScenario(deleteScenarioIds);
                }
                // Add new Scheduled AutoConfiguration scenario
                deviceActionScenarioManager.AddDeviceActionScenario(newScheduledAutoConfigurationScenario);
                // Get result of Scheduled AutoConfiguration SCENARIO from DB
                var scScenario = deviceActionScenarioManager.GetDeviceActionScenario()
                    .Where(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoConfiguration && x.ActionTypeSubId == 1)
                    .ToList();
                // The stored AutoConfiguration scenarios replace the ones removed from the list.
                scenarioList.AddRange(scScenario);
            }

            return scenarioList;
        }

        ///<summary>
        /// Check if there is a change in the log acquisition settings of the device  and the acquisition settings of the regular log
        /// </summary>
        private bool IsChangeDeviceLogScheduleTask()
        {
            // 既存のデバイスログScenario
            var deviceLogScenarios = _scenarioList
            .Where(y => y.ActionTypeMainId == DeviceActionScenarioData.ActionType.GenerateDeviceLog)
            .ToList();
            // This matches GenerateDeviceLog scenarios of any sub id in the shared _scenarioList;
            // with none present there is nothing to prune.
            if (deviceLogScenarios.Any() == false)
            {
                return false;
            }

            var deviceList = new List<DeviceData>();
            // The current device list is read fresh from the store on each call.
            using (var deviceManager = new DeviceManager(this._dataBasePath))
            {
                deviceList = deviceManager.GetDeviceList();
            }

            // 新データのログ取得設定
            var deviceLogProfileIdList = deviceList.Where(x => x.DeviceLogProfiles.Any()).SelectMany(x => x.DeviceLogProfiles).Distinct().ToList();

            // 既存データのScenarioにログ取得プロファイル設定情報
            var existScenarioProfileIds = deviceLogScenarios.Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).ScheduledTask.DeviceLog.DeviceLogProfile).ToList();

            // 新データに存在しないログ取得プロファイル設定情報
            var delNotificationProfileIds = existScenarioProfileIds.Where(x => !deviceLogProfileIdList.Contains(x)).ToList();
            // For example, if devices reference log profiles {1, 2} and the scenarios carry {1,
            // 3}, then 3 is stale and the method goes on.
            if (delNotificationProfileIds.Any() == false)
            {
                return false;
            }

            // 削除対象記録
            var delScenario = deviceLogScenarios.Where(x => delNotificationProfileIds.Contains(JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).ScheduledTask.DeviceLog.DeviceLogProfile));
            if (delScenario.Any() == false)
            {
                return false;
            }
            // 削除対象削除
            delScenario.ToList().ForEach(x => _scenarioList.Remove(x));
            // Matching scenarios are removed from _scenarioList in memory only, and no store
            // delete is made here. True tells the caller the schedule changed.
            return true;
        }

        ///<summary>
        /// Check if there is a change in the notification settings of the device
        /// </summary>
        private bool IsChangeDeviceStatusScheduleTask()
        {
            // Works like the device log check, but for NotifyDeviceStatus scenarios and the
            // devices' NotificationProfiles.
            var notificationScenarios = _scenarioList
            .Where(y => y.ActionTypeMainId == DeviceActionScenarioData.ActionType.NotifyDeviceStatus)
            .ToList();
            if (notificationScenarios.Any() == false)
            {
                return false;
            }

            var deviceList = new List<DeviceData>();
            using (var deviceManager = new DeviceManager(this._dataBasePath))
            {
                // The device list is loaded only after at least one notification scenario was
                // found.
                deviceList = deviceManager.GetDeviceList();
            }

            // 新データの通知プロファイル設定情報一覧
            var notificationProfileIdList = deviceList.Where(x => x.NotificationProfiles.Any()).SelectMany(x => x.NotificationProfiles).Distinct().ToList();

            // 既存データのScenarioに通知プロファイル設定情報
            var existScenarioProfileIds = notificationScenarios.Select(x => JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).ScheduledTask.Notification.NotificationProfile).ToList();

            // 新データに存在しない通知プロファイル設定情報
            var delNotificationProfileIds = existScenarioProfileIds.Where(x => !notificationProfileIdList.Contains(x)).ToList();
            // The method returns false when every profile in the notification scenarios is still
            // referenced by some device.
            if (delNotificationProfileIds.Any() == false)
            {
                return false;
            }

            // 削除対象記録
            var delScenario = notificationScenarios.Where(x => delNotificationProfileIds.Contains(JsonUtil.Deserialize<ActionParameter>(x.ActionParameter).ScheduledTask.Notification.NotificationProfile));
            if (delScenario.Any() == false)
            {
                return false;
            }
            // 削除対象削除
            delScenario.ToList().ForEach(x => _scenarioList.Remove(x));
            // True means at least one notification scenario was dropped from _scenarioList; the
            // store is not changed by this method.
            return true;
        }

        #endregion Method
    }
}
