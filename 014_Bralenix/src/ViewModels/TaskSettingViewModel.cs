/*
 * Drives a page that shows one task's settings or details, lets the user remove target devices
 * from the task, and lets the user edit the task's profile. The constructor takes a snapshot of
 * the device list, fills the display properties through LoadAndUpdateProfile, and wires the
 * commands. All of the command handlers share the captured config variable, the profile ID and
 * DeleteList. Removed devices wait in DeleteList until OkCommand applies them to the devices and
 * the platform, or CancelCommand puts them back. A dispatcher-bound subscription to
 * application-setting updates reloads the config and rebuilds the target list. DisposeIObservable
 * ends that subscription and the target-list subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Livet;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// The page works in Setting or Detail mode. It covers four task kinds: device log, device
    /// status, device master settings and manage certificate. Which kind applies is decided by the
    /// runtime type of the TaskViewModel passed to the constructor.
    /// </summary>
    public class TaskSettingViewModel : ViewModel
    {
        /// <summary>
        /// For device master settings and manage certificate tasks, this decides where the profile
        /// is read from and which title prefix is used.
        /// </summary>
        private readonly ActionTypeTaskTab _actionType;
        /// <summary>
        /// OkCommand pushes true here when it finishes. It pushes false when the user declines the
        /// empty-task warning. Only true values get through to ResultObservable.
        /// </summary>
        private Subject<bool> TaskSettingCommandResultSubject { get; } = new Subject<bool>();
        private IObservable<bool> TaskSettingCommandResultObservable { get; }

        #region Definition

        /// <summary>
        /// Emits true after a completed OK and false on every cancel. While it has a subscriber,
        /// each emission also navigates back through the page navigation service.
        /// </summary>
        public IObservable<bool> ResultObservable { get; }

        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Holds devices removed from the task's target list that are not yet committed. OkCommand
        /// commits and clears them, RestoreDevice puts them back, and a settings reload with
        /// changes discards them.
        /// </summary>
        public List<DeviceDataVm> DeleteList = new List<DeviceDataVm>();
        /// <summary>
        /// Can execute only while SelectedDevice is not null. Its parameter is expected to be an
        /// IList of the selected rows; any other parameter is ignored.
        /// </summary>
        public ReactiveCommand<object> DeleteCommand { get; }
        public ReactiveCommand EditProfileCommand { get; } = new ReactiveCommand();

        public ReactiveProperty<TaskDataLogViewModel> TaskVm { get; }

        public ReactiveProperty<DeviceDataVm> SelectedDevice { get; set; } = new ReactiveProperty<DeviceDataVm>();

        /// <summary>
        /// Both values are fixed in the constructor from the action type and are never recomputed.
        /// </summary>
        public ReactiveProperty<bool> IsScheduleSetting { get; set; }
        public ReactiveProperty<bool> IsScheduleDetail { get; set; }

        #region SendDeviceStatus

        /// <summary>
        /// Visible when at least one target device is marked unsupported. SetSupportVisibility
        /// recalculates it.
        /// </summary>
        public ReactiveProperty<Visibility> SupportVisibility { get; set; } = 
            new ReactiveProperty<Visibility>(Visibility.Collapsed);

        public ReactiveProperty<string> EmailFrom { get; set; } = new ReactiveProperty<string>();
        public ReactiveCollection<string> EmailTo { get; set; } = new ReactiveCollection<string>();

        public ReactiveProperty<DeviceStatusLanguage> Language { get; set; } = new ReactiveProperty<DeviceStatusLanguage>();

        public ReactiveCollection<string> InformationList { get; set; } = new ReactiveCollection<string>();

        public ReactiveProperty<Visibility> IsSendDeviceStatus { get; set; } = new ReactiveProperty<Visibility>();

        #endregion SendDeviceStatus

        public ReactiveCollection<ScheduleInfo> FrequencyList { get; set; } = new ReactiveCollection<ScheduleInfo>();

        #region SendDeviceLog

        public ReactiveProperty<string> EmailSubject { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> LogFileName { get; set; } = new ReactiveProperty<string>();

        public ReactiveCollection<string> LogItemsList { get; set; } = new ReactiveCollection<string>();

        public ReactiveProperty<string> LogFormat { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> DateFormat { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<Visibility> IsSendLog { get; set; } = new ReactiveProperty<Visibility>();

        #endregion SendDeviceLog

        #region DeviceMasterSettings

        public ReactiveProperty<string> UpdateToLatest { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> SettingFilePath { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> SpecificTime { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> StartTime { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<Visibility> IsDeviceMasterSettings { get; set; } = new ReactiveProperty<Visibility>();
        #endregion DeviceMasterSettings

        #region ManageCertificate

        public ReactiveProperty<string> CaCertificateFilePath { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> DeviceCertificateFilePath { get; set; } = new ReactiveProperty<string>();

        public ReactiveProperty<int> DaysRemaining { get; set; } = new ReactiveProperty<int>();

        public ReactiveProperty<Visibility> IsManageCertificate { get; set; } = new ReactiveProperty<Visibility>();
        #endregion ManageCertificate
        #endregion Definition

        /// <summary>
        /// Emits the callback result and a changed flag each time the application settings are
        /// updated in the database.
        /// </summary>
        private IObservable<(CallbackResult result, bool changed)> UpdateTaskSettingObservable { get; }
        private IDisposable TargetDeviceListSubscribe { get; }
        private IDisposable UpdateSettingSubscribe { get; }

        public TaskSettingViewModel(MainWindowService mainWindowService, ObservableCollection<DeviceDataVm> allDeviceList,
            IPageNavigationService service,
            Func<ConfigurationControl, Task> settingChangedAction,
            Action<List<DeviceMasterSettingsProfile>> dmsSettingChangedAction,
            Action<List<ManageCertificateProfile>> mcSettingChangedAction,
            ConfigurationControl config,
            TaskViewModel taskVm, ActionTypeTaskTab actionType)
        {
            // The snapshot is taken under the shared read lock so the list is not read while
            // another thread changes it. OkCommand uses this snapshot to refresh the task's
            // targets, so devices added to allDeviceList after construction are not part of that
            // refresh.
            List<DeviceDataVm> allDeviceListBackup;
            using (MainWindowViewModel.DeviceListLock.Read())
            {
                allDeviceListBackup = allDeviceList.ToList();
            }

            _actionType = actionType;
            IsScheduleSetting = new ReactiveProperty<bool>(_actionType == ActionTypeTaskTab.Setting);
            IsScheduleDetail = new ReactiveProperty<bool>(_actionType == ActionTypeTaskTab.Detail);
            
            // Wraps the task selected at construction time. Later changes to taskVm.SelectedTask
            // are not followed.
            TaskVm = new ReactiveProperty<TaskDataLogViewModel>(taskVm.SelectedTask.Value);
            SetSupportVisibility(taskVm is DeviceMasterSettingsTaskViewModel, taskVm is ManageCertificateTaskViewModel);
            var profileId = taskVm.SelectedTask.Value.ProfileId;
            // Besides returning the title, this call switches the visible section and fills the
            // detail properties for the task's profile.
            Title.Value = LoadAndUpdateProfile(taskVm, config, profileId);
            
            // Delete
            DeleteCommand = SelectedDevice.Select(n => n != null).ToReactiveCommand<object>();

            DeleteCommand.Subscribe(selectedItems =>
            {
                if (selectedItems is IList list)
                {
                    // The selection is copied with ToList before any device is removed from
                    // TargetDevices. This keeps removals from affecting the sequence being
                    // iterated if the passed list tracks that collection.
                    list.OfType<DeviceDataVm>().ToList().ForEach(n =>
                    {
                        // Devices that are not currently targets are skipped. A device therefore
                        // cannot be added to DeleteList twice.
                        if (TaskVm.Value.TargetDevices.Contains(n))
                        {
                            TaskVm.Value.TargetDevices.Remove(n);
                            this.DeleteList.Add(n);
                        }
                    });
                }
            });

            // Maps the task kind to the application-settings page to open. Any other task kind
            // returns before a dialog is shown.
            EditProfileCommand.Subscribe(async () =>
            {
                ApplicationSettingType settingType;
                if (taskVm is SendDeviceLogTaskViewModel)
                {
                    settingType = ApplicationSettingType.SendDeviceLog;
                }
                else if (taskVm is SendDeviceStatusTaskViewModel)
                {
                    settingType = ApplicationSettingType.SendDeviceStatus;
                }
                else if (taskVm is DeviceMasterSettingsTaskViewModel)
                {
                    settingType = ApplicationSettingType.DeviceMasterSettings;
                }
                else if (taskVm is ManageCertificateTaskViewModel)
                {
                    settingType = ApplicationSettingType.ManageCertificate;
                }
                else
                {
                    return;
                }

                // The dialog gets a deep copy of the configuration, so the config this page holds
                // is untouched if the edit is cancelled. It returns the edited config and the
                // edited DMS and MC profile lists.
                var (editResult, outputConfig, dms, mc) =
                    mainWindowService.ShowApplicationSettings(config.DeepCopy(), MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList, 
                        settingType, allDeviceList, false);
                if (editResult)
                {
                    var closeSubj = new Subject<bool>();
                    var isDone = false;
                    // The waiting dialog is shown from a background task so this handler is not
                    // blocked while it is open; closeSubj signals it to close once the settings
                    // are applied and the title reloaded. It is not shown after that.
                    Task.Run(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() => { if (!isDone) mainWindowService.ShowWaitingDialog(closeSubj, true); });
                    });
                    try
                    {
                        // This reassigns the config variable captured by every handler in the
                        // constructor. The later profile-existence checks and the database update
                        // subscription then work against the edited configuration.
                        config = outputConfig;
                        // The main configuration change is awaited before the DMS and MC lists are
                        // handed on and the title is reloaded. ConfigureAwait(true) keeps the
                        // remaining steps on the UI context.
                        await settingChangedAction(config).ConfigureAwait(true);
                        dmsSettingChangedAction(dms);
                        mcSettingChangedAction(mc);
                        Title.Value = LoadAndUpdateProfile(taskVm, config, profileId);
                    }
                    finally
                    {
                        isDone = true;
                        closeSubj.OnNext(true);
                    }
                }


                // After the dialog closes, the page is cancelled if the task's profile no longer
                // exists. For the log and status kinds this check runs even when the edit was
                // cancelled, in which case config is unchanged.
                if (settingType == ApplicationSettingType.SendDeviceLog)
                {
                    if (config.SectionDeviceLogProfile.All(n => n.Id != taskVm.SelectedTask.Value.ProfileId))
                    {
                        // Executing CancelCommand restores removed devices and makes
                        // ResultObservable emit false, which navigates back.
                        CancelCommand.Execute();
                    }
                }

                if (settingType == ApplicationSettingType.SendDeviceStatus)
                {
                    if (config.SectionDeviceStatusProfile.All(n => n.Id != taskVm.SelectedTask.Value.ProfileId))
                    {
                        CancelCommand.Execute();
                    }
                }
                if(settingType == ApplicationSettingType.DeviceMasterSettings)
                {
                    // The DMS and MC checks also require editResult. The returned profile lists
                    // are only consulted after a confirmed edit.
                    if (dms.All(n => n.ProfileId != taskVm.SelectedTask.Value.ProfileId) && editResult)
                    {
                        CancelCommand.Execute();
                    }
                }
                if (settingType == ApplicationSettingType.ManageCertificate)
                {
                    if (mc.All(n => n.ProfileId != taskVm.SelectedTask.Value.ProfileId) && editResult)
                    {
                        CancelCommand.Execute();
                    }
                }
                
            });

            // Cancel returns every pending removal to the target list, so nothing done on the page
            // is kept.
            CancelCommand.Subscribe(RestoreDevice);

            OkCommand.Subscribe(async _ =>
            {
                // When the task would be left with no target devices, a warning is shown first. If
                // the user declines, false is pushed (which ResultObservable filters out, so the
                // page stays open) and the removed devices are restored.
                if (TaskVm.Value.TargetDevices.Count == 0)
                {
                    var resultDialog = MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title,
                        Resources.Message_Info_DeleteTask, MessageDialogViewModel.MessageType.Warning);

                    if (resultDialog == false)
                    {
                        TaskSettingCommandResultSubject.OnNext(false);

                        RestoreDevice();

                        return;
                    }
                }

                // For status tasks, the profile ID is removed locally from each removed device's
                // notification profiles. The platform is then asked to remove it for those machine
                // IDs.
                if (taskVm is SendDeviceStatusTaskViewModel)
                {
                    DeleteList.ForEach(dev =>
                    {
                        if (dev.NotificationProfiles.Contains(profileId))
                        {
                            dev.NotificationProfiles.Remove(profileId);
                        }
                    });
                    await PlatformAccess.Instance.RemoveNotificationProfileIdAsync(DeleteList.Select(dev=>dev.MachineId.Value).ToList(), new List<string> { profileId }).ConfigureAwait(true);
                }

                // Same as the status branch, but for device log profile IDs.
                if (taskVm is SendDeviceLogTaskViewModel)
                {
                    DeleteList.ForEach(dev =>
                    {
                        if (dev.DeviceLogProfiles.Contains(profileId))
                        {
                            dev.DeviceLogProfiles.Remove(profileId);
                        }
                    });
                    await PlatformAccess.Instance.RemoveDeviceLogProfileIdAsync(DeleteList.Select(dev=>dev.MachineId.Value).ToList(), new List<string> { profileId }).ConfigureAwait(true);
                }

                if (taskVm is DeviceMasterSettingsTaskViewModel)
                {
                    // The machine IDs are collected before the local profile IDs are cleared. The
                    // platform call takes only the machine IDs.
                    var deleteDevList = DeleteList.Select(dev=>dev.MachineId.Value).ToList();
                    DeleteList.ForEach(dev => { dev.DeviceMasterSettingsProfileId.Value = string.Empty; });
                    await PlatformAccess.Instance.RemoveDeviceMasterSettingsProfileIdAsync(deleteDevList)
                        .ConfigureAwait(true);
                }

                if (taskVm is ManageCertificateTaskViewModel)
                {
                    var deleteDevList = DeleteList.Select(dev => dev.MachineId.Value).ToList();
                    DeleteList.ForEach(dev => { dev.ManageCertificateProfileId.Value = string.Empty; });
                    await PlatformAccess.Instance.RemoveManageCertificateProfileIdAsync(deleteDevList)
                        .ConfigureAwait(true);
                }

                // Clearing DeleteList here means a later Cancel cannot re-add devices whose
                // removal was already committed.
                DeleteList.Clear();
                // The task's target devices and target count are rebuilt from the snapshot taken
                // at construction.
                taskVm.UpdateTaskTargetDevices(allDeviceListBackup);
                taskVm.UpdateTaskTargetNumber();

                // If any incomplete task now has zero target devices, the platform is asked to
                // update its scheduled task.
                if (taskVm.TaskList.Where(n => n.IsCompleted.Value == false).Any(x => x.TargetDevices.Count == 0))
                {
                    PlatformAccess.Instance.UpdateScheduledTask();
                }

                Logger.Debug(LogCategory.TaskManager, "Task Setting:");

                // Pushing true makes ResultObservable emit true and navigate back.
                TaskSettingCommandResultSubject.OnNext(true);
            });


            // Setting updates are observed on the WPF dispatcher, because the handler changes
            // bound properties and collections.
            UpdateTaskSettingObservable =
                DbModule.Current.UpdateApplicationSettingObservable;
            UpdateSettingSubscribe =
                UpdateTaskSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(async x =>
                {
                    // Only successful updates are handled. Failed callbacks leave the page as it
                    // is.
                    if (x.result != CallbackResult.Success)
                    {
                        return;
                    }

                    // Reloads the default configuration, passing the current config. If the load
                    // fails, the notification is ignored and config stays as it was.
                    var (value, success, _) = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, "", config, null);

                    if (!success)
                    {
                        return;
                    }

                    config = value;
                    // When the flag says nothing changed, only the profile display is refreshed.
                    // Target devices and pending removals are left alone.
                    if (x.changed == false)
                    {
                        Title.Value = LoadAndUpdateProfile(taskVm, value, profileId);
                        return;
                    }

                    var deviceList = await PlatformAccess.Instance
                        .GetDeviceAsync(null).ConfigureAwait(true);
                    // A null device list is treated as a database access failure. The error dialog
                    // is shown and the application exits through that service.
                    if (deviceList == null)
                    {
                        await Services.DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                        return;
                    }

                    // Devices are matched to the profile by kind. Log and status tasks test
                    // membership in the device's profile-ID lists. DMS and MC tasks compare the
                    // single profile ID.
                    var newDeviceList = new List<DeviceData>();
                    if (taskVm is SendDeviceLogTaskViewModel)
                    {
                        newDeviceList = deviceList.Where(n => n.DeviceLogProfiles.Contains(profileId)).ToList();
                    }
                    else if (taskVm is SendDeviceStatusTaskViewModel)
                    {
                        newDeviceList = deviceList.Where(n => n.NotificationProfiles.Contains(profileId)).ToList();
                    }
                    else if (taskVm is DeviceMasterSettingsTaskViewModel)
                    {
                        newDeviceList = deviceList.Where(n => n.DeviceMasterSettingsProfileId == profileId).ToList();
                    }
                    else if (taskVm is ManageCertificateTaskViewModel)
                    {
                        newDeviceList = deviceList.Where(n => n.ManageCertificateProfileId == profileId).ToList();
                    }
                    else
                    {
                        return;
                    }

                    // Each view model is built from a deep copy of the device. Its two profile-ID
                    // collections are then cleared and refilled from the source device, so they
                    // hold exactly the source entries. The Select is deferred and only runs at the
                    // ToList below.
                    var viewModelList = newDeviceList
                        .Select(n =>
                        {
                            var device = new DeviceDataVm(n.DeepCopy());
                            device.DeviceLogProfiles.Clear();
                            device.NotificationProfiles.Clear();
                            n.DeviceLogProfiles.ToList().ForEach(device.DeviceLogProfiles.Add);
                            n.NotificationProfiles.ToList().ForEach(device.NotificationProfiles.Add);
                            return device;
                        });

                    // Only devices judged executable are kept. The check takes into account
                    // whether the reloaded config is in Azure master mode.
                    var devVms = viewModelList
                        .Where(d => DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, config.SectionAzureConnect.IsAzureMasterMode())).ToList();

                    // The target list is replaced rather than merged, and DeleteList is then
                    // cleared. Any pending removals are dropped, not restored.
                    TaskVm.Value.TargetDevices.Clear();

                    devVms.ForEach(TaskVm.Value.TargetDevices.Add);

                    DeleteList.Clear();

                    Title.Value = LoadAndUpdateProfile(taskVm, value, profileId);
                });

            TaskSettingCommandResultObservable = TaskSettingCommandResultSubject;
            // Publish().RefCount() shares one underlying subscription among all subscribers.
            // GoBack therefore runs once per result instead of once per subscriber.
            ResultObservable = Observable.Merge(
                TaskSettingCommandResultObservable.Where(r => r).Select(_ => true),
                CancelCommand.Select(_ => false)
            ).Do(r =>
            {
                service?.GoBack();
            }).Publish().RefCount();

            // Every add, remove or reset of the target devices recomputes the support flags. This
            // includes rows that DeleteCommand, RestoreDevice or a settings reload put back.
            TargetDeviceListSubscribe = TaskVm.Value.TargetDevices.ToCollectionChanged().Subscribe(_ =>
            {
                SetSupportVisibility(taskVm is DeviceMasterSettingsTaskViewModel, taskVm is ManageCertificateTaskViewModel);
            });
        }

        /// <summary>
        /// Disposes the target-list and settings-update subscriptions, then calls the base
        /// ViewModel dispose.
        /// </summary>
        public void DisposeIObservable()
        {
            TargetDeviceListSubscribe?.Dispose();
            UpdateSettingSubscribe?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Marks each target device as supported or not and sets its message. DMS tasks need
        /// SchemaVersion above 0. MC tasks need an available certification capability, a connection
        /// type other than Network1, and SchemaVersion of at least 1. For example, an MC device on
        /// another connection type with SchemaVersion 0 is unsupported. Every other task kind marks
        /// all devices supported.
        /// </summary>
        private void SetSupportVisibility(bool IsDmsSetting, bool IsMcSetting)
        {
            TaskVm.Value.TargetDevices.ToList().ForEach(d =>
            {
                if (IsDmsSetting)
                {
                    if (d.SchemaVersion.Value > 0)
                    {
                        d.IsSupported.Value = true;
                        d.Support.Value = string.Empty;
                    }
                    else
                    {
                        d.IsSupported.Value = false;
                        d.Support.Value = Resources.Common_DeviceResult_Error_Unsupported;
                    }
                }
                else if (IsMcSetting)
                {
                    if((d.PhoenixCapability.Value.CertificationInfo == PhoenixCapability.CapabilityStatus.Avaliable) && (d.DeviceDataCopy.ConnectionType != ConnectionType.Network1))
                    {
                        if (d.SchemaVersion.Value >= 1)
                        {
                            d.IsSupported.Value = true;
                            d.Support.Value = string.Empty;
                        }
                        else
                        {
                            d.IsSupported.Value = false;
                            d.Support.Value = Resources.Common_DeviceResult_Error_Unsupported;
                        }
                    }
                    else
                    {
                        d.IsSupported.Value = false;
                        d.Support.Value = Resources.Common_DeviceResult_Error_Unsupported;
                    }
                }
                else
                {
                    d.IsSupported.Value = true;
                    d.Support.Value = string.Empty;
                }
            });

            // An empty target list gives All = true, so the warning stays collapsed.
            SupportVisibility.Value = TaskVm.Value.TargetDevices.ToList().All(d => d.IsSupported.Value)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Shows only the section for the task's kind and fills it from the matching profile. It
        /// returns the page prefix, a space and the profile name. Log and status profiles are
        /// looked up by Id in config. DMS and MC profiles come from the global lists in Setting
        /// mode, otherwise from the task's own action parameters. If no profile is found, the
        /// section is still switched but its fields keep their old values, and an empty title is
        /// returned.
        /// </summary>
        private string LoadAndUpdateProfile(TaskViewModel taskVm, ConfigurationControl config, string profileId)
        {
            if (taskVm is SendDeviceLogTaskViewModel)
            {
                IsSendDeviceStatus.Value = Visibility.Collapsed;
                IsSendLog.Value = Visibility.Visible;
                IsDeviceMasterSettings.Value = Visibility.Collapsed;
                IsManageCertificate.Value = Visibility.Collapsed;
                foreach (var profile in config.SectionDeviceLogProfile)
                {
                    if (profile.Id == profileId)
                    {
                        EmailFrom.Value = profile.EmailFrom;
                        // The collections are cleared before refilling, so repeated reloads do not
                        // pile up entries.
                        EmailTo.Clear();
                        profile.EmailTo.ForEach(x=>EmailTo.Add(x));
                        EmailSubject.Value = profile.EmailSubject;
                        LogFileName.Value = profile.Logfilename;
                        // Only Csv maps to the CSV label. Every other format value shows the XML
                        // label.
                        LogFormat.Value = profile.LogFormat == DeviceLogFormat.Csv
                            ? Resources.LogFileTabItem_ConboBoxItem_Csv : Resources.LogFileTabItem_ConboBoxItem_Xml;
                        DateFormat.Value = profile.DateFormat;
                        FrequencyList.Clear();
                        FrequencyListAdd(profile);
                        LogItemsList.Clear();
                        LogItemsListAdd(profile);
                        return Resources.TaskSettingPage_Title + " " + profile.Name;
                    }
                }
            }

            if(taskVm is SendDeviceStatusTaskViewModel)
            {
                IsSendDeviceStatus.Value = Visibility.Visible;
                IsSendLog.Value = Visibility.Collapsed;
                IsDeviceMasterSettings.Value = Visibility.Collapsed;
                IsManageCertificate.Value  = Visibility.Collapsed;

                foreach (var profile in config.SectionDeviceStatusProfile)
                {
                    if (profile.Id == profileId)
                    {
                        EmailFrom.Value = profile.EmailFrom;
                        EmailTo.Clear();
                        profile.EmailTo.ForEach(x=>EmailTo.Add(x));
                        Language.Value = profile.Lang;
                        InformationList.Clear();
                        InformationListAdd(profile);
                        return Resources.TaskSettingPage_Title + " " + profile.Name;
                    }
                }
            }

            if(taskVm is DeviceMasterSettingsTaskViewModel)
            {
                IsSendDeviceStatus.Value = Visibility.Collapsed;
                IsSendLog.Value = Visibility.Collapsed;
                IsDeviceMasterSettings.Value = Visibility.Visible;
                IsManageCertificate.Value  = Visibility.Collapsed;

                // In Setting mode the profile is read from the current global list. In Detail mode
                // it comes from the DmsActionParam stored on the selected task.
                var profile = _actionType == ActionTypeTaskTab.Setting ? MainWindowViewModel.GlobalDmsProfileList.FirstOrDefault(p => p.ProfileId == profileId) : taskVm.SelectedTask.Value.DmsActionParam;

                if (profile != null)
                {
                    UpdateToLatest.Value = profile.UpdateToLatestFirmware ? Resources.Common_Text_On : Resources.Common_Text_Off;
                    SettingFilePath.Value = profile.SettingsFile.SettingFile;
                    SpecificTime.Value = ScheduleParser.ToTaskVmFrequency(profile);
                    StartTime.Value = ScheduleParser.ToTaskVmTimeStamp(profile);
                    // The title prefix depends on the mode: the settings title in Setting mode,
                    // the detail text otherwise.
                    var orderPage = _actionType == ActionTypeTaskTab.Setting ? Resources.TaskSettingPage_Title : Resources.Common_Text_Detail_Mess;
                    return orderPage + " " + profile.Name;
                }
            }

            if(taskVm is ManageCertificateTaskViewModel)
            {
                IsSendDeviceStatus.Value = Visibility.Collapsed;
                IsSendLog.Value = Visibility.Collapsed;
                IsDeviceMasterSettings.Value = Visibility.Collapsed;
                IsManageCertificate.Value = Visibility.Visible;
                // Same choice of source as the DMS branch: the global MC list in Setting mode,
                // otherwise the McActionParam stored on the task.
                var profile = _actionType == ActionTypeTaskTab.Setting ? MainWindowViewModel.GlobalMcProfileList.FirstOrDefault(p => p.ProfileId == profileId) : taskVm.SelectedTask.Value.McActionParam;

                if (profile != null)
                {
                    CaCertificateFilePath.Value = profile.CaCertificateFile;
                    DeviceCertificateFilePath.Value = profile.DeviceCertificateFile;
                    DaysRemaining.Value = profile.DaysRemaining;
                    SpecificTime.Value = McScheduleParser.ToTaskVmFrequency(profile);
                    StartTime.Value = McScheduleParser.ToTaskVmTimeStamp(profile);
                    var orderPage = _actionType == ActionTypeTaskTab.Setting
                            ? Resources.TaskSettingPage_Title : Resources.Common_Text_Detail_Mess;
                    return orderPage + " " + profile.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The Consumables heading is added when either consumable flag is set, followed by the
        /// specific entries. For example, meter true and replace false yields Consumables, then
        /// Remaining.
        /// </summary>
        private void LogItemsListAdd(ConfigurationSectionDeviceLogProfile profile)
        {
            ItemsListAdd(LogItemsList, profile.LogitemStatus, Resources.LogFileTabItem_CheckBox_Status);
            ItemsListAdd(LogItemsList, profile.LogitemConsumableMeter || profile.LogitemConsumableReplace,
                Resources.LogFileTabItem_CheckBox_Consumables);
            ItemsListAdd(LogItemsList, profile.LogitemConsumableMeter, Resources.LogFileTabItem_CheckBox_Remaining);
            ItemsListAdd(LogItemsList, profile.LogitemConsumableReplace, Resources.LogFileTabItem_CheckBox_Replace);
            ItemsListAdd(LogItemsList, profile.LogitemJamCount, Resources.LogFileTabItem_CheckBox_JamCount);
            ItemsListAdd(LogItemsList, profile.LogitemErrorHistories, Resources.LogFileTabItem_CheckBox_ErrorHistory);
        }

        /// <summary>
        /// Appends one ScheduleInfo per schedule, in stored order. The caller clears FrequencyList
        /// first.
        /// </summary>
        private void FrequencyListAdd(ConfigurationSectionDeviceLogProfile profile)
        {
            if (profile.SectionDeviceLogSchedule.Count > 0)
            {
                foreach (var deviceLogSchedule in profile.SectionDeviceLogSchedule)
                {
                    var scheduleInfo = new ScheduleInfo(deviceLogSchedule);
                    FrequencyList.Add(scheduleInfo);
                }
            }
        }

        /// <summary>
        /// Appends one label per enabled status flag, in this fixed order. The caller clears
        /// InformationList first.
        /// </summary>
        private void InformationListAdd(ConfigurationSectionDeviceStatusProfile profile)
        {
            ItemsListAdd(InformationList, profile.StatusTonerInkLow,
                Resources.SendDeviceStatusSettingDlg_CheckBox_TonerInkLow);
            ItemsListAdd(InformationList, profile.StatusReplaceTonerInk,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceTonerInk);
            ItemsListAdd(InformationList, profile.StatusReplaceDrum,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceDrum);
            ItemsListAdd(InformationList, profile.StatusConsumableWarningsUserRepairable,
                Resources.SendDeviceStatusSettingDlg_CheckBox_UserWarning);
            ItemsListAdd(InformationList, profile.StatusConsumableErrorsUserRepairable,
                Resources.SendDeviceStatusSettingDlg_CheckBox_UserError);
            ItemsListAdd(InformationList, profile.StatusConsumableWarningsRequiresServiceEngineer,
                Resources.SendDeviceStatusSettingDlg_CheckBox_EngineerWarning);
            ItemsListAdd(InformationList, profile.StatusConsumableErrorsRequiresServiceEngineer,
                Resources.SendDeviceStatusSettingDlg_CheckBox_EngineerError);
            ItemsListAdd(InformationList, profile.StatusCoverOpen,
                Resources.SendDeviceStatusSettingDlg_CheckBox_CoverOpen);
            ItemsListAdd(InformationList, profile.StatusPaperJam,
                Resources.SendDeviceStatusSettingDlg_CheckBox_Jam);
            ItemsListAdd(InformationList, profile.StatusMemoryErrors,
                Resources.SendDeviceStatusSettingDlg_CheckBox_MemoryError);
            ItemsListAdd(InformationList, profile.StatusPaperInputErrors,
                Resources.SendDeviceStatusSettingDlg_CheckBox_InputError);
            ItemsListAdd(InformationList, profile.StatusPaperOutputErrors,
                Resources.SendDeviceStatusSettingDlg_CheckBox_OutputError);
            ItemsListAdd(InformationList, profile.StatusInstallationErrors,
                Resources.SendDeviceStatusSettingDlg_CheckBox_InstallError);
            ItemsListAdd(InformationList, profile.StatusHardwareErrors,
                Resources.SendDeviceStatusSettingDlg_CheckBox_HardwareError);
            ItemsListAdd(InformationList, profile.StatusMiscErrors,
                Resources.SendDeviceStatusSettingDlg_CheckBox_MiscellError);
            ItemsListAdd(InformationList, profile.StatusBeltNearEnd,
                Resources.SendDeviceStatusSettingDlg_CheckBox_BeltEnd);
            ItemsListAdd(InformationList, profile.StatusReplaceBelt,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceBelt);
            ItemsListAdd(InformationList, profile.StatusWasteboxNearEnd,
                Resources.SendDeviceStatusSettingDlg_CheckBox_WasteTonerTank);
            ItemsListAdd(InformationList, profile.StatusreplaceWastebox,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceWaste);
            ItemsListAdd(InformationList, profile.StatusReplaceFuser,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceFuser);
            ItemsListAdd(InformationList, profile.StatusReplaceLaser,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceLaser);
            ItemsListAdd(InformationList, profile.StatusReplacePfkit,
                Resources.SendDeviceStatusSettingDlg_CheckBox_ReplacePf);
            ItemsListAdd(InformationList, profile.SettingSendMailResolved,
                Resources.SendDeviceStatusSettingDlg_CheckBox_SendMail);
        }

        /// <summary>
        /// Adds the label only when its flag is true. A false flag leaves the list unchanged.
        /// </summary>
        private void ItemsListAdd(ReactiveCollection<string> list, bool status, string errorMsg)
        {
            if (status)
            {
                list.Add(errorMsg);
            }
        }

        /// <summary>
        /// Returned devices are appended to the end of the target list in removal order, not at
        /// their original positions. DeleteList is then cleared, so a second call adds nothing.
        /// </summary>
        private void RestoreDevice()
        {
            foreach (var dev in DeleteList)
            {
                TaskVm.Value.TargetDevices.Add(dev);
            }

            DeleteList.Clear();
        }
    }
}
