/*
 * Builds scheduled-task scenario records from three configuration sections (device log, device
 * status and device list profiles) and re-registers scenarios when something changed. Each
 * converter turns profiles into DeviceActionScenarioData entries with a serialized ActionParameter
 * and compares them with what _scenarioList already holds. If a profile is new or more scenarios
 * are built than are stored, it marks that task's status Waiting unless it is Executing, saves it
 * and calls NotifyUpdateTaskStatus. MakeScheduleParameter turns one config schedule into a
 * ScheduleParameter. UpdateDeviceListScenario replaces the stored scenarios with _scenarioList and
 * writes a command to _servers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.TaskStatusManager;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// DeviceLogのスケジュールタスク一覧を作成する
        /// </summary>
        /// <param name="config">コンフィグデータ</param>
        /// <returns>作成したスケジュールタスク一覧</returns>
        private List<DeviceActionScenarioData> ConvertDeviceLogConfig2ScheduleTask(Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, DeviceActionScenarioManager mng)
        {
            // Any exception is logged and turned into an empty list, so callers cannot tell a
            // failure from a config with no usable profiles.
            try
            {
                // Set once any profile has no matching entry in _scenarioList, or more scenarios
                // are built than are stored; it decides whether the device-log task status is
                // reset to Waiting.
                var deviceLogNewCheck = false;

                // The device manager stays open for the whole conversion because
                // CheckExistingProfile needs it.
                using (var dvcMng = new DeviceManager(_dataBasePath))
                {
                    List<DeviceData> deviceList = dvcMng.GetDeviceList(null);
                    // シナリオ登録済みのデバイスログプロファイルのIDを抽出
                    IEnumerable<string> deviceLogProfileIdList = deviceList
                                                                .Where(x => x.DeviceLogProfiles.Any())
                                                                .SelectMany(x => x.DeviceLogProfiles)
                                                                .Distinct();
                    // Configで一致するDeviceLogProfileIdのスケジュールタスクを作成する
                    var isExist = _scenarioList.Where(y => y.ActionTypeMainId == DeviceActionScenarioData.ActionType.ActionTypeMainIdBack && y.ActionTypeSubId == 1).ToList();

                    // 削除済みのProfileがいないか確認
                    var configProfileIdList = config.SectionDeviceLogProfile.Select(x => x.Id).ToList();
                    // Profile IDs that some device still references but the config no longer
                    // defines; e.g. devices reference A and B and the config has B and C, giving
                    // [A].
                    var deleteProfileList = deviceLogProfileIdList.Where(x => !configProfileIdList.Contains(x)).ToList();
                    // Runs before any scenario is built, passing the open manager, the device list
                    // and the orphaned IDs, tagged with the device-log action type.
                    CheckExistingProfile(dvcMng, deviceList, deleteProfileList, DeviceActionScenarioData.ActionType.ActionTypeMainIdBack);

                    List<DeviceActionScenarioData> scenario = new List<DeviceActionScenarioData>();
                    // Inside this lambda `return` only ends the current profile, so it acts like
                    // `continue`.
                    config.SectionDeviceLogProfile.ForEach(
                        x =>
                        {
                            // Profiles not attached to any device get no scenario; in the A/B/C
                            // example, C is skipped. The Distinct query is deferred and re-run
                            // over the in-memory device list for each profile.
                            if (deviceLogProfileIdList.FirstOrDefault(id => id == x.Id) == null) return;

                            // One ScheduleParameter per configured schedule; the profile ID is
                            // passed so cyclic schedules can find their own base time.
                            var scheduleParameterList = x.SectionDeviceLogSchedule.Select(schedule => MakeScheduleParameter(schedule, DeviceActionScenarioData.ActionType.ActionTypeMainIdBack, x.Id)).ToList();

                            var deviceLogInformation = new DeviceLog
                            {
                                DeviceLogProfile = x.Id
                            };
                            var scheduledTask = new ScheduledTask
                            {
                                DeviceLog = deviceLogInformation,
                                Active = x.Active
                            };

                            // The device ID list is left empty, so the parameter names only the
                            // profile.
                            var actionParameter = new ActionParameter
                            {
                                DeviceId = new List<string>(),
                                ScheduledTask = scheduledTask
                            };

                            // Main type Back with sub ID 1 is the same key the isExist filter
                            // uses, so scenarios built here are what the next comparison looks
                            // for.
                            var data = new DeviceActionScenarioData
                            {
                                ActionTypeMainId = DeviceActionScenarioData.ActionType.ActionTypeMainIdBack,
                                ActionTypeSubId = 1,
                                ScheduleParameterList = scheduleParameterList,
                                ActionParameter = JsonUtil.Serialize(actionParameter),
                                Status = DeviceActionScenarioData.TaskStatus.TaskStatusReady
                            };
                            // Added before the change test, so the returned list holds every
                            // device-attached profile whether or not a change was found.
                            scenario.Add(data);

                            // 新規登録だった場合
                            if (deviceLogNewCheck) return;

                            // Matching is by profile ID only: a known profile whose schedules or
                            // Active flag differ does not set the flag here. Each stored
                            // ActionParameter is deserialized again for every profile.
                            if (isExist.Any()
                                && isExist.Any(z => JsonUtil.Deserialize<ActionParameter>(z.ActionParameter).ScheduledTask.DeviceLog.DeviceLogProfile == x.Id))
                            {
                                return;
                            }

                            // 変更または新規登録
                            deviceLogNewCheck = true;
                        });

                    // When every profile matched, the count of built scenarios is compared with
                    // what the manager has stored for this action type. For example, 3 built
                    // against 2 stored sets the flag, while fewer built, such as after a profile
                    // was removed, does not.
                    if (!deviceLogNewCheck)
                    {
                        // シナリオ数の比較
                        var registeredScenarioList = mng.GetDeviceActionScenario(DeviceActionScenarioData.ActionType.ActionTypeMainIdBack);

                        if (scenario.Count > registeredScenarioList.Count)
                        {
                            deviceLogNewCheck = true;
                        }
                    }

                    if (deviceLogNewCheck)
                    {
                        using (var tskSttMang = new TaskStatusManager(_dataBasePath))
                        {
                            // A missing status record is replaced by a fresh TaskStatusData, so
                            // the Waiting state can still be saved.
                            var taskStatusData = tskSttMang.GetTaskStatusData() ?? new TaskStatusData();
                            //進行中の場合はセットしない
                            if (taskStatusData.DeviceLogStatus != TaskStatusData.TaskStatus.TaskStatusExecuting)
                            {
                                taskStatusData.DeviceLogStatus = TaskStatusData.TaskStatus.TaskStatusWaiting;
                                // The status is saved before NotifyUpdateTaskStatus is called.
                                tskSttMang.AddTaskStatusData(taskStatusData);
                                NotifyUpdateTaskStatus();
                            }
                        }
                    }
                    // The built list is returned whether or not a change was detected.
                    return scenario;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error(LogCategory.BackgroundService, ex.Message ?? "");
                return new List<DeviceActionScenarioData>();
            }
        }

        /// <summary>
        /// デバイス稼働状況のスケジュールタスク一覧を作成する
        /// </summary>
        /// <param name="config">コンフィグデータ</param>
        /// <returns>作成したスケジュールタスク一覧</returns>
        private List<DeviceActionScenarioData> ConvertDeviceStatusToScheduleTask(Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, DeviceActionScenarioManager mng)
        {
            try
            {
                var deviceStatusNewCheck = false;
                // Declared outside the using block so they can be used after the device manager is
                // disposed. The query is deferred but reads only the in-memory device list.
                IEnumerable<string> notificationProfileIdList;
                List<DeviceActionScenarioData> isExist;

                using (var dvcMng = new DeviceManager(_dataBasePath))
                {
                    List<DeviceData> deviceList = dvcMng.GetDeviceList(null);
                    // シナリオ登録済みのデバイスステータスプロファイルのIDを抽出
                    notificationProfileIdList = deviceList
                                                .Where(x => x.NotificationProfiles.Any())
                                                .SelectMany(x => x.NotificationProfiles)
                                                .Distinct();
                    // Configで一致するDeviceStatusProfileのスケジュールタスクを作成する
                    isExist = _scenarioList.Where(y => y.ActionTypeMainId == DeviceActionScenarioData.ActionType.ActionTypeMainIdDStatus && y.ActionTypeSubId == 1).ToList();

                    // 削除済みのProfileがいないか確認
                    var configProfileIdList = config.SectionDeviceStatusProfile.Select(x => x.Id).ToList();
                    var deleteProfileList = notificationProfileIdList.Where(x => !configProfileIdList.Contains(x)).ToList();
                    // Same orphan check as the device-log path, here for notification profiles
                    // under the device-status action type.
                    CheckExistingProfile(dvcMng, deviceList, deleteProfileList, DeviceActionScenarioData.ActionType.ActionTypeMainIdDStatus);
                }

                List<DeviceActionScenarioData> scenario = new List<DeviceActionScenarioData>();
                config.SectionDeviceStatusProfile.ForEach(
                    x =>
                    {
                        // Only notification profiles referenced by some device become scenarios.
                        if (notificationProfileIdList.FirstOrDefault(id => id == x.Id) == null) return;

                        var notificationInformation = new Notification
                        {
                            NotificationProfile = x.Id
                        };
                        var scheduledTask = new ScheduledTask
                        {
                            Notification = notificationInformation,
                            Active = x.Active
                        };

                        var actionParameter = new ActionParameter
                        {
                            DeviceId = new List<string>(),
                            ScheduledTask = scheduledTask
                        };

                        // Device-status scenarios get an empty schedule list, unlike the
                        // device-log and device-list ones.
                        var data = new DeviceActionScenarioData
                        {
                            ActionTypeMainId = DeviceActionScenarioData.ActionType.ActionTypeMainIdDStatus,
                            ActionTypeSubId = 1,
                            ScheduleParameterList = new List<ScheduleParameter>(),
                            ActionParameter = JsonUtil.Serialize(actionParameter),
                            Status = DeviceActionScenarioData.TaskStatus.TaskStatusReady
                        };
                        scenario.Add(data);

                        // 新規登録だった場合
                        if (deviceStatusNewCheck) return;

                        // Matching compares only the stored notification profile ID with the
                        // config profile ID.
                        if (isExist.Any()
                            && isExist.Any(z => JsonUtil.Deserialize<ActionParameter>(z.ActionParameter).ScheduledTask.Notification.NotificationProfile == x.Id))
                        {
                            return;
                        }

                        // 変更または新規登録
                        deviceStatusNewCheck = true;
                    });

                if (!deviceStatusNewCheck)
                {
                    // シナリオ数の比較
                    var registeredScenarioList = mng.GetDeviceActionScenario(DeviceActionScenarioData.ActionType.ActionTypeMainIdDStatus);

                    // Same count test as the device-log path, checked against the stored
                    // device-status scenarios.
                    if (scenario.Count > registeredScenarioList.Count)
                    {
                        deviceStatusNewCheck = true;
                    }
                }

                if (deviceStatusNewCheck)
                {
                    using (var tskSttMang = new TaskStatusManager(_dataBasePath))
                    {
                        // The device-status field is set to Waiting only when it is not Executing.
                        var taskStatusData = tskSttMang.GetTaskStatusData() ?? new TaskStatusData();
                        //進行中の場合はセットしない
                        if (taskStatusData.DeviceStatusStatus != TaskStatusData.TaskStatus.TaskStatusExecuting)
                        {
                            taskStatusData.DeviceStatusStatus = TaskStatusData.TaskStatus.TaskStatusWaiting;
                            tskSttMang.AddTaskStatusData(taskStatusData);
                            NotifyUpdateTaskStatus();
                        }
                    }
                }
                return scenario;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.BackgroundService, ex.Message ?? "");
                return new List<DeviceActionScenarioData>();
            }
        }

        /// <summary>
        /// デバイスリストオブジェクト出力のスケジュールタスク一覧を作成する
        /// </summary>
        /// <param name="config">コンフィグデータ</param>
        /// <returns>作成したスケジュールタスク一覧</returns>
        private List<DeviceActionScenarioData> ConvertDeviceListProfileToScheduleTask(Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, DeviceActionScenarioManager mng)
        {
            try
            {
                List<DeviceActionScenarioData> scenario = new List<DeviceActionScenarioData>();
                // No device filter and no orphan check here: every config profile with an output
                // enabled yields a scenario.
                bool deviceListNewCheck = false;
                // Configで一致するDeviceListProfileのスケジュールタスクを作成する
                var isExist = _scenarioList.Where(y => y.ActionTypeMainId == DeviceActionScenarioData.ActionType.ActionTypeMainIdDeviceList && y.ActionTypeSubId == 1).ToList();

                config.SectionDeviceListProfile.ForEach(
                    x =>
                    {
                        // 出力が両方オフならシナリオ登録しない
                        if (!x.OutputEmail && !x.OutputFile)
                        {
                            // A profile with both email and file output off is skipped, so it gets
                            // no scenario and cannot set the change flag.
                            return;
                        }
                        // Schedules are built with the device-list action type and this profile's
                        // ID for the cyclic base lookup.
                        var scheduleParameterList = x.SectionDeviceListSchedule.Select(schedule => MakeScheduleParameter(schedule, DeviceActionScenarioData.ActionType.ActionTypeMainIdDeviceList, x.Id)).ToList();

                        var exportDeviceListInformation = new ExportDeviceList
                        {
                            ExportDeviceListProfile = x.Id
                        };
                        var scheduledTask = new ScheduledTask
                        {
                            ExportDeviceList = exportDeviceListInformation,
                            Active = x.Active
                        };

                        var actionParameter = new ActionParameter
                        {
                            DeviceId = new List<string>(),
                            ScheduledTask = scheduledTask
                        };

                        var data = new DeviceActionScenarioData
                        {
                            ActionTypeMainId = DeviceActionScenarioData.ActionType.ActionTypeMainIdDeviceList,
                            ActionTypeSubId = 1,
                            ScheduleParameterList = scheduleParameterList,
                            ActionParameter = JsonUtil.Serialize(actionParameter),
                            Status = DeviceActionScenarioData.TaskStatus.TaskStatusReady
                        };
                        scenario.Add(data);

                        // 新規登録だった場合
                        if (deviceListNewCheck) return;

                        // Stored device-list scenarios are matched by their export profile ID.
                        if (isExist.Any()
                            && isExist.Any(z => JsonUtil.Deserialize<ActionParameter>(z.ActionParameter).ScheduledTask.ExportDeviceList.ExportDeviceListProfile == x.Id))
                        {
                            return;
                        }

                        // 変更または新規登録
                        deviceListNewCheck = true;
                    });
               
                if (!deviceListNewCheck)
                {
                    // シナリオ数の比較
                    var registeredScenarioList = mng.GetDeviceActionScenario(DeviceActionScenarioData.ActionType.ActionTypeMainIdDeviceList);

                    // For example, enabling output on a third profile while 2 are stored makes 3
                    // greater than 2 and sets the flag.
                    if (scenario.Count > registeredScenarioList.Count)
                    {
                        deviceListNewCheck = true;
                    }
                }

                if (deviceListNewCheck)
                {
                    using (var tskSttMang = new TaskStatusManager(_dataBasePath))
                    {
                        var taskStatusData = tskSttMang.GetTaskStatusData() ?? new TaskStatusData();
                        //進行中の場合はセットしない
                        if (taskStatusData.DeviceListStatus != TaskStatusData.TaskStatus.TaskStatusExecuting)
                        {
                            // DeviceListStatus is the only status field this converter changes.
                            taskStatusData.DeviceListStatus = TaskStatusData.TaskStatus.TaskStatusWaiting;
                            tskSttMang.AddTaskStatusData(taskStatusData);
                            NotifyUpdateTaskStatus();
                        }
                    }
                }
                return scenario;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.BackgroundService, ex.Message ?? "");
                return new List<DeviceActionScenarioData>();
            }
        }

        /// <summary>
        /// スケジュールパラメーター作成
        /// </summary>
        /// <param name="schedule">設定情報</param>
        /// <returns>変更後データ</returns>
        private ScheduleParameter MakeScheduleParameter(Umbrella.Common.Data.ConfigurationControl.ConfigurationSchedule schedule, DeviceActionScenarioData.ActionType actionType, string profileId = null)
        {
            // A period not listed in the switch returns this object with its default values.
            var scheduleParameter = new ScheduleParameter();
            switch (schedule.Period)
            {
                case SchedulePeriod.Daily:
                    scheduleParameter.Frequency = FrequencyType.ByDay;
                    // StartTime is parsed, with the invariant culture, only when StartTimeCheck
                    // accepts the string; otherwise it keeps its default.
                    if (StartTimeCheck(schedule.DailyTime))
                    {
                        scheduleParameter.StartTime = DateTime.Parse(schedule.DailyTime, CultureInfo.InvariantCulture);
                    }
                    break;
                case SchedulePeriod.Weekly:
                    scheduleParameter.Frequency = FrequencyType.ByWeek;
                    // Weekly schedules also carry the weekday set converted to DayOfWeek values.
                    scheduleParameter.Week = schedule.ConvertWeekday2DayOfWeek();
                    if (StartTimeCheck(schedule.WeeklyTime))
                    {
                        scheduleParameter.StartTime = DateTime.Parse(schedule.WeeklyTime, CultureInfo.InvariantCulture);
                    }
                    break;
                case SchedulePeriod.Monthly:
                    scheduleParameter.Frequency = FrequencyType.ByMonth;
                    // Monthly schedules carry the day of month from the config.
                    scheduleParameter.Day = schedule.MonthlyDay;
                    if (StartTimeCheck(schedule.MonthlyTime))
                    {
                        scheduleParameter.StartTime = DateTime.Parse(schedule.MonthlyTime, CultureInfo.InvariantCulture);
                    }
                    break;
                case SchedulePeriod.Cyclic:
                    scheduleParameter.Frequency = FrequencyType.ByMinute;
                    // Interval takes the CyclicHour value as it stands.
                    scheduleParameter.Interval = schedule.CyclicHour;
                    {
                        // A missing platform record falls back to a new PlatformData, so a
                        // base-time lookup is still attempted.
                        PlatformData ptfData = new PlatformData();
                        using (var ptfMng = new PlatformDataManager(_dataBasePath))
                        {
                            ptfData = ptfMng.GetPlatformData() ?? ptfData;
                        }
                        var cyclicInfo = ptfData.ScheduleTaskCyclicBaseDatetimeInfoList;
                        // Scan actions use the first base entry with the scan action type; all
                        // other actions use the first entry whose ProfileId equals profileId,
                        // which may be null by default.
                        var baseInfo = actionType == DeviceActionScenarioData.ActionType.ActionTypeMainIdScan ?
                                                        cyclicInfo.FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ActionTypeMainIdScan) :
                                                        cyclicInfo.FirstOrDefault(x => x.ProfileId == profileId);
                        if (baseInfo != null)
                        {
                            // 逆算処理を行う必要はなく
                            // 基準日時から現在時刻までの経過分と実施周期から次回実施分を算出して
                            // 現在時刻にプラスした値をStartTimeにセットする
                            var nextExec = CalcCyclicScheduleTaskStartTime(baseInfo.BaseDateTime, DateTimeOffset.Now, schedule.CyclicHour);
                            {
                                // DateTimeOffset.DateTime keeps the clock time and drops the
                                // offset.
                                scheduleParameter.StartTime = nextExec.DateTime;
                            }
                        }
                        else
                        {
                            // With no base entry, the first run is CyclicHour hours from now; e.g.
                            // at 10:00 with CyclicHour 3 it is 13:00.
                            DateTime nextExec = DateTime.Now.AddHours(schedule.CyclicHour);
                            scheduleParameter.StartTime = nextExec;
                        }
                    }
                    break;
            }
            return scheduleParameter;
        }

        /// <summary>
        /// シナリオ実行設定を更新する
        /// </summary>
        /// <param name="mng">シナリオマネージャー</param>
        private void UpdateDeviceListScenario(DeviceActionScenarioManager mng)
        {
            // Both change checks run before either result is used.
            bool isChangeDeviceLog = IsChangeDeviceLogScheduleTask();
            bool isChangeDeviceStatus = IsChangeDeviceStatusScheduleTask();

            // Nothing is removed or re-added unless the device-log or device-status check reports
            // a change.
            if (isChangeDeviceLog || isChangeDeviceStatus)
            {
                // 既存の実行シナリオを削除
                mng.RemoveDeviceActionScenario(null);
                // 実行シナリオを新規登録する
                int result = mng.AddDeviceActionScenario(_scenarioList);
                if (result != 0)
                {
                    // Written to _servers as JSON only when AddDeviceActionScenario returns
                    // nonzero, with false passed to the command factory.
                    _servers.Write(UmbrellaCommand.CreateUpdateScenarioListCommand(false).ToJson());
                }
            }
        }
    }
}
