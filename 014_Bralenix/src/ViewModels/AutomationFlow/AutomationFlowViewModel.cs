/*
 * Drives the dialog that edits one auto-configuration profile. Eight per-task child view models,
 * one per tab, are each given the profile's scenario entry for their action type. Accept closes
 * the window only after every child passes validation. GetResult, read after the window closes,
 * then either rebuilds the profile's scenario list from the children or restores hidden-tab data.
 * While the dialog is open, setting-update notifications reload the configuration and the profile
 * list and refill each tab, or set a flag that makes CloseWindow cancel. DisposeIObservable
 * releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using DeviceActionScenarioData = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using ApplicationSetting = Umbrella.Common.Data.ConfigurationControl.ConfigurationControl;

namespace Bralenix.ViewModels.AutomationFlow
{
    /// <summary>
    /// Static state shared across view models; its fields are written from the read-permission
    /// subscription set up in the AutomationFlowViewModel constructor.
    /// </summary>
    public static class Af
    {
        /// <summary>
        /// Holds the last isEnabled value received from the database module's CanReadSubject,
        /// already marshalled to the UI dispatcher.
        /// </summary>
        public static bool IsCanRead;
        /// <summary>
        /// Receives true on every CanReadSubject emission, whatever its isEnabled value, so
        /// subscribers are told to close on each permission change.
        /// </summary>
        public static System.Reactive.Subjects.Subject<bool> CloseSubject = new();
        public static System.Reactive.Subjects.Subject<ConfigurationControl> SettingsSubject = new();
    }
    public class AutomationFlowViewModel : ViewModel
    {
        #region Attribute

        /// <summary>
        /// Set true only by a successful Accept and false by Cancel; GetResult uses it to choose
        /// between rebuilding the profile and restoring hidden data.
        /// </summary>
        private bool _isAccept;
        /// <summary>
        /// The profile passed in by the caller; its scenario list is read and mutated in place, and
        /// the same instance is returned by GetResult.
        /// </summary>
        private readonly AutoConfigurationProfile _profile;
        /// <summary>
        /// Becomes true when a refresh finds the profile missing from the fetched list; CloseWindow
        /// and IsUpdate report it to the child view models.
        /// </summary>
        private bool _needBackToTaskPage;

        #endregion

        #region ViewModel for each tab.

        public ReactiveProperty<DevicePasswordViewModel> DevicePasswordVm { get; }
        public ReactiveProperty<UpdateFirmwareViewModel> UpdateFirmwareVm { get; }
        public ReactiveProperty<ActivateSolutionsViewModel> ActivateSolutionsVm { get; }
        public ReactiveProperty<SendFilesViewModel> SendFilesVm { get; }
        public ReactiveProperty<SendCustomUiFilesViewModel> SendCustomUiFilesVm { get; }
        public ReactiveProperty<BrotherOnlineRegistrationViewModel> BrotherOnlineRegistrationVm { get; }
        public ReactiveProperty<ApplyProfilesViewModel> ApplyProfilesVm { get; }
        public ReactiveProperty<AddToGroupViewModel> AddToGroupVm { get; }

        #endregion

        /// <summary>
        /// Stream of setting-update callbacks taken from the database module; each item pairs a
        /// result code with a flag.
        /// </summary>
        private IObservable<(CallbackResult result, bool needBackToTaskPage)> UpdateTaskSettingObservable { get; }
        private IDisposable UpdateTaskSettingSubscribe { get; }
        /// <summary>
        /// Subscription to the read-permission stream; it must be disposed by DisposeIObservable,
        /// or Af keeps getting updates after the dialog is gone.
        /// </summary>
        public IDisposable CanRead { get; set; }

        #region Models
        public ReactiveProperty<int> SelectedTab { get; } = new ReactiveProperty<int>(0);

        public ReactiveCommand AcceptCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        #endregion

        public AutomationFlowViewModel(ApplicationSetting settings,
            MainWindowService mainService, ObservableCollection<DeviceDataVm> allDeviceList,
            Func<ConfigurationControl, System.Threading.Tasks.Task> settingChangeAction,
            Action<List<DeviceMasterSettingsProfile>> dmsSettingChangeAction,
            Func<string, MessageDialogViewModel.MessageType, bool?> showMessage,
            AutoConfigurationProfile profile, AutomationFlowService afService, Window afWindow, bool isEdit, bool borVisibility, bool ufVisibility)
        {
            // Copy of the device list taken under the shared read lock. AddToGroupVm gets this
            // snapshot, while SendFilesVm and ApplyProfilesVm get the live collection.
            List<DeviceDataVm> allDeviceListBackup;
            using (MainWindowViewModel.DeviceListLock.Read())
            {
                allDeviceListBackup = allDeviceList.ToList();
            }

            _profile = profile;
            // Local copy so the refresh handler below can reassign it; the closure captures this
            // variable, not the parameter.
            var brotherOnlineRegistrationVisibility = borVisibility;

            #region ViewModel for each task.

            // GetScenarioDate returns null when the profile has no entry of this type, so each
            // child constructor can receive null.
            var scenarioDateForUf = GetScenarioDate(DeviceActionScenarioData.ActionType.FirmwareUpdate);
            UpdateFirmwareVm = new ReactiveProperty<UpdateFirmwareViewModel>(new UpdateFirmwareViewModel(scenarioDateForUf, settings.SectionOperationMode.AdvancedModeEnable, afWindow, ufVisibility));

            var scenarioDateForDp = GetScenarioDate(DeviceActionScenarioData.ActionType.DevicePasswordChange);
            DevicePasswordVm = new ReactiveProperty<DevicePasswordViewModel>(new DevicePasswordViewModel(scenarioDateForDp));

            var scenarioDataForAs = GetScenarioDate(DeviceActionScenarioData.ActionType.AddSolutionsActivateTask);
            ActivateSolutionsVm = new ReactiveProperty<ActivateSolutionsViewModel>(new ActivateSolutionsViewModel(scenarioDataForAs, afWindow));

            var scenarioDateForSf = GetScenarioDate(DeviceActionScenarioData.ActionType.StoreFileTask);
            // CloseWindow is passed in so this child can trigger a cancel when the profile has
            // been flagged as gone.
            SendFilesVm = new ReactiveProperty<SendFilesViewModel>(
                new SendFilesViewModel(scenarioDateForSf, afService, mainService,
                    allDeviceList, settings, settingChangeAction, dmsSettingChangeAction, showMessage,
                    CloseWindow));

            var scenarioDateForScUiF = GetScenarioDate(DeviceActionScenarioData.ActionType.CustomUiFileTask);
            SendCustomUiFilesVm =
                new ReactiveProperty<SendCustomUiFilesViewModel>(new SendCustomUiFilesViewModel(scenarioDateForScUiF, afWindow, settings));

            var scenarioDateForBor = GetScenarioDate(DeviceActionScenarioData.ActionType.OnlineRegistration);
            BrotherOnlineRegistrationVm =
                new ReactiveProperty<BrotherOnlineRegistrationViewModel>(new BrotherOnlineRegistrationViewModel(scenarioDateForBor, brotherOnlineRegistrationVisibility, settings));

            var scenarioDateForAp = GetScenarioDate(DeviceActionScenarioData.ActionType.ApplyAutoConfigurationProfileTask);
            // Gets both CloseWindow and IsUpdate, letting the child query the go-back flag before
            // it decides to close.
            ApplyProfilesVm = new ReactiveProperty<ApplyProfilesViewModel>(new ApplyProfilesViewModel(scenarioDateForAp,
                mainService, afWindow, settings, allDeviceList, settingChangeAction,
                dmsSettingChangeAction, CloseWindow, IsUpdate));

            // The same lookup as GetScenarioDate, written out inline for the group-assignment
            // task.
            var scenarioDateForSg = profile.DeviceActionScenarioDataList.FirstOrDefault(x =>
                x.ActionTypeMainId == DeviceActionScenarioData.ActionType.AddDevicesTargetedGroupTask);

            AddToGroupVm = new ReactiveProperty<AddToGroupViewModel>(new AddToGroupViewModel(scenarioDateForSg,
                settings, allDeviceListBackup, settingChangeAction));

            // Observed on the UI dispatcher so the static flag and the close signal are raised on
            // the UI thread.
            CanRead =
                Bralenix.Models.DbModule.Current.CanReadSubject.ObserveOn(Application.Current.Dispatcher)
                    .Subscribe(canRead => {
                        Af.IsCanRead = canRead.isEnabled;
                        Af.CloseSubject.OnNext(true);
                    });
            #endregion

            // Validation runs every child's check, not only the first failure, so the user sees
            // all problems in one message.
            AcceptCommand.Subscribe(_ =>
            {
                #region validate setting

                // check settings.
                (bool result, string errorMessage) = CheckSettings();

                // if all setting is OK, accept and close the window.
                if (result)
                {
                    // Set before Close, because GetResult is read after the window has closed and
                    // must see the accepted state.
                    _isAccept = true;
                    afWindow.Close();
                    return;
                }

                // if there is problem, show messagebox.
                showMessage($"{errorMessage}{Environment.NewLine}", MessageDialogViewModel.MessageType.Error);

                #endregion
            });

            #region Event

            // for close or cancel window.
            CancelCommand.Subscribe(_ =>
            {
                // Cancel and window-close both lead here; GetResult then takes the restore path
                // instead of rebuilding.
                _isAccept = false;
                afWindow.Close();
            });

            #endregion Event
            // Reacts to application-setting updates while the dialog is open; results other than
            // Success are ignored.
            UpdateTaskSettingObservable = Bralenix.Models.DbModule.Current.UpdateApplicationSettingObservable;
            UpdateTaskSettingSubscribe = UpdateTaskSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(async x =>
            {
                // Only successful updates trigger a reload of the configuration and the profile
                // list.
                if (x.result == CallbackResult.Success)
                {
                    (ConfigurationControl config, bool isSuccess, string errorMessage) loadResult =
                        new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, "", settings, null);
                    // When loading fails, the previous settings and visibility stay in use for the
                    // LoadData calls below.
                    if (loadResult.isSuccess)
                    {
                        // Reassigning the captured parameter means later refreshes and the
                        // LoadData calls in this pass use the reloaded configuration.
                        settings = loadResult.config;
                        brotherOnlineRegistrationVisibility =
                            ConfigurationControlHelper.IsAdvanceMode(settings);
                    }

                    // The profile list is fetched again so the open tabs can be compared against
                    // what is currently stored.
                    var result = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(null);

                    // In edit mode, a profile id that no longer appears in the fetched list only
                    // raises the flag; tab data is left untouched.
                    if (isEdit &&
                        result.All(i => i.ProfileId != (this._profile?.ProfileId)))
                    {
                        this._needBackToTaskPage = true;

                    }
                    else
                    {
                        // Outside edit mode, or when the id is still present, the matching stored
                        // profile is looked up by id.
                        var backupProfile = result.FirstOrDefault(i => i.ProfileId == (this._profile.ProfileId));
                        if (backupProfile != null)
                        {
                            // Replacing the scenario list first makes every GetScenarioDate call
                            // below read the stored data, not the dialog's earlier copy.
                            this._profile.DeviceActionScenarioDataList = backupProfile.DeviceActionScenarioDataList;
                            DevicePasswordVm.Value.LoadData(
                            GetScenarioDate(
                                DeviceActionScenarioData.ActionType.DevicePasswordChange));

                            var scenarioDateForUf =
                                GetScenarioDate(DeviceActionScenarioData.ActionType.FirmwareUpdate);
                            // ufVisibility is recalculated only when a firmware entry exists; a
                            // missing entry keeps the value from the previous pass.
                            if (scenarioDateForUf != null)
                            {
                                var firmwareUpdateActionParameter = JsonUtil.Deserialize<ActionParameter>(scenarioDateForUf.ActionParameter);
                                if(firmwareUpdateActionParameter?.AutoConfigurationTask?.FirmwareUpdate?.FilePathList != null)
                                {
                                    // True when the stored firmware task lists at least one file
                                    // path, for example one path gives true and an empty list
                                    // gives false.
                                    ufVisibility = firmwareUpdateActionParameter.AutoConfigurationTask.FirmwareUpdate.FilePathList.Any();
                                }
                            }
                            UpdateFirmwareVm.Value.LoadData(scenarioDateForUf,
                                settings.SectionOperationMode.AdvancedModeEnable, ufVisibility);

                            SendFilesVm.Value.LoadData(
                            GetScenarioDate(
                                DeviceActionScenarioData.ActionType.StoreFileTask), settings, showMessage);

                            ActivateSolutionsVm.Value.LoadData(
                            GetScenarioDate(
                                DeviceActionScenarioData.ActionType.AddSolutionsActivateTask));

                            var scenarioDateForScUiF =
                            GetScenarioDate(
                                DeviceActionScenarioData.ActionType.CustomUiFileTask);
                            SendCustomUiFilesVm.Value.LoadData(scenarioDateForScUiF, settings);

                            var scenarioDateForBor =
                                GetScenarioDate(
                                    DeviceActionScenarioData.ActionType.OnlineRegistration);
                            // This overrides the advanced-mode value from the config reload: the
                            // tab is shown only when its scenario entry exists and is Active.
                            brotherOnlineRegistrationVisibility =
                                scenarioDateForBor != null && scenarioDateForBor.Active;
                            BrotherOnlineRegistrationVm.Value.LoadData(
                                scenarioDateForBor,
                                brotherOnlineRegistrationVisibility,
                                settings);

                            ApplyProfilesVm.Value.LoadData(
                                GetScenarioDate(
                                    DeviceActionScenarioData.ActionType.ApplyAutoConfigurationProfileTask), settings);

                            AddToGroupVm.Value.LoadData(GetScenarioDate(DeviceActionScenarioData.ActionType.AddDevicesTargetedGroupTask), settings, allDeviceListBackup);
                        }
                        else
                        {
                            // No stored profile with this id was found, so the dialog is flagged
                            // to go back instead of refreshing its tabs.
                            this._needBackToTaskPage = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// call this function to dispose IObservable.
        /// </summary>
        public void DisposeIObservable()
        {
            // Child subscriptions are disposed before this view model's own subscriptions and its
            // base Dispose.
            UpdateFirmwareVm.Value.SettingChange.Dispose();
            SendFilesVm.Value.DisposeIObservable();
            BrotherOnlineRegistrationVm.Value.SettingChange.Dispose();
            ApplyProfilesVm.Value.SettingChange.Dispose();
            AddToGroupVm.Value.SettingChange.Dispose();
            CanRead.Dispose();
            // Stops refresh callbacks from reaching child view models that were disposed above.
            UpdateTaskSettingSubscribe?.Dispose();
            Dispose();
        }

        /// <summary>
        /// Does nothing unless the go-back flag is set; otherwise it runs Cancel, which clears the
        /// accept state and closes the window.
        /// </summary>
        public void CloseWindow()
        {
            if (this._needBackToTaskPage)
            {
                CancelCommand.Execute();
                return;
            }
        }

        /// <summary>
        /// Reports the go-back flag to ApplyProfilesVm, which receives this method as a delegate.
        /// </summary>
        public bool IsUpdate()
        {
            return this._needBackToTaskPage;
        }

        /// <summary>
        /// Returns the first entry of the given type, or null when the profile has none; later
        /// duplicates of a type are never returned.
        /// </summary>
        private DeviceActionScenarioData GetScenarioDate(DeviceActionScenarioData.ActionType type)
        {
            return _profile.DeviceActionScenarioDataList.FirstOrDefault(x => x.ActionTypeMainId == type);
        }

        /// <summary>
        /// Replaces an existing entry in place and never appends one. When the lookup finds
        /// nothing, IndexOf(null) normally gives -1 and the list stays as it was.
        /// </summary>
        private void UpdateScenarioDate(DeviceActionScenarioData.ActionType type, DeviceActionScenarioData scenarioDate)
        {
            var oldkey = this.GetScenarioDate(type);
            var oldkeyIndex = _profile.DeviceActionScenarioDataList.IndexOf(oldkey);
            if (oldkeyIndex != -1)
            {
                _profile.DeviceActionScenarioDataList[oldkeyIndex] = scenarioDate;
            }
        }

        /// <summary>
        /// need back to default data when the hidden won't be edit.
        /// </summary>
        public void RecoverDefaultDataWhenHidden()
        {
            // A firmware tab whose advanced part is hidden has its entry overwritten with the
            // child's current setting.
            if (!UpdateFirmwareVm.Value.IsAdvanceVisibility.Value)
            {
                UpdateScenarioDate(DeviceActionScenarioData.ActionType.FirmwareUpdate, UpdateFirmwareVm.Value.GetSetting<DeviceActionScenarioData>());
            }

            // The online-registration entry is written back the same way when its tab is
            // collapsed.
            if (BrotherOnlineRegistrationVm.Value.Visibility.Value == Visibility.Collapsed)
            {
                UpdateScenarioDate(DeviceActionScenarioData.ActionType.OnlineRegistration, BrotherOnlineRegistrationVm.Value.GetSetting<DeviceActionScenarioData>());
            }
        }

        /// <summary>
        /// get result.
        /// </summary>
        public (bool result, AutoConfigurationProfile profile) GetResult()
        {
            // On accept the list is cleared and rebuilt with exactly eight entries, one per tab,
            // in tab order, whatever it held before.
            if (_isAccept)
            {
                _profile.DeviceActionScenarioDataList.Clear();
                _profile.DeviceActionScenarioDataList.Add(DevicePasswordVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(UpdateFirmwareVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(ActivateSolutionsVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(SendFilesVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(SendCustomUiFilesVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(BrotherOnlineRegistrationVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(ApplyProfilesVm.Value.GetSetting<DeviceActionScenarioData>());
                _profile.DeviceActionScenarioDataList.Add(AddToGroupVm.Value.GetSetting<DeviceActionScenarioData>());
            }
            else
            {
                // On cancel only the hidden tabs' entries are rewritten; all other entries keep
                // the values last loaded into the profile.
                RecoverDefaultDataWhenHidden();
            }

            // Returns the same profile instance that was passed in, now changed in place.
            return (_isAccept, _profile);
        }

        private (bool result, string errorMessage) CheckSettings()
        {
            // All eight checks are evaluated eagerly while the list is built, so each child runs
            // its validation even after an earlier one fails.
            var allResult = new List<(bool result, string errorMessage)>
            {
                DevicePasswordVm.Value.CheckSetting(),
                UpdateFirmwareVm.Value.CheckSetting(),
                ActivateSolutionsVm.Value.CheckSetting(),
                SendFilesVm.Value.CheckSetting(),
                SendCustomUiFilesVm.Value.CheckSetting(),
                BrotherOnlineRegistrationVm.Value.CheckSetting(),
                ApplyProfilesVm.Value.CheckSetting(),
                AddToGroupVm.Value.CheckSetting()
            };

            // The result is valid only if every check passes; empty messages are dropped and the
            // rest are joined with a blank line, so failures "A" and "B" give "A", two newlines,
            // then "B".
            return (allResult.All(e => e.result), string.Join(Environment.NewLine + Environment.NewLine,
                allResult.Select(x => x.errorMessage).Where(x => x.Length > 0)));
        }
    }
}
