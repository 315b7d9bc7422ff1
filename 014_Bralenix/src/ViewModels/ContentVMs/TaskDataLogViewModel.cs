/*
 * Builds the display model for one row of a task list, either from a finished task log record
 * (first constructor) or from a live scenario or a stored profile (second constructor). Each
 * constructor fills the bindable properties, including the status, target count, device counts,
 * result rows, schedule and automation flow text. It sets IsCompleted last, from TaskStatus, and
 * each constructor uses its own rule for that. For auto-configuration profiles the second
 * constructor also may switch the stored profile off and save it in the background. The
 * TargetDevices subscription keeps the target text and visibility in step with the device
 * collection until DisposeIObservable releases it.
 */
using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using TaskLog = Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// Most state is held in ReactiveProperty or ReactiveCollection members so that bindings see
    /// changes; the plain members (TaskId, ProfileId, ScenarioId, IsRemoteTask, StartTime,
    /// CompleteTime) are set once by a constructor.
    /// </summary>
    public class TaskDataLogViewModel : ViewModel
    {
        public ReactiveProperty<bool> IsChecked { get; } = new ReactiveProperty<bool>(false);

        public long? TaskId { get; set; }

        public ReactiveProperty<string> TaskName { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<TaskStatus> TaskStatus { get; } = new ReactiveProperty<TaskStatus>();

        public ReactiveProperty<string> TaskType { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// Holds a count as text, sometimes followed by a unit word or a "+"; UpdateTargetInfo
        /// parses and increments it, so it starts as "0" rather than empty.
        /// </summary>
        public ReactiveProperty<string> Target { get; } = new ReactiveProperty<string>("0");

        public ReactiveProperty<int> TotalAppliedDeviceNum { get; } = new ReactiveProperty<int>(0);

        /// <summary>
        /// Assigned at the end of each constructor after TaskStatus is final; the two constructors
        /// use different status sets for "completed".
        /// </summary>
        public ReactiveProperty<bool> IsCompleted { get; }

        public string ProfileId { get; set; } = string.Empty;

        public ReactiveProperty<string> SettingsFileName { get; } = new ReactiveProperty<string>(string.Empty);

        public bool IsRemoteTask { get; set; }

        /// <summary>
        /// Only the second constructor subscribes, so after the first constructor this stays null,
        /// which is why DisposeIObservable uses a null-conditional call.
        /// </summary>
        private IDisposable TargetDevicesSubscribe { get; }

        public bool IsWorking { get; set; }

        public long? ScenarioId { get; set; }

        public ReactiveProperty<DeviceActionScenarioData.ActionType> ActionTypeMainId { get; }
            = new ReactiveProperty<DeviceActionScenarioData.ActionType>();

        public ReactiveProperty<int> ActionTypeSubId { get; } = new ReactiveProperty<int>();

        /// <summary>
        /// The four count properties are created only by the first constructor and stay null for
        /// rows built by the second.
        /// </summary>
        public ReactiveProperty<string> CompleteDeviceCount { get; }

        public ReactiveProperty<string> ErrorDeviceCount { get; }

        public ReactiveProperty<string> DiscoveredDeviceCount { get; }

        public ReactiveProperty<string> ModifiedDeviceCount { get; }

        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>();

        public ReactiveProperty<ActionParameter> ActionParameter { get; } = new ReactiveProperty<ActionParameter>();

        public ReactiveCollection<TaskResultViewModel> ResultList { get; } = new ReactiveCollection<TaskResultViewModel>();

        public DateTimeOffset StartTime { get; }

        /// <summary>
        /// Only the first constructor sets this; rows from the second keep the default value.
        /// </summary>
        public DateTimeOffset CompleteTime { get; }

        public ReactiveProperty<bool> IsEnable { get; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<AutoConfigurationTaskLogResult> AutoConfigurationResult { get; } = new ReactiveProperty<AutoConfigurationTaskLogResult>();

        public ReactiveProperty<string> Schedule { get; } = new ReactiveProperty<string>();

        public ReactiveCollection<ScheduleInfo> FrequencyList { get; set; } = new ReactiveCollection<ScheduleInfo>();

        public ReactiveCollection<DeviceDataVm> TargetDevices { get; } = new ReactiveCollection<DeviceDataVm>();

        public ReactiveProperty<string> AutomationFlowInfo { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<string> Trigger { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<CustomSortTimeString> StartTimeShow { get; } = new ReactiveProperty<CustomSortTimeString>();

        public ReactiveProperty<CustomSortTimeString> CompleteTimeShow { get; } = new ReactiveProperty<CustomSortTimeString>();

        public ReactiveCollection<TargetItemViewModel> TargetItemList { get; } = new ReactiveCollection<TargetItemViewModel>();

        /// <summary>
        /// Replaced by a profile deserialized from the log comment text when the logged action is
        /// ChangeLogSettings; otherwise it stays an empty default.
        /// </summary>
        public DeviceMasterSettingsProfile DmsActionParam { get; } = new DeviceMasterSettingsProfile();

        /// <summary>
        /// Replaced the same way for MassUpdateCertificate logs.
        /// </summary>
        public ManageCertificateProfile McActionParam { get; } = new ManageCertificateProfile();

        public TaskDataLogViewModel(
            TaskLogData info,
            ConfigurationControl configuration,
            AutoConfigurationProfile? profile = null)
        {
            this.ActionTypeMainId.Value = info.ActionTypeMainId;
            this.ActionTypeSubId.Value = info.ActionTypeSubId;
            // The log's comment text holds the action parameter as JSON; the same text is parsed
            // again as a different profile type further down for some action types.
            this.ActionParameter.Value = JsonUtil.Deserialize<ActionParameter>(info.CommentText);
            this.TaskId = info.TaskLogId;
            this.TaskType.Value = TaskViewModel.ActionType2String(info.ActionTypeMainId, info.ActionTypeSubId);
            this.IsRemoteTask = info.IsRemoteTask;
            // Maps the stored log status to the display status; any status other than these four
            // leaves TaskStatus at its enum default.
            if (info.Status == TaskLog.TaskStatus.Completed)
            {
                this.TaskStatus.Value = Bralenix.ViewModels.ContentVMs.TaskStatus.Completed;
                // A completed task is shown as Attention when any auto-configuration result failed
                // the initial device password score after a DevicePassword step with sub id 6 as
                // the last executed scenario.
                if (profile != null
                    && profile!.AutoConfigurationResultList
                        .Any(x => x.UmbrellaCallbackResult.Result == CallbackResult.InitialDevicePasswordScoreFailed
                        && (x.LastExecutedDeviceActionScenario.Item1 == DeviceActionScenarioData.ActionType.DevicePassword
                        && x.LastExecutedDeviceActionScenario.Item2 == 6)))
                {
                    this.TaskStatus.Value = Bralenix.ViewModels.ContentVMs.TaskStatus.Attention;
                }
            }
            else if (info.Status == TaskLog.TaskStatus.Attention)
            {
                this.TaskStatus.Value = Bralenix.ViewModels.ContentVMs.TaskStatus.Attention;
            }
            else if (info.Status == TaskLog.TaskStatus.Error)
            {
                this.TaskStatus.Value = Bralenix.ViewModels.ContentVMs.TaskStatus.Error;
            }
            else if (info.Status == TaskLog.TaskStatus.Cancelled)
            {
                this.TaskStatus.Value = Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;
            }

            this.StartTime = info.StartedTime;
            this.CompleteTime = info.FinishedTime;
            // Both times are wrapped with the user's preferred date format so the column sorts by
            // time but shows formatted text.
            this.StartTimeShow.Value = new CustomSortTimeString(info.StartedTime, configuration.SectionPreferences.DateFormat);
            this.CompleteTimeShow.Value = new CustomSortTimeString(info.FinishedTime, configuration.SectionPreferences.DateFormat);
            this.Target.Value = SetTargetStringShow(info.ActionTypeMainId, info.TargetDeviceNum, configuration);

            // Client tasks count modified devices from their per-client results; other tasks take
            // the number already stored on the log.
            if (DeviceActionScenarioData.IsClientTask(info.ActionTypeMainId))
            {
                this.ModifiedDeviceCount = new ReactiveProperty<string>(info.ClientResults.Count(result => result.Result == CallbackResult.ModifyDeviceSettingsSucceeded).ToString());
            }
            else
            {
                this.ModifiedDeviceCount = new ReactiveProperty<string>(info.ModifiedDeviceNum.ToString());
            }

            // The applied device number from the log is what the view shows as the discovered
            // count.
            this.DiscoveredDeviceCount = new ReactiveProperty<string>(info.AppliedDeviceNum.ToString());
            // The three branches differ in where the completed and error counts come from and
            // which result list becomes ResultList.
            if (info.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoConfiguration)
            {
                this.CompleteDeviceCount = new ReactiveProperty<string>(info.CompletedDevNum.ToString());
                this.ErrorDeviceCount = new ReactiveProperty<string>(info.ErrorDevNum.ToString());
                // Uses the overload taking plain action types, which labels every known type
                // without checking Active flags or profile existence.
                this.UpdateAfInfo(info.AutomationFlowList);
                if (info.AutoConfigurationTaskLogResult != null)
                {
                    // True when the scenario list set a device password; passed to every result
                    // group so each group can take that into account.
                    var hasChangedInitialDevicePasswordAction = info.AutoConfigurationTaskLogResult!.DeviceActionScenarioDataList.Any(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.DevicePassword && x.ActionTypeSubId == DeviceActionCommon.DeviceActionSubtype.SetDevicePassword);
                    this.AutoConfigurationResult.Value = info.AutoConfigurationTaskLogResult;
                    var tmpResultList = new System.Collections.Generic.List<TaskResultViewModel>();
                    // Each filter-and-match pair expands into a group of result rows, gathered
                    // first so they can be reordered before any reach the bound collection.
                    info.AutoConfigurationTaskLogResult?.AutoConfigurationFilterAndMatchDeviceResults.ForEach(n =>
                    {
                        tmpResultList.AddRange(TaskResultViewModel.CreateTaskResultVmGroup(n.Item1, n.Item2, profile, hasChangedInitialDevicePasswordAction));
                    });
                    // Sorting on the negated flag puts rows with IsActurallyDevice true first,
                    // since false sorts before true; OrderBy is stable, so [A false, B true, C
                    // false, D true] becomes B, D, A, C.
                    tmpResultList.OrderBy(x => !x.IsActurallyDevice.Value).ToList().ForEach(this.ResultList.Add);
                }
            }
            else if (info.ActionTypeMainId == DeviceActionScenarioData.ActionType.ClientResultMassUpdate)
            {
                // For this type the counts are worked out from the client results: Success counts
                // as completed, and AutoConfigurationUtil.IsError decides errors, so a result that
                // is neither is in neither count.
                var completedCount = info.ClientResults.Count(result => result.Result == CallbackResult.Success);
                this.CompleteDeviceCount = new ReactiveProperty<string>(completedCount.ToString());

                var error = info.ClientResults.Count(x => AutoConfigurationUtil.IsError(x.Result));
                this.ErrorDeviceCount = new ReactiveProperty<string>(error.ToString());

                info.ClientResults.ForEach(n =>
                {
                    this.ResultList.Add(new TaskResultViewModel(n, configuration));
                });
            }
            else
            {
                // Other action types use the stored counts and one result row per device result.
                this.CompleteDeviceCount = new ReactiveProperty<string>(info.CompletedDevNum.ToString());
                this.ErrorDeviceCount = new ReactiveProperty<string>(info.ErrorDevNum.ToString());
                info.DeviceResults.ForEach(n =>
                {
                    this.ResultList.Add(new TaskResultViewModel(n, false, configuration));
                });
            }

            if (info.ActionTypeMainId == DeviceActionScenarioData.ActionType.ChangeLogSettings)
            {
                this.DmsActionParam = JsonUtil.Deserialize<DeviceMasterSettingsProfile>(info.CommentText);
            }

            if (info.ActionTypeMainId == DeviceActionScenarioData.ActionType.MassUpdateCertificate)
            {
                this.McActionParam = JsonUtil.Deserialize<ManageCertificateProfile>(info.CommentText);
            }

            // Compares enum values, so it depends on the declaration order of TaskStatus: only
            // statuses declared after Completed count here. ReactiveProperty passes its current
            // value to a new subscriber, so IsCompleted starts in step with TaskStatus.
            this.IsCompleted = this.TaskStatus.Select(n => n > Bralenix.ViewModels.ContentVMs.TaskStatus.Completed).ToReactiveProperty();
        }

        public void UpdateTrigger(
            AutoConfigurationProfile profile,
            ConfigurationControl configuration)
        {
            // The formatter is disposable here and is disposed at the end of the method, after
            // ToString has produced the text.
            using var dt = new CustomSortTimeString(profile.StartDateTime, configuration.SectionPreferences.DateFormat);
            // Immediate triggers show a fixed resource text; any other trigger shows the profile's
            // start date and time.
            this.Trigger.Value = profile.Trigger == TriggerType.Immediate ? Resources.Common_TaskInfo_TriggerType1 : dt.ToString();
        }

        /// <summary>
        /// Adds one target row per filter, placing the filter text in the constructor slot that
        /// matches its condition type; smart filters pass their name and id in the first two slots
        /// instead.
        /// </summary>
        public void UpdateTargetInfo(AutoConfigurationProfile profile)
        {
            profile.TargetDeviceFilters.ForEach(n =>
            {
                // Condition types without a case, such as All, add no row but still count toward
                // Target below.
                switch ((ConditionType)n.Type)
                {
                    case ConditionType.IpAddress:

                        var targetVm1 = new TargetItemViewModel((ConditionType)n.Type, string.Empty, string.Empty, string.Empty, string.Empty, n.Filter, string.Empty, string.Empty);
                        this.TargetItemList.Add(targetVm1);
                        break;
                    case ConditionType.MacAddress:
                        var targetVm2 = new TargetItemViewModel((ConditionType)n.Type, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, n.Filter, string.Empty);
                        this.TargetItemList.Add(targetVm2);
                        break;
                    case ConditionType.ModelName:
                        var targetVm3 = new TargetItemViewModel((ConditionType)n.Type, string.Empty, string.Empty, n.Filter, string.Empty, string.Empty, string.Empty, string.Empty);
                        this.TargetItemList.Add(targetVm3);
                        break;
                    case ConditionType.NodeName:
                        var targetVm4 = new TargetItemViewModel((ConditionType)n.Type, string.Empty, string.Empty, string.Empty, n.Filter, string.Empty, string.Empty, string.Empty);
                        this.TargetItemList.Add(targetVm4);
                        break;
                    case ConditionType.SerialNumber:
                        var targetVm5 = new TargetItemViewModel((ConditionType)n.Type, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, n.Filter);
                        this.TargetItemList.Add(targetVm5);
                        break;
                    case ConditionType.SmartFilterId:
                        var targetVm6 = new TargetItemViewModel((ConditionType)n.Type, n.SmartFilterName, n.Filter, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        this.TargetItemList.Add(targetVm6);
                        break;
                }

                // Smart filters are not counted. Example: Target "0" with filters IpAddress,
                // MacAddress and SmartFilterId ends as "2".
                if ((ConditionType)n.Type != ConditionType.SmartFilterId)
                {
                    var targetNum = 0;
                    // When Target is not a plain integer, TryParse fails and leaves targetNum at
                    // 0, so the count continues from 1.
                    int.TryParse(this.Target.Value, out targetNum);
                    targetNum += 1;
                    this.Target.Value = string.Format("{0}", targetNum);
                }
            });

            // A match-all filter or a wildcard means more devices may match than the count shows,
            // so a "+" is appended.
            if (profile.TargetDeviceFilters.Any(n => (ConditionType)n.Type == ConditionType.All || n.Filter.Contains("*")))
            {
                // Keeps a single "+" when this method runs more than once on the same row.
                if (!this.Target.Value.Contains("+"))
                {
                    this.Target.Value += "+";
                }
            }
        }

        /// <summary>
        /// Builds the comma-and-newline list of step labels from the profile's scenario list,
        /// skipping inactive scenarios.
        /// </summary>
        public void UpdateAfInfo(System.Collections.Generic.List<DeviceActionScenarioData> scenarioList)
        {
            var resourceList = scenarioList.Where(x => x.Active).Select(x =>
            {
                switch (x.ActionTypeMainId)
                {
                    case DeviceActionScenarioData.ActionType.DevicePassword:
                        return Resources.Common_ACType_DevicePassword;
                    case DeviceActionScenarioData.ActionType.UpdateFirmware:
                        return Resources.Common_ACType_UpdateFirmware;
                    case DeviceActionScenarioData.ActionType.SendFile:
                        return Resources.Common_ACType_SendFiles;
                    case DeviceActionScenarioData.ActionType.SendCustomUiFile:
                        return Resources.Common_ACType_SendCustomUiFile;
                    case DeviceActionScenarioData.ActionType.BrotherOnlineRegistration:
                        return Resources.Common_ACType_BrotherOnlineRegistration;
                    case DeviceActionScenarioData.ActionType.WopActivationCode:
                        return Resources.Common_ACType_ActivateSolutions;
                    case DeviceActionScenarioData.ActionType.ApplyProfile:
                        // The apply and register steps are labelled only when their parameter
                        // parses and at least one apply action points to a profile that still
                        // exists; All on an empty action list is true, so a step with no actions
                        // gets no label.
                        var ap = JsonUtil.Deserialize<ActionParameter>(x.ActionParameter);
                        if ((ap == null) || ap.AutoConfigurationTask.ApplyProfile.ApplyActions.All(action => !IsApplyActionExist(action, MainWindowViewModel.GlobalConfiguration)))
                        {
                            return string.Empty;
                        }

                        return Resources.Common_ACType_ApplyProfiles;
                    case DeviceActionScenarioData.ActionType.RegisterClientDeviceMasterSettings:
                        var ap2 = JsonUtil.Deserialize<ActionParameter>(x.ActionParameter);
                        if ((ap2 == null) || ap2.AutoConfigurationTask.ApplyProfile.ApplyActions.All(action => !IsApplyActionExist(action, MainWindowViewModel.GlobalConfiguration)))
                        {
                            return string.Empty;
                        }

                        return Resources.Common_ACType_AddToGroup;
                    default:
                        return string.Empty;
                }
            });

            // Empty labels are dropped before joining. Example: DevicePassword, an unknown type
            // and UpdateFirmware give two labels separated by "," and a line break.
            this.AutomationFlowInfo.Value = string.Join("," + System.Environment.NewLine, resourceList.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Labels plain action types as stored on a task log; unlike the other overload there is no
        /// Active filter and no existence check.
        /// </summary>
        public void UpdateAfInfo(System.Collections.Generic.List<DeviceActionScenarioData.ActionType> automationFlowList)
        {
            var resourceList = automationFlowList.Select(x =>
            {
                switch (x)
                {
                    case DeviceActionScenarioData.ActionType.DevicePassword:
                        return Resources.Common_ACType_DevicePassword;
                    case DeviceActionScenarioData.ActionType.UpdateFirmware:
                        return Resources.Common_ACType_UpdateFirmware;
                    case DeviceActionScenarioData.ActionType.SendFile:
                        return Resources.Common_ACType_SendFiles;
                    case DeviceActionScenarioData.ActionType.SendCustomUiFile:
                        return Resources.Common_ACType_SendCustomUiFile;
                    case DeviceActionScenarioData.ActionType.BrotherOnlineRegistration:
                        return Resources.Common_ACType_BrotherOnlineRegistration;
                    case DeviceActionScenarioData.ActionType.WopActivationCode:
                        return Resources.Common_ACType_ActivateSolutions;
                    case DeviceActionScenarioData.ActionType.ApplyProfile:
                        return Resources.Common_ACType_ApplyProfiles;
                    case DeviceActionScenarioData.ActionType.RegisterClientDeviceMasterSettings:
                        return Resources.Common_ACType_AddToGroup;
                    default:
                        return string.Empty;
                }
            });

            this.AutomationFlowInfo.Value = string.Join("," + System.Environment.NewLine, resourceList.Where(x => !string.IsNullOrEmpty(x)));
        }

        public void DisposeIObservable()
        {
            // Releases the TargetDevices subscription, then disposes the view model itself; call
            // it once, when the row is removed.
            TargetDevicesSubscribe?.Dispose();
            this.Dispose();
        }

        /// <summary>
        /// Builds a row from the first non-null source, checked in this order: instant task, status
        /// profile, log profile, list profile, device master settings profile, certificate profile,
        /// auto-configuration profile. With all null, only visibility, IsCompleted and the
        /// subscription are set.
        /// </summary>
        public TaskDataLogViewModel(
            DeviceActionScenarioData? instantTaskData = null,
            ConfigurationSectionDeviceStatusProfile? notification = null,
            ConfigurationSectionDeviceLogProfile? deviceLog = null,
            ConfigurationSectionDeviceListProfile? deviceList = null,
            Visibility visibility = Visibility.Visible,
            ConfigurationControl? configuration = null,
            DeviceMasterSettingsProfile? dmsProfile = null,
            AutoConfigurationProfile? autoConfigurationTaskData = null,
            ManageCertificateProfile? mcProfile = null)
        {
            this.IsVisible.Value = visibility;
            if (instantTaskData != null)
            {
                this.TaskType.Value = TaskViewModel.ActionType2String(instantTaskData.ActionTypeMainId, instantTaskData.ActionTypeSubId);
                this.ScenarioId = instantTaskData.DeviceActionScenarioId;
                this.ActionParameter.Value = JsonUtil.Deserialize<ActionParameter>(instantTaskData.ActionParameter);
                // Client tasks count client ids and other tasks count device ids in the parsed
                // action parameter, so ActionParameter.Value must not be null here.
                this.Target.Value = SetTargetStringShow(instantTaskData.ActionTypeMainId,
                    DeviceActionScenarioData.IsClientTask(instantTaskData.ActionTypeMainId) ? this.ActionParameter.Value.ClientId.Count : this.ActionParameter.Value.DeviceId.Count, configuration);
                // InProgress maps to WorkingStart; any other scenario status maps to Working.
                this.TaskStatus.Value = instantTaskData.Status == DeviceActionScenarioData.TaskStatus.InProgress ? Bralenix.ViewModels.ContentVMs.TaskStatus.WorkingStart : Bralenix.ViewModels.ContentVMs.TaskStatus.Working;
                this.StartTime = instantTaskData.StartedDate;
                // Without a configuration the time is formatted with a null date format.
                this.StartTimeShow.Value = configuration == null ? new CustomSortTimeString(instantTaskData.StartedDate, null) : new CustomSortTimeString(instantTaskData.StartedDate, configuration?.SectionPreferences.DateFormat);
                this.ActionTypeSubId.Value = instantTaskData.ActionTypeSubId;
                this.ActionTypeMainId.Value = instantTaskData.ActionTypeMainId;
                // A task counts as remote when it has any Azure transaction id.
                this.IsRemoteTask = instantTaskData.AzureTransactionIdList.Any();
            }
            else if (notification != null)
            {
                this.ProfileId = notification.Id;
                this.TaskName.Value = notification.Name;
                // For profiles, Completed and Stop stand for active and inactive rather than for a
                // finished run.
                this.TaskStatus.Value = notification.Active ?
                    Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;
            }
            else if (deviceLog != null)
            {
                this.ProfileId = deviceLog.Id;
                this.TaskName.Value = deviceLog.Name;
                this.TaskStatus.Value = deviceLog.Active ?
                    Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;

                // Schedule shows every schedule entry joined by commas, and FrequencyList is
                // rebuilt from the same entries.
                this.Schedule.Value = string.Join(",", deviceLog.SectionDeviceLogSchedule.Select(n => new ScheduleInfo(n).ToString()));
                this.FrequencyList.Clear();
                deviceLog.SectionDeviceLogSchedule.ForEach(n => this.FrequencyList.Add(new ScheduleInfo(n)));
            }
            else if (deviceList != null)
            {
                this.ProfileId = deviceList.Id;
                this.TaskName.Value = deviceList.Name;
                this.TaskStatus.Value = deviceList.Active ?
                    Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;

                this.Schedule.Value = string.Join(",", deviceList.SectionDeviceListSchedule.Select(n => new ScheduleInfo(n).ToString()));
                this.FrequencyList.Clear();
                deviceList.SectionDeviceListSchedule.ForEach(n => this.FrequencyList.Add(new ScheduleInfo(n)));
            }
            else if (dmsProfile != null)
            {
                this.ProfileId = dmsProfile.ProfileId;
                this.TaskName.Value = dmsProfile.Name;
                this.TaskStatus.Value = dmsProfile.Active ?
                    Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;

                // Shows the frequency and the time stamp joined by ", ".
                this.Schedule.Value = ScheduleParser.ToTaskVmFrequency(dmsProfile) + ", " + ScheduleParser.ToTaskVmTimeStamp(dmsProfile);
                this.SettingsFileName.Value = dmsProfile.SettingsFile.SettingFile;
            }
            else if (mcProfile != null)
            {
                this.ProfileId = mcProfile.ProfileId;
                this.TaskName.Value = mcProfile.Name;
                this.TaskStatus.Value = mcProfile.Active ?
                    Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;

                this.Schedule.Value = McScheduleParser.ToTaskVmFrequency(mcProfile) + ", " + McScheduleParser.ToTaskVmTimeStamp(mcProfile);
            }
            else if (autoConfigurationTaskData != null)
            {
                this.ProfileId = autoConfigurationTaskData.ProfileId;
                this.TaskName.Value = autoConfigurationTaskData.Name;
                // IsEnable reports whether the profile can be active under the current
                // configuration and the global device master settings profiles.
                this.IsEnable.Value = autoConfigurationTaskData.CanBecomeActive(configuration, MainWindowViewModel.GlobalDmsProfileList);
                this.TotalAppliedDeviceNum.Value = autoConfigurationTaskData.AppliedDeviceNum;
                // prevStatus reflects the stored Active flag alone; the two statuses differ only
                // when the profile is active but can no longer be, and then it is switched off and
                // saved.
                var prevStatus = autoConfigurationTaskData.Active ?
                    Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;
                this.TaskStatus.Value = this.IsEnable.Value && autoConfigurationTaskData.Active ? Bralenix.ViewModels.ContentVMs.TaskStatus.Completed : Bralenix.ViewModels.ContentVMs.TaskStatus.Stop;
                if (prevStatus != this.TaskStatus.Value)
                {
                    autoConfigurationTaskData.Active = this.IsEnable.Value && autoConfigurationTaskData.Active;
                    // The save is started on a worker thread and not awaited, so the row finishes
                    // building and UpdateAutoConfigurationProfile below runs without waiting for
                    // it.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        if (!await PlatformAccess.Instance.AddAutoConfigurationProfileAsync(new() { autoConfigurationTaskData })
                                .ConfigureAwait(false))
                        {
                            // A false save result shows an error dialog, marshalled to the UI
                            // thread because this code runs on a worker thread.
                            Application.Current.Dispatcher.Invoke(() => new Services.MainWindowService().ShowErrorDialog(
                                Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow));
                        }
                    }).ConfigureAwait(false);
                    PlatformAccess.Instance.UpdateAutoConfigurationProfile(false);
                }

                // Fills target rows and count, then the automation flow text, then the trigger
                // text; UpdateTrigger needs a non-null configuration here.
                this.UpdateTargetInfo(autoConfigurationTaskData);
                this.UpdateAfInfo(autoConfigurationTaskData.DeviceActionScenarioDataList);
                this.UpdateTrigger(autoConfigurationTaskData, configuration!);
            }

            // Profiles and scenarios count as completed when stopped, completed or in error;
            // working states do not.
            this.IsCompleted = this.TaskStatus.Select(n => n == Bralenix.ViewModels.ContentVMs.TaskStatus.Stop || n == Bralenix.ViewModels.ContentVMs.TaskStatus.Completed || n == Bralenix.ViewModels.ContentVMs.TaskStatus.Error)
                .ToReactiveProperty();
            // Keeps the row in step with TargetDevices after construction: on every change it
            // recomputes visibility and Target, but only for rows built from a status, log, device
            // master settings or certificate profile.
            this.TargetDevicesSubscribe = this.TargetDevices.ToCollectionChanged().Subscribe(x =>
            {
                if (deviceLog != null || notification != null || dmsProfile != null || mcProfile != null)
                {
                    // The row is collapsed while it has no target devices.
                    this.IsVisible.Value = this.TargetDevices.Any() ? Visibility.Visible : Visibility.Collapsed;
                    this.Target.Value = instantTaskData == null ? this.TargetDevices.Count.ToString() : SetTargetStringShow(instantTaskData.ActionTypeMainId, this.TargetDevices.Count, configuration);
                }
            });
        }

        /// <summary>
        /// A null config counts as outside Azure master mode. Outside Azure master mode only the bare number is
        /// shown. In master mode, client and instant tasks get a unit suffix, for example "3
        /// Devices".
        /// </summary>
        public static string SetTargetStringShow(DeviceActionScenarioData.ActionType type, int num, ConfigurationControl? config)
        {
            if (config?.SectionAzureConnect.IsAzureMasterMode() != true)
            {
                return num.ToString();
            }

            // The client check comes first, so a type that is both a client task and an instant
            // task gets the clients suffix.
            if (DeviceActionScenarioData.IsClientTask(type))
            {
                return $"{num} {Resources.Common_Text_Clients}";
            }
            else if (DeviceActionScenarioData.IsInstantTask(type))
            {
                return $"{num} {Resources.Common_Text_Devices}";
            }
            else
            {
                return num.ToString();
            }
        }
        /// <summary>
        /// Checks that the profile an apply action refers to still exists: group, log and status
        /// profiles are looked up in the given configuration, device master settings and
        /// certificate profiles in the global lists. A null configuration or list and any other
        /// profile type give false.
        /// </summary>
        public bool IsApplyActionExist(ApplyAction action, ConfigurationControl? config)
        {
            switch (action.ProfileType)
            {
                case ProfileType.GroupProfile:
                    return config?.SectionStaticGroup?.Any(x => x.Id == action.ProfileId) ?? false;
                case ProfileType.NotificationLogProfile:
                    return config?.SectionDeviceLogProfile?.Any(x => x.Id == action.ProfileId) ?? false;
                case ProfileType.NotificationStatusProfile:
                    return config?.SectionDeviceStatusProfile?.Any(x => x.Id == action.ProfileId) ?? false;
                case ProfileType.DeviceMasterSettings:
                    return MainWindowViewModel.GlobalDmsProfileList?.Any(x => x.ProfileId == action.ProfileId) ?? false;
                case ProfileType.ManageCertificate:
                    return MainWindowViewModel.GlobalMcProfileList?.Any(x => x.ProfileId == action.ProfileId) ?? false;
                default:
                    return false;
            }
        }
    }
}
