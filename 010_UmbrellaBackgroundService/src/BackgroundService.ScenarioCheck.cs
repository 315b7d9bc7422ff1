/*
 * Decides each time it is called which stored device-action scenarios and which periodic
 * housekeeping jobs should start now. CheckScenario walks the in-memory scenario list and hands
 * scenarios to DoScenario: one-time and startup tasks, unfinished tasks on the first pass, and
 * recurring schedules that match a minute passed since the last timer check. It then deletes
 * finished scenarios from the database and the list, and records the check time in platform data.
 * CheckCyclicNonScenarioTask runs a chain of per-job checks. Each check reads a stored next due
 * time, compares it at minute precision, advances and saves the due time, and adds a
 * NonScenarioTask value to _nonScenarioTaskQueue unless that value is already queued. Shared state
 * includes _scenarioList, _onStartCheck, _shouldExecuteOnce and _scheduleTaskLastCheckedDateTime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Umbrella.DataService.CustomerProfileDataManager;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Log;

namespace Umbrella.BackgroundService
{
    /// <summary>
    /// Background Service
    /// </summary>
    public partial class BackgroundService : ServiceBase
    {
        /// <summary>
        /// Runs one pass over _scenarioList. With scheduleTimer false, only one-time tasks start:
        /// those still Waiting, or on the first pass after startup any that had not ended. With
        /// scheduleTimer true, recurring schedules are matched minute by minute since the last
        /// timer check.
        /// </summary>
        private void CheckScenario(bool scheduleTimer = false)
        {
            // Read once, so every branch, the minute loop and the saved check time in this pass
            // all use the same instant.
            var current = DateTime.Now;

            var reservedTasks = new List<DeviceActionScenarioData>();

            // The previous check time is copied before the field is overwritten below. The minute
            // loop starts from this copy, while the field already holds current for the next pass
            // and for saving to platform data.
            var lastChecked = _scheduleTaskLastCheckedDateTime;

            if (scheduleTimer)
            {
                _scheduleTaskLastCheckedDateTime = current;
            }

            // Key 1 for ApplyConfig and 0 for all others moves ApplyConfig scenarios to the end.
            // OrderBy is stable, so each group keeps its prior relative order. The field is
            // replaced by the sorted copy, so later passes start from this order.
            _scenarioList = _scenarioList.OrderBy(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ApplyConfig ? 1 : 0).ToList();
            foreach (var scenario in _scenarioList)
            {
                // Each schedule parameter is tested on its own, and continue only moves on to the
                // scenario's next parameter. So a scenario with several parameters can meet a
                // branch more than once in one pass.
                foreach (var param in scenario.ScheduleParameterList)
                {

                    // Branches are tried in order and only the first that fits runs. The first two
                    // apply only on non-timer passes. The restart branch depends on _onStartCheck
                    // alone, so it can fire on a timer pass too. Schedule matching runs only when
                    // scheduleTimer is true.
                    if (!scheduleTimer &&
                        scenario.Status == DeviceActionScenarioData.TaskStatus.Waiting &&
                        param.Frequency == FrequencyType.OneTime)
                    {
                        DoScenario(scenario);
                        continue;
                    }

                    // The setting file editor's apply (OnStartup) runs as soon as it is stored.
                    else if (!scheduleTimer &&
                        scenario.Status == DeviceActionScenarioData.TaskStatus.Created &&
                        param.Frequency == FrequencyType.OnStartup)
                    {
                        DoScenario(scenario);
                        continue;
                    }

                    // A one-time task that had not ended when the service stopped runs again.
                    else if (_onStartCheck &&
                        param.Frequency == FrequencyType.OneTime &&
                        !new[] { DeviceActionScenarioData.TaskStatus.Done, DeviceActionScenarioData.TaskStatus.Completed,
                            DeviceActionScenarioData.TaskStatus.Error, DeviceActionScenarioData.TaskStatus.Canceled }.Contains(scenario.Status))
                    {
                        // Any status outside Done, Completed, Error and Canceled counts as
                        // unfinished. On a non-timer pass a Waiting one-time task is already taken
                        // by the first branch, so here the other open states, such as InProcess,
                        // are picked up.
                        DoScenario(scenario);
                        continue;
                    }

                    else if (scheduleTimer)
                    {
                        // The first minute tested is one timer interval after the previous check,
                        // so the minute that check already covered is not tested again.
                        var waitTime = lastChecked.AddMilliseconds(schedule_timer.Interval);

                        // Example with a 60000 ms interval, lastChecked 10:00:30 and current
                        // 10:03:10: waitTime goes 10:01:30, 10:02:30, 10:03:30, and all of these
                        // pass because only minutes are compared. 10:04:30 fails, so minutes 10:01
                        // to 10:03 are each tested once.
                        while (CheckBgsTimer(waitTime, current))
                        {
                            if (param.IsMatched(waitTime) == MatchedType.Matched)
                            {
                                // Matching scenarios are collected rather than run here. One
                                // scenario can be added once per matching minute and per
                                // parameter.
                                reservedTasks.Add(scenario);
                            }
                            waitTime = waitTime.AddMilliseconds(schedule_timer.Interval);
                        }
                    }
                }
            }

            if (reservedTasks.Any())
            {
                // Distinct uses the default equality comparer of DeviceActionScenarioData, so
                // entries that compare equal run once, and only after the whole list has been
                // scanned.
                reservedTasks.Distinct().ToList().ForEach(x => DoScenario(x));
            }

            List<DeviceActionScenarioData> delList;
            // Only Done scenarios that carry a database id are deleted from storage and the list.
            // Done entries without an id stay in memory.
            using (var mng = new DeviceActionScenarioManager(_dataBasePath))
            {
                // Matches are gathered first and removed afterwards, because List.ForEach throws
                // InvalidOperationException if the list changes while it is being walked.
                delList = new List<DeviceActionScenarioData>();
                _scenarioList.ForEach(scenario =>
                {
                    if (scenario.DeviceActionScenarioId.HasValue &&
                        scenario.Status == DeviceActionScenarioData.TaskStatus.Done
                        )
                    {
                        mng.RemoveDeviceActionScenario(scenario.DeviceActionScenarioId.Value);
                        delList.Add(scenario);
                    }
                });
                delList.ForEach(x => _scenarioList.Remove(x));
            }
            // Cleared after every pass, timer or not, so the restart branch above applies only to
            // the first pass after the flag was set.
            _onStartCheck = false;

            if (scheduleTimer)
            {
                using (var mng = new PlatformDataManager(_dataBasePath))
                {
                    // If no platform data is stored yet, a new record is created, so the check
                    // time is saved either way. Only timer passes save it because only they move
                    // _scheduleTaskLastCheckedDateTime.
                    var platformData = mng.GetPlatformData() ??
                                       new PlatformData();

                    platformData.ScheduleCheckLastUpdate = _scheduleTaskLastCheckedDateTime;

                    mng.AddPlatformData(platformData);
                }
            }

        }

        /// <summary>
        /// Returns true while oldTime's minute is not later than newTime's minute. Example:
        /// 10:03:59 against 10:03:00 gives true, because both become 10:03. 10:04:00 against
        /// 10:03:59 gives false.
        /// </summary>
        private bool CheckBgsTimer(DateTime oldTime, DateTime newTime)
        {
            // Seconds and milliseconds are discarded
            var target = new DateTime(oldTime.Year, oldTime.Month, oldTime.Day, oldTime.Hour, oldTime.Minute, 0);
            var checkTime = new DateTime(newTime.Year, newTime.Month, newTime.Day, newTime.Hour, newTime.Minute, 0);

            return target <= checkTime;
        }

        /// <summary>
        /// Runs every periodic housekeeping check with one shared now, first queuing the startup
        /// uploads when _shouldExecuteOnce is set.
        /// </summary>
        private void CheckCyclicNonScenarioTask()
        {
            var now = DateTimeOffset.Now;

            if (_shouldExecuteOnce)
            {
                // The flag is cleared before the uploads are requested. They are asked for once
                // per setting of the flag, even when queuing is skipped because the job is already
                // waiting.
                _shouldExecuteOnce = false;

                // Execute every Background Service startups or config.json changes
                UploadSettingToAzure();
                UploadClientInfoToAzure();
            }

            // Each check applies its own mode and setting gates, so a call may queue nothing. They
            // run in this fixed order on every call.
            CheckDashboardCyclicNonScenarioTask(now);
            DbMaintenanceCheck(now);
            CyclicSendBFirstLogCheck(now);
            CheckAzureCyclicNonScenarioTask(now);
        }

        private void CheckDashboardCyclicNonScenarioTask(DateTimeOffset now)
        {
            // Firmware update check
            CheckFirmwareUpdateCheck(now);
        }

        /// <summary>
        /// Reads the stored next due time. A missing record becomes a new PlatformData. When due,
        /// the time is advanced and saved, and a firmware update check is queued.
        /// </summary>
        private void CheckFirmwareUpdateCheck(DateTimeOffset now)
        {
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.FirmwareUpdateCheckNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    // The due time is advanced and saved before queuing. A job found already
                    // queued is therefore skipped for this period instead of being retried on the
                    // next call.
                    SetNextDateTimeFirmwareUpdateCheck(platformData);
                    mng.AddPlatformData(platformData);
                    // Contains keeps a second copy of the same job from waiting in the queue.
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.FirmwareUpdateCheck))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.FirmwareUpdateCheck);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.BackgroundService, "CheckFirmwareUpdateCheck: FirmwareUpdateCheck is skipped.");
                    }
                }
            }
        }

        private void DbMaintenanceCheck(DateTimeOffset now)
        {
            // While any process with this name runs, the method returns before reading platform
            // data. The due time is not advanced, so an overdue maintenance is queued on the first
            // call after that process is gone.
            if (Process.GetProcessesByName("BraleNixPro4").Length > 0)
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.DbMaintenanceNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    SetNextDateTimeDbMaintenance(platformData);
                    mng.AddPlatformData(platformData);
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.DbMaintenance))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.DbMaintenance);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.BackgroundService, "DbMaintenanceCheck: DbMaintenance is skipped.");
                    }
                }
            }

        }

        private void CyclicSendBFirstLogCheck(DateTimeOffset now)
        {
            // Both this language gate and the profile gates below return before the due time is
            // read. While they fail, the due time is never advanced.
            if (_config.SectionPreferences.Lang == ConfigurationSectionPreferences.UiLanguage.Unspecified)
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                using (var customerProfileMng = new CustomerProfileDataManager(_dataBasePath))
                {
                    var customerProfileData = customerProfileMng.GetCustomerProfileData();
                    if (customerProfileData == null)
                    {
                        return;
                    }
                    // Without a stored customer profile, or without IsAcceptShareInformation,
                    // nothing is queued.
                    if (!customerProfileData.IsAcceptShareInformation)
                    {
                        return;
                    }
                    var lastLoggingDate = platformData.CyclicSendBFirstLogNextDateTime;

                    if (CheckCyclicNonScenarioTask(now, lastLoggingDate))
                    {
                        SetNextDateTimeCyclicSendBFirstLog(platformData);
                        mng.AddPlatformData(platformData);
                        if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.CyclicSendBFirstLog))
                        {
                            _nonScenarioTaskQueue.TryAdd(NonScenarioTask.CyclicSendBFirstLog);
                        }
                        else
                        {
                            Logger.Debug(LogCategory.BackgroundService, "CyclicSendBFirstLogCheck: CyclicSendBFirstLog is skipped.");
                        }
                    }
                }
            }
        }

        private void ExecuteFirmwareUpdateCheckNowIfNeed(string dbPath)
        {
            // Uses the dbPath argument rather than _dataBasePath.
            using (var deviceManager = new DeviceManager(dbPath))
            {
                var deviceList = deviceManager.GetDeviceList();

                // An empty device list returns here. Without this return, All would be true for an
                // empty list and would queue a check with no devices.
                if (!deviceList.Any())
                {
                    return;
                }

                // Run the first update check when no device has been
                // checked yet
                if (deviceList.All(x => x.LastUpdateFirmwareUpdateCheckDate == DateTimeOffset.MinValue))
                {
                    // Queued only when every device still has DateTimeOffset.MinValue as its last
                    // check date. One checked device is enough to leave the job to the periodic
                    // schedule in CheckFirmwareUpdateCheck.
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.FirmwareUpdateCheck))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.FirmwareUpdateCheck);
                    }
                    else
                    {
                        Logger.Warn(LogCategory.BackgroundService, "Unable to check the firmware updateable devices for the first time.");
                    }
                }
            }
        }

        /// <summary>
        /// The four client checks return unless the mode is Client, and the last check needs
        /// Master, so in any one mode at most one group can queue work.
        /// </summary>
        private void CheckAzureCyclicNonScenarioTask(DateTimeOffset now)
        {
            // Client Azure communication check
            CheckClientAzureCheck(now);
            // Client Device log check
            CheckClientDeviceLogCheck(now);
            // Client Notification of net installation check
            CheckClientNotificationNetCheck(now);
            // Client Notification of usb installation check
            CheckClientNotificationUsbCheck(now);
            // Master queued immediate task check
            CheckMasterAzureInstantTaskMaintenance(now);
        }

        /// <summary>
        /// True once now has reached nextActionTime's minute, so a job can fire up to 59 seconds
        /// early. Example: now 09:15:20 and next 09:15:50 both trim to 09:15, which gives true.
        /// DateTimeOffset comparison uses the UTC instant, so differing offsets still compare
        /// correctly.
        /// </summary>
        private bool CheckCyclicNonScenarioTask(DateTimeOffset now, DateTimeOffset nextActionTime)
        {
            if (TrimSecondsMillisecondsDateTimeOffset(now) >= TrimSecondsMillisecondsDateTimeOffset(nextActionTime))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same read, advance, save and queue steps as CheckFirmwareUpdateCheck, gated on Client
        /// mode and using ClientAzureCheckNextDateTime.
        /// </summary>
        private void CheckClientAzureCheck(DateTimeOffset now)
        {
            if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.ClientAzureCheckNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    SetNextDateTimeClientAzureCheck(platformData);
                    mng.AddPlatformData(platformData);
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.ClientAzureCheck))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.ClientAzureCheck);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.AzureContainerService, "CheckClientAzureCheck: ClientAzureCheck is skipped.");
                    }
                }
            }
        }

        /// <summary>
        /// Client-mode job driven by ClientDeviceLogNextDateTime. The due time is advanced even
        /// when the job is already queued.
        /// </summary>
        private void CheckClientDeviceLogCheck(DateTimeOffset now)
        {
            if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.ClientDeviceLogNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    SetNextDateTimeClientDeviceLog(platformData);
                    mng.AddPlatformData(platformData);
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.ClientDeviceLog))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.ClientDeviceLog);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.AzureContainerService, "CheckClientDeviceLogCheck: ClientDeviceLogCheck is skipped.");
                    }
                }
            }

        }

        /// <summary>
        /// Client-mode job driven by ClientNotificationUsbNextDateTime, with the same due-time
        /// handling as the other checks.
        /// </summary>
        private void CheckClientNotificationUsbCheck(DateTimeOffset now)
        {
            if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.ClientNotificationUsbNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    SetNextDateTimeClientNotificationUsb(platformData);
                    mng.AddPlatformData(platformData);
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.ClientNotificationUsb))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.ClientNotificationUsb);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.AzureContainerService, "CheckClientNotificationUsbCheck: ClientNotificationUsbCheck is skipped.");
                    }
                }
            }

        }

        /// <summary>
        /// Client-mode job driven by ClientNotificationNetNextDateTime, with the same due-time
        /// handling as the other checks.
        /// </summary>
        private void CheckClientNotificationNetCheck(DateTimeOffset now)
        {
            if (_config.SectionAzureConnect.Mode != ModeFilter.Client)
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.ClientNotificationNetNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    SetNextDateTimeClientNotificationNet(platformData);
                    mng.AddPlatformData(platformData);
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.ClientNotificationNet))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.ClientNotificationNet);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.AzureContainerService, "CheckClientNotificationNetCheck: ClientNotificationNetCheck is skipped.");
                    }
                }
            }

        }

        private void CheckMasterAzureInstantTaskMaintenance(DateTimeOffset now)
        {
            if (_config.SectionAzureConnect.Mode != ModeFilter.Master)
            {
                return;
            }
            // Master mode alone is not enough. At least one profile in SectionAzureProfile must be
            // Active, and otherwise the due time stays untouched.
            if (!_config.SectionAzureProfile.Any(x => x.Active))
            {
                return;
            }
            using (var mng = new PlatformDataManager(_dataBasePath))
            {
                var platformData = mng.GetPlatformData() ?? new PlatformData();
                var lastCheckedDate = platformData.AzureInstantTaskMaintenanceNextDateTime;

                if (CheckCyclicNonScenarioTask(now, lastCheckedDate))
                {
                    SetNextDateTimeAzureInstantTaskMaintenance(platformData);
                    mng.AddPlatformData(platformData);
                    if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.AzureInstantTaskMaintenance))
                    {
                        _nonScenarioTaskQueue.TryAdd(NonScenarioTask.AzureInstantTaskMaintenance);
                    }
                    else
                    {
                        Logger.Debug(LogCategory.AzureContainerService, "AzureInstantTaskMaintenance: AzureInstantTaskMaintenance is skipped.");
                    }
                }
            }

        }

        /// <summary>
        /// A null _config makes the comparison false, so nothing is queued. If the upload is
        /// already waiting, only a warning is logged.
        /// </summary>
        private void UploadClientInfoToAzure()
        {
            if (_config?.SectionAzureConnect.Mode == ModeFilter.Client)
            {
                if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.ClientInfoUpload))
                {
                    _nonScenarioTaskQueue.TryAdd(NonScenarioTask.ClientInfoUpload);
                }
                else
                {
                    Logger.Warn(LogCategory.AzureContainerService, "Unable to upload Client Information.");
                }
            }
        }

        /// <summary>
        /// Same shape as UploadClientInfoToAzure, but for Master mode and the settings upload job.
        /// </summary>
        private void UploadSettingToAzure()
        {
            if (_config?.SectionAzureConnect.Mode == ModeFilter.Master)
            {
                if (!_nonScenarioTaskQueue.Contains(NonScenarioTask.AzureSettingUpload))
                {
                    _nonScenarioTaskQueue.TryAdd(NonScenarioTask.AzureSettingUpload);
                }
                else
                {
                    Logger.Warn(LogCategory.AzureContainerService, "Unable to upload azure settings and template.");
                }
            }
        }

        private static DateTimeOffset TrimSecondsMillisecondsDateTimeOffset(DateTimeOffset dateTimeOffset)
        {
            var ts = dateTimeOffset.Offset;
            // Keeps the original offset and zeroes seconds and milliseconds. Example: 14:27:45.300
            // +09:00 becomes 14:27:00.000 +09:00.
            return new DateTimeOffset(dateTimeOffset.Year, dateTimeOffset.Month, dateTimeOffset.Day,
                dateTimeOffset.Hour, dateTimeOffset.Minute, 0, 0, ts);
        }

        /// <summary>
        /// The default process of the task.
        /// Update its status to "Processing" and set "StartedDate" to the current time
        /// </summary>
        /// <param name="scenario">Task to be executed</param>
        private void DoScenarioDefaultProcess(DeviceActionScenarioData scenario)
        {
            // The status and start time are written to the database before the pipe command is
            // sent, so the stored state is already InProcess when clients are told the list
            // changed.
            using (var deviceActionScenarioManager = new DeviceActionScenarioManager(_dataBasePath))
            {
                scenario.Status = DeviceActionScenarioData.TaskStatus.InProcess;
                scenario.StartedDate = DateTimeOffset.Now;
                deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
            }
            // Sends the update-scenario-list command as JSON through _servers.
            _servers.Write(UmbrellaCommand.CreateUpdateScenarioListCommand().ToJson());
            // Timeout.Infinite is passed as the wait, so the add has no time limit.
            _instantTaskQueue.TryAdd(scenario, Timeout.Infinite);
        }
    }
}
