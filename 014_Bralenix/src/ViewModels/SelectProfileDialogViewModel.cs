/*
 * Drives a dialog where the user picks profiles of one application setting type. Profiles come
 * from a configuration section, or from the global device master settings list for that type. The
 * list is merged in place by UpdateProfileList on creation, after an edit and whenever a
 * successful settings update is published on the UI dispatcher. An edit goes through the
 * application settings dialog on a deep copy, then is applied through the two callbacks before the
 * list is rebuilt. After closing, the caller reads GetResult and should call DisposeIObservable to
 * end the update subscription.
 */
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Result;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    public class SelectProfileDialogViewModel : ViewModel
    {
        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<SelectionMode> SelectMode { get; }

        public ReactiveCollection<ProfileItemViewModel> Profiles { get; } = new ReactiveCollection<ProfileItemViewModel>();

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public ReactiveCommand EditProfileCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Set only by OkCommand, so closing through Cancel or closeAction alone makes GetResult
        /// report false.
        /// </summary>
        private bool _isAccept = false;

        /// <summary>
        /// Replaced after an accepted edit and after each successful reload, so GetResult returns
        /// the latest configuration, not the one passed in.
        /// </summary>
        private Umbrella.Common.Data.ConfigurationControl.ConfigurationControl _config;

        private IObservable<(CallbackResult Result, bool IsConnect)> UpdateSettingObservable { get; }
        private IDisposable UpdateSettingSubscribe { get; }

        public SelectProfileDialogViewModel(MainWindowService service, ApplicationSettingType applicationSettingType,
            Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, List<string> existProfiles, ObservableCollection<DeviceDataVm> allDeviceList,
            Func<Umbrella.Common.Data.ConfigurationControl.ConfigurationControl, Task> settingChangeAction, Action<List<Umbrella.Common.Data.AutoProvisioning.DeviceMasterSettingsProfile>> dmsSettingChangeAction, 
            Action closeAction, Func<bool> needBackToTaskPage = null)
        {
            _config = config;
            // Device master settings allow one selection; every other type allows several.
            SelectMode = new ReactiveProperty<SelectionMode>(applicationSettingType == ApplicationSettingType.DeviceMasterSettings ? SelectionMode.Single : SelectionMode.Multiple);
            UpdateProfileList(applicationSettingType, _config, existProfiles);
            // Cancel closes without touching _isAccept.
            CancelCommand.Subscribe(closeAction);
            OkCommand.Subscribe(_ =>
            {
                // Set before closeAction runs, so it is already true by the time the close
                // happens.
                _isAccept = true;
                closeAction.Invoke();
            });
            // The settings dialog gets a deep copy, so the dialog's own _config stays unchanged
            // when the user does not save (isEdit false). The fourth tuple element is discarded.
            EditProfileCommand.Subscribe(async (_) =>
            {
                (bool isEdit, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl newConfig, List<Umbrella.Common.Data.AutoProvisioning.DeviceMasterSettingsProfile> newDmsSetting, _) =
                    service.ShowApplicationSettings(_config.DeepCopy(), MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList, applicationSettingType, allDeviceList);
                if (isEdit)
                {
                    // The waiting dialog stays open until closeSubj emits. That happens only after
                    // the new settings are applied and the list is rebuilt; it is not opened after
                    // that.
                    Subject<bool> closeSubj = new Subject<bool>();
                    bool isDone = false;
                    // Posted through a background task onto the dispatcher, so this handler goes
                    // on to apply the settings without waiting for the dialog call; isDone is read
                    // inside so the dialog is skipped if the work already finished.
                    _ = Task.Run(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (!isDone) service.ShowWaitingDialog(closeSubj);
                        });
                    });
                    // Assigned before the await, so anything reading GetResult or _config during
                    // the apply already sees the new configuration.
                    _config = newConfig;
                    await settingChangeAction.Invoke(newConfig);
                    dmsSettingChangeAction.Invoke(newDmsSetting);
                    UpdateProfileList(applicationSettingType, _config, existProfiles);
                    isDone = true;
                    closeSubj.OnNext(true);
                }

                // Checked whether or not anything was edited; when it returns true the dialog
                // closes with _isAccept left as it was.
                if (needBackToTaskPage?.Invoke() == true)
                {
                    closeAction.Invoke();
                }
            });

            UpdateSettingObservable = DbModule.Current.UpdateApplicationSettingObservable;
            // ObserveOn the dispatcher, because the handler changes Profiles and bound properties
            // that belong to the UI thread.
            UpdateSettingSubscribe = this.UpdateSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(x =>
            {
                if (x.Result != CallbackResult.Success)
                {
                    // 失敗の場合は画面に影響を与えない
                    return;
                }
                // Reloads the configuration with the current _config passed in; if loading fails,
                // the current configuration is kept and the list is still rebuilt from it.
                ConfigurationFileLoader configLoader = new ConfigurationFileLoader();
                (Umbrella.Common.Data.ConfigurationControl.ConfigurationControl resConfig, bool isSuccess, string error) =
                    configLoader.LoadDefaultConfigurationControl(null, "", _config);
                if (isSuccess)
                {
                    _config = resConfig;
                }

                // The task is started here and its result is taken synchronously with
                // GetAwaiter().GetResult() two lines down, blocking the dispatcher until the list
                // arrives.
                var dmsProfileListAsync = PlatformAccess.Instance.GetDeviceMasterSettingsProfileListAsync().ConfigureAwait(true);
                settingChangeAction.Invoke(_config);
                dmsSettingChangeAction.Invoke(dmsProfileListAsync.GetAwaiter().GetResult());
                UpdateProfileList(applicationSettingType, _config, existProfiles);
            });
        }

        /// <summary>
        /// Ends the settings-update subscription first, then disposes the view model itself.
        /// </summary>
        public void DisposeIObservable()
        {
            UpdateSettingSubscribe?.Dispose();
            Dispose();
        }

        /// <summary>
        /// Merges by Id instead of clearing, so surviving items keep their selection. Example:
        /// Profiles {A, B}, section {B, C}: B gets the new name, C is added unselected, A is
        /// removed. For a type not in the switch the list is untouched.
        /// </summary>
        public void UpdateProfileList(ApplicationSettingType applicationSettingType, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config, List<string> existProfiles)
        {
            // Default title for types the switch does not handle.
            var title = Bralenix.Properties.Resources.Common_Task_Log;
            switch (applicationSettingType)
            {
                case ApplicationSettingType.SendDeviceLog:
                    title = Bralenix.Properties.Resources.Common_Task_Log;
                    config.SectionDeviceLogProfile.ForEach((profile) =>
                    {
                        if (Profiles.Any(n => n.Id == profile.Id))
                        {
                            Profiles.First(n => n.Id == profile.Id).Name.Value = profile.Name;
                        }
                        else
                        {
                            Profiles.Add(new ProfileItemViewModel(profile.Name, profile.Id, false));
                        }
                    });
                    // ToList takes a snapshot first; removing from Profiles while the Where query
                    // still enumerates it would throw.
                    Profiles.Where(n => config.SectionDeviceLogProfile.All(m => m.Id != n.Id)).ToList().ForEach((n) =>
                    {
                        Profiles.Remove(n);
                    });
                    break;
                case ApplicationSettingType.SendDeviceStatus:
                    title = Bralenix.Properties.Resources.Common_Task_Notification;
                    config.SectionDeviceStatusProfile.ForEach((profile) =>
                    {
                        if (Profiles.Any(n => n.Id == profile.Id))
                        {
                            Profiles.First(n => n.Id == profile.Id).Name.Value = profile.Name;
                        }
                        else
                        {
                            Profiles.Add(new ProfileItemViewModel(profile.Name, profile.Id, false));
                        }
                    });
                    Profiles.Where(n => config.SectionDeviceStatusProfile.All(m => m.Id != n.Id)).ToList().ForEach((n) =>
                    {
                        Profiles.Remove(n);
                    });
                    break;
                case ApplicationSettingType.DeviceMasterSettings:
                    title = Bralenix.Properties.Resources.Common_Task_MasterSettings;
                    // This branch ignores the config argument and keys items on ProfileId from the
                    // global list.
                    MainWindowViewModel.GlobalDmsProfileList.ForEach((profile) =>
                    {
                        if (Profiles.Any(n => n.Id == profile.ProfileId))
                        {
                            Profiles.First(n => n.Id == profile.ProfileId).Name.Value = profile.Name;
                        }
                        else
                        {
                            Profiles.Add(new ProfileItemViewModel(profile.Name, profile.ProfileId, false));
                        }
                    });
                    Profiles.Where(n => MainWindowViewModel.GlobalDmsProfileList.All(m => m.ProfileId != n.Id)).ToList().ForEach((n) =>
                    {
                        Profiles.Remove(n);
                    });
                    break;
                default:
                    break;
            }
            Title.Value = title;
            Message.Value = Resources.Common_Label_Profile;
            // Recomputed for every item on each call: an item is disabled exactly when its Id is
            // in existProfiles, e.g. existProfiles {"p1"} disables p1 and re-enables any other
            // item.
            Profiles.ToList().ForEach(n => n.IsEnable.Value = !existProfiles.Contains(n.Id));
        }

        public (bool IsAccept, List<ProfileItemViewModel> selaectedList, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config) GetResult()
        {
            // IsSelect holds a nullable bool; GetValueOrDefault counts null as not selected.
            return (_isAccept, Profiles.Where(n => n.IsSelect.Value.GetValueOrDefault()).ToList(), _config);
        }
    }
}
