using Livet;
using SettingFileCreaterResultEnum = MassDeploymentTool.Models.SettingFileCreaterResult.ResultType;
using MassDeploymentTool.Models;
using MassDeploymentTool.Models.LanguageTest;
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Microsoft.VisualStudio.Threading;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using UmbrellaUIModules.Common.Services;

namespace MassDeploymentTool.ViewModels
{
    /// <summary>
    /// Viewmodel of Main.
    /// </summary>
    public class MainViewModel : ViewModel
    {
        private readonly Action<SettingProfileDispObj> OnAddedDevice = null;

        /// <summary>
        /// Gets hold of mode list.
        /// </summary>
        public ReadOnlyReactiveCollection<IMode> ModeList { get; }

        /// <summary>
        /// Gets hold of selected mode.
        /// </summary>
        public ReactiveProperty<IMode> SelectedMode { get; } = new ReactiveProperty<IMode>();

        /// <summary>
        /// Gets hold of Is CheckAll device.
        /// </summary>
        public ReactiveProperty<bool?> IsCheckAll { get; } = new ReactiveProperty<bool?>(false);

        /// <summary>
        /// Gets hold of IsPasswordVisible.
        /// </summary>
        public ReactiveProperty<bool> IsPasswordVisible { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Gets hold of setting profile display object collection.
        /// </summary>
        public SettingProfileDispObjectCollection SettingProfileDispObjCollection { get; } = new SettingProfileDispObjectCollection();

        /// <summary>
        /// Gets hold of SetFile command.
        /// </summary>
        public ReactiveCommand SetFileCommand { get; }

        /// <summary>
        /// Gets hold of RemoveDevice command.
        /// </summary>
        public ReactiveCommand RemoveDeviceCommand { get; }

        /// <summary>
        /// Gets hold of InputPassword command.
        /// </summary>
        public ReactiveCommand InputPasswordCommand { get; }

        /// <summary>
        /// Gets hold of CanInputPassword command.
        /// </summary>
        public ReactiveProperty<bool> CanInputPasswordCommand { get; }

        /// <summary>
        /// Gets hold of AddDevice command.
        /// </summary>
        public ReactiveCommand AddDeviceCommand { get; }

        /// <summary>
        /// Gets hold of OpenApplicationSettings command.
        /// </summary>
        public ReactiveCommand OpenApplicationSettingsCommand { get; }

        /// <summary>
        /// Gets hold of LoadProfiles command.
        /// </summary>
        public ReactiveCommand LoadProfilesCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Gets hold of SaveProfiles command.
        /// </summary>
        public ReactiveCommand<bool> SaveProfilesCommand { get; }

        /// <summary>
        /// Gets hold of OpenSettingFileEditor command.
        /// </summary>
        public ReactiveCommand OpenSettingFileEditorCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Gets hold of ApplySetting command.
        /// </summary>
        public ReactiveCommand ApplySettingCommand { get; }

        /// <summary>
        /// Gets hold of CanApplySetting command.
        /// </summary>
        public ReactiveProperty<bool> CanApplySettingCommand { get; }

        /// <summary>
        /// Gets hold of IsNowRenewingSettingProfileDispList.
        /// </summary>
        public ReactiveProperty<bool> IsNowRenewingSettingProfileDispList { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Gets hold of IsBRAdminDependency.
        /// </summary>
        public ReactiveProperty<bool> IsBRAdminDependency { get; } = new ReactiveProperty<bool>(Settings.Default.IsNextBRAdminDependency ?? false);

        /// <summary>
        /// Gets a value indicating whether IsBRAdminServiceActive.
        /// </summary>
        public static bool IsBRAdminServiceActive { get => ApplicationService.Instance.IsBrAdminServiceActive; }

        /// <summary>
        /// Gets hold of RenewSettingProfileDispList.
        /// </summary>
        public ReactiveCommand RenewSettingProfileDispList { get; }

        /// <summary>
        /// Gets hold of DeviceItemVisibilities.
        /// </summary>
        public DeviceItemVisibilitiesViewModel DeviceItemVisibilities { get; } = new DeviceItemVisibilitiesViewModel();

        /// <summary>
        /// Gets hold of the ViewModel of FieldOfBackupSettings.
        /// </summary>
        public FieldOfBackupSettingsViewModel FieldOfBackupSettingsVM { get; }

        /// <summary>
        /// Gets hold of the ViewModel of FieldOfSolutionLicenseManagement.
        /// </summary>
        public FieldOfSolutionLicenseManagementViewModel FieldOfSolutionLicenseManagementVM { get; }

        /// <summary>
        /// Gets hold of the ViewModel of FieldOfPasswordSettings.
        /// </summary>
        public FieldOfPasswordSettingsViewModel FieldOfPasswordSettingsVM { get; }

        /// <summary>
        /// Gets hold of the ViewModel of FieldOfCryptPjlActivation.
        /// </summary>
        public FieldOfCryptPjlActivationViewModel FieldOfCryptPjlActivationVM { get; }

        /// <summary>
        /// Gets hold of the ViewModel of FieldOfCustomUiDeployment.
        /// </summary>
        public FieldOfCustomUiDeploymentViewModel FieldOfCustomUiDeploymentVM { get; }

        /// <summary>
        /// Gets hold of the ViewModel of FieldOfCustomUiLockUnlock.
        /// </summary>
        public FieldOfCustomUiLockUnlockViewModel FieldOfCustomUiLockUnlockVM { get; }

        /// <summary>
        /// This writes developer performance logs, with numbered checkpoints. Every call does
        /// nothing unless the application runs in developer mode, which is read once at
        /// construction.
        /// </summary>
        private class StopWatch
        {
            private int LapCount;
            private readonly bool IsEnabled;

            public StopWatch()
            {
                LapCount = 0;
                IsEnabled = ApplicationService.Instance.IsForDeveloper;
            }

            public void Start(string name)
            {
                if (!IsEnabled)
                {
                    return;
                }

                LogManager.StartPFLog(name);

                LogManager.WriteDevPFLog("start");
            }

            public void Lap()
            {
                if (!IsEnabled)
                {
                    return;
                }

                LogManager.WriteDevPFLog(string.Format(CultureInfo.CurrentCulture, "check point {0}", ++LapCount));
            }

            public void Stop()
            {
                if (!IsEnabled)
                {
                    return;
                }

                LogManager.WriteDevPFLog("stop");
                LogManager.StopPFLog();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel(Action<SettingProfileDispObj> OnAddedDevice)
        {
            this.OnAddedDevice = OnAddedDevice;

            UmbrellaUIModules.Common.Models.MessageManager.GetInstance().SetAppliName(Resources.APP_WINDOW_TITLE);

            // Every source is mapped to the same dummy value, so subscribers only learn that
            // something changed and re-read the current state themselves. More field view models
            // are merged into this stream further down, so it is only complete once the
            // constructor has built every mode.
            IObservable<int> renewListStream =
                  SelectedMode.Select(_ => 0)
                .Merge(SettingProfileDispObjCollection.List.ToCollectionChanged().Select(_ => 0))
                .Merge(SettingProfileDispObjCollection.ItemPropertyChangedObservable.Select(_ => 0));

            using (ReactiveCollection<IMode> modes = new ReactiveCollection<IMode>())
            {
                LanguageTestManager ltm = new LanguageTestManager();
                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModeSendFiles");
                    ModeSendFiles m = testFunc == null
                        ? new ModeSendFiles(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModeSendFilesForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                }

                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModeBackupSettingFiles");
                    ModeBackupSettingFiles m = testFunc == null
                        ? new ModeBackupSettingFiles(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModeBackupSettingFilesForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                    FieldOfBackupSettingsVM = new FieldOfBackupSettingsViewModel(m);
                    renewListStream = renewListStream.Merge(FieldOfBackupSettingsVM.PropertyChangedObservable.Select(_ => 0));
                }

                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModeSolutionLicenseManagement");
                    ModeSolutionLicenseManagement m = testFunc == null
                        ? new ModeSolutionLicenseManagement(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModeSolutionLicenseManagementForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                    FieldOfSolutionLicenseManagementVM = new FieldOfSolutionLicenseManagementViewModel(m);
                    renewListStream = renewListStream.Merge(FieldOfSolutionLicenseManagementVM.PropertyChangedObservable.Select(_ => 0));
                }

                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModePasswordSettings");
                    ModePasswordSettings m = testFunc == null
                        ? new ModePasswordSettings(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModePasswordSettingsForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                    FieldOfPasswordSettingsVM = new FieldOfPasswordSettingsViewModel(m);
                    renewListStream = renewListStream.Merge(FieldOfPasswordSettingsVM.PropertyChangedObservable.Select(_ => 0));
                }

                // The crypt PJL mode exists only when advanced mode is enabled. Otherwise
                // FieldOfCryptPjlActivationVM stays null, and bindings to it must tolerate that.
                if (ApplicationService.Instance.ConfigurationControl.SectionOperationMode.AdvancedModeEnable)
                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModeCryptPjlActivation");
                    ModeCryptPjlActivation m = testFunc == null
                        ? new ModeCryptPjlActivation(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModeCryptPjlActivationForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                    FieldOfCryptPjlActivationVM = new FieldOfCryptPjlActivationViewModel(m);
                    renewListStream = renewListStream.Merge(FieldOfCryptPjlActivationVM.PropertyChangedObservable.Select(_ => 0));
                }

                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModeCustomUiDeployment");
                    ModeCustomUiDeployment m = testFunc == null
                        ? new ModeCustomUiDeployment(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModeCustomUiDeploymentForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                    FieldOfCustomUiDeploymentVM = new FieldOfCustomUiDeploymentViewModel(m);
                    renewListStream = renewListStream.Merge(FieldOfCustomUiDeploymentVM.PropertyChangedObservable.Select(_ => 0));
                }
                {
                    Func<Action<Umbrella.Common.Data.Result.UmbrellaCallbackResult>, IEnumerable<DeviceData>, System.Threading.Tasks.Task> testFunc = ltm.GetTestFuncForPerModeIfNeed("ModeCustomUiLockUnlock");
                    ModeCustomUiLockUnlock m = testFunc == null
                        ? new ModeCustomUiLockUnlock(OnApplySettingCompleted)
                        : new Models.LanguageTest.Modes.ModeCustomUiLockUnlockForTest(OnApplySettingCompleted, testFunc);
                    modes.Add(m);
                    FieldOfCustomUiLockUnlockVM = new FieldOfCustomUiLockUnlockViewModel(m);
                    renewListStream = renewListStream.Merge(FieldOfCustomUiLockUnlockVM.PropertyChangedObservable.Select(_ => 0));
                }

                // The modes are added in a fixed order. Construction ends by selecting
                // ModeList[0], which is the send-files mode.
                ModeList = modes.ToReadOnlyReactiveCollection();
            }

            SelectedMode.Value = ModeList[0];

            AddDeviceCommand = IsNowRenewingSettingProfileDispList
                .Select(b => !b)
                .ToReactiveCommand();

            AddDeviceCommand.Subscribe(_ =>
            {
                ResultInfo<IEnumerable<DeviceData>> result = new AddDeviceWindowService(null).ShowDialog();
                if (result.IsSuccess)
                {
                    UpdateSettingProfileDispObjCollection(result.Value);
                }
            });

            OpenApplicationSettingsCommand = new ReactiveCommand();
            OpenApplicationSettingsCommand.Subscribe(_ =>
            {
                new ApplicationSettingsWindowService().ShowDialog();
            });

            LoadProfilesCommand.Subscribe(_ =>
            {
                LoadProfilesAsync().ConfigureAwait(true);
            });

            // In terms of load the setting profiles, one or more is exists.
            SaveProfilesCommand = SettingProfileDispObjCollection.List.ToCollectionChanged().Select(_ => SettingProfileDispObjCollection.List.Count > 0)
                .ToReactiveCommand<bool>(false);
            SaveProfilesCommand.Subscribe(isNeedPassword =>
            {
                OnSaveProfilesAsync(isNeedPassword).ConfigureAwait(true);
            });

            OpenSettingFileEditorCommand.Subscribe(_ =>
            {
                Process.Start(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\SettingFileEditor.exe");
            });

            // Publish().RefCount() shares one subscription to the merged sources among the
            // check-all handler, isSelectedDevices, CanApplySettingCommand and
            // CanInputPasswordCommand. This must happen after every Merge above, or later field
            // view models would not trigger a re-evaluation.
            renewListStream = renewListStream.Publish().RefCount();
            renewListStream.Subscribe(_ =>
            {
                ReadOnlyObservableCollection<SettingProfileDispObj> list = SettingProfileDispObjCollection.List;
                // The three-state check-all box follows the list. It is true when the list is
                // non-empty and every item is selected, false when none is selected, and null
                // (indeterminate) when the selection is mixed. An empty list falls through to
                // false because All is true on an empty sequence.
                if (list.Any() && list.All(o => o.IsSelected.Value))
                {
                    IsCheckAll.Value = true;
                }
                else if (list.All(o => !o.IsSelected.Value))
                {
                    IsCheckAll.Value = false;
                }
                else
                {
                    IsCheckAll.Value = null;
                }
            });

            IObservable<bool> isSelectedDevices = renewListStream.Select(_ => SettingProfileDispObjCollection.List.Any(e => e.IsSelected.Value)).Publish().RefCount();

            // Apply is possible only when the current mode can run and at least one selected
            // device does not report NotSupported for that mode. Selected devices that do not
            // support the mode do not block the command by themselves.
            CanApplySettingCommand = renewListStream.Select(_ =>
                    SelectedMode.Value.CanExecute &&
                    SettingProfileDispObjCollection.List
                        .Where(e => e.IsSelected.Value)
                        .Any(e => e.Notification.Value.GetDeviceNotification(SelectedMode.Value) != DeviceNotification.NotSupported))
                .ToReactiveProperty();

            ApplySettingCommand = CanApplySettingCommand
                .ToReactiveCommand(false);

            ApplySettingCommand.Subscribe(_ =>
            {
                // The command is disabled for the whole run so a second click cannot start an
                // overlapping apply. It is re-enabled at the end whatever the outcome. Any
                // renewListStream event during the run recomputes CanApplySettingCommand and can
                // re-enable it early.
                CanApplySettingCommand.Value = false;
                LogManager.Instance.StartAppLog(SelectedMode.Value.ModeName, SelectedMode.Value.LogFileNamePrefix);
                LogManager.StartPFLog("Dev_" + SelectedMode.Value.LogFileNamePrefix);
                LogManager.WriteDevPFLog("Apply - Start -");

                // This is a lazy query. PreExecute and Execute each enumerate it again, and the
                // selection at that moment is used.
                IEnumerable<SettingProfile> targetProfiles = SettingProfileDispObjCollection.List
                    .Where(e => e.IsSelected.Value)
                    .Select(e => e.SettingProfile);
                LogManager.WriteDevPFLog("Selected target profiles.");

                (bool isSuccess, string errorMessage) = SelectedMode.Value.PreExecute(targetProfiles);
                LogManager.WriteDevPFLog("PreExecute done.");
                if (isSuccess)
                {
                    // Only selected devices whose Profile is still null are re-queried, so Execute
                    // works on filled-in profiles. The refresh runs only when PreExecute
                    // succeeded. If PreExecute fails, Execute is skipped and its error message is
                    // shown.
                    RenewUpdateSettingProfileDispObjCollection(true, true);
                    LogManager.WriteDevPFLog("Updated target profiles.");
                    (isSuccess, errorMessage) = SelectedMode.Value.Execute(targetProfiles);
                    LogManager.WriteDevPFLog("Apply - Log stopped. -");
                }

                LogManager.StopPFLog();
                if (!isSuccess)
                {
                    ErrorWindowManager.ShowError(errorMessage);
                }

                CanApplySettingCommand.Value = true;
            });

            SetFileCommand = isSelectedDevices
                .Select(c => c && (SelectedMode.Value.IsTreatSettingFile || SelectedMode.Value.IsTreatSendingFile))
                .ToReactiveCommand(false);

            SetFileCommand.Subscribe(_ =>
            {
                SettingToDeviceAsync().ConfigureAwait(true);
            });

            RemoveDeviceCommand = isSelectedDevices.ToReactiveCommand(false);
            RemoveDeviceCommand.Subscribe(_ => SelectedSettingProfiles());

            CanInputPasswordCommand = renewListStream.Select(_ =>
                    SettingProfileDispObjCollection.List.Any(e => e.IsSelected.Value && e.PasswordProtected.Value.GetValueOrDefault()) &&
                    (!(SelectedMode.Value is ModePasswordSettings) || !FieldOfPasswordSettingsVM.IsForFactorySetting.Value))
                .ToReactiveProperty();

            InputPasswordCommand = CanInputPasswordCommand
                .ToReactiveCommand();
            InputPasswordCommand.Subscribe(_ => SetPassword());

            RenewSettingProfileDispList = isSelectedDevices.CombineLatest(IsNowRenewingSettingProfileDispList, (d, p) => d && !p)
                .ToReactiveCommand(false);
            RenewSettingProfileDispList.Subscribe(_ => RenewUpdateSettingProfileDispObjCollection(true));

            // This propagates edits to the other selected devices. It runs only when two or more
            // devices are selected, and it ignores the "IsChecked" change itself so that checking
            // rows does not copy values. The edited property is copied, by name through
            // reflection, to every other selected row that the filter for that property accepts.
            SettingProfileDispObjCollection.ItemPropertyChangedObservable
                .Where(_ => SettingProfileDispObjCollection.List.Count(o => o.IsSelected.Value) >= 2)
                .Where(objInfo => objInfo.ChangedProperyName != "IsChecked")
                .Subscribe(objInfo =>
                {
                    PropertyInfo changedProperty = objInfo.SettingProfileDispObj.GetType().GetProperty(objInfo.ChangedProperyName);
                    // GetGenericTypeDefinition throws for non-generic property types, so the
                    // property is expected to be a generic type. Only ReactiveProperty<T> is
                    // copied, through its Value.
                    if (changedProperty.PropertyType.GetGenericTypeDefinition() != typeof(ReactiveProperty<>))
                    {
                        return;
                    }

                    dynamic changedPropertyInstance = changedProperty.GetValue(objInfo.SettingProfileDispObj);
                    Func<SettingProfileDispObj, bool> conditionFunc = GetFilterFunc(objInfo);

                    SettingProfileDispObjCollection.List
                        .Where(o => o.IsSelected.Value)
                        .Where(o => !ReferenceEquals(objInfo.SettingProfileDispObj, o))
                        .Where(o => conditionFunc(o))
                        .ToList()
                        .ForEach(o =>
                        {
                            PropertyInfo targetProperty = o.GetType().GetProperty(objInfo.ChangedProperyName);
                            if (targetProperty.PropertyType.GetGenericTypeDefinition() != typeof(ReactiveProperty<>))
                            {
                                return;
                            }

                            dynamic targetPropertyInstance = targetProperty.GetValue(o);
                            // The value goes through dynamic dispatch, so the source and target
                            // ReactiveProperty must have a compatible T. Setting the value raises
                            // ItemPropertyChanged again, but the source row is excluded, so the
                            // same value is not written back to it.
                            targetPropertyInstance.Value = changedPropertyInstance.Value;
                        });
                });

            DoLanguageTestIfNeed();
        }

        private void DoLanguageTestIfNeed()
        {
            LanguageTestManager ltm = new LanguageTestManager();
            if (!LanguageTestManager.IsTestMode())
            {
                return;
            }

            LanguageTestManager.DoDialogTest();
            LanguageTestManager.CreateSettingProfileDispObjs(ModeList).ToList()
                .ForEach(obj => this.SettingProfileDispObjCollection.AddSettingProfileDispObj(obj));
        }

        /// <summary>
        /// This decides which other selected rows receive a copied value. A device password is
        /// copied only to password-protected devices. The four setting-file fields are copied only
        /// to rows that allow overwriting the setting file. Any other property is never copied.
        /// </summary>
        private static Func<SettingProfileDispObj, bool> GetFilterFunc(ChangedProperySettingProfileDispObjInfo obj)
        {
            if (obj.ChangedProperyName == "DevicePassword")
            {
                return o => o.PasswordProtected.Value.GetValueOrDefault();
            }
            else if (obj.ChangedProperyName == "SettingFileContact" ||
                obj.ChangedProperyName == "SettingFileLocation" ||
                obj.ChangedProperyName == "SettingFileNodeNameWired" ||
                obj.ChangedProperyName == "SettingFileNodeNameWireless")
            {
                return o => o.CanOverwriteSettingFile.Value;
            }
            else
            {
                return o => false;
            }
        }

        /// <summary>
        /// Load profiles task.
        /// </summary>
        private async Task LoadProfilesAsync()
        {
            string loadfilePath = SelectSettingProfilesFile();
            if (!File.Exists(loadfilePath))
            {
                return;
            }

            try
            {
                string sendFilePassword = null;
                // The password prompt appears only for ZIP files, detected by extension. An empty
                // password is accepted. Cancelling the prompt ends the load before the busy flag
                // is set, so the finally block only resets a flag that is already false.
                if (Path.GetExtension(loadfilePath).ToUpperInvariant().Contains(EnumExtensions.GetString(ExtType.Zip).ToUpperInvariant()))
                {
                    ResultInfo<string> result = new InputPasswordWindowService().Show(isAllowEmpty: true);
                    if (!result.IsSuccess)
                    {
                        return;
                    }

                    sendFilePassword = result.Value;
                }

                IsNowRenewingSettingProfileDispList.Value = true;
                StopWatch sw = new StopWatch();
                sw.Start("Import");
                List<SettingProfile> loadSettingProfiles = null;
                try
                {
                    loadSettingProfiles = await Deploy.ImportSettingProfiles(
                        loadfilePath,
                        ApplicationService.Instance.ConfigurationControl.SectionOperationMode,
                        sendFilePassword).ConfigureAwait(true);
                }
                catch (Ionic.Zip.BadPasswordException)
                {
                    throw;
                }
                catch
                {
                    List<DeviceDataUi> deviceDataUis = CsvUtil.CsvToDeviceList(loadfilePath);
                    loadSettingProfiles = deviceDataUis.Select(
                        deviceDataUi => deviceDataUi.ToSettingProfile()).ToList();
                }

                sw.Lap();
                // The Select is lazy and Task.Run returns the query itself, so the
                // SettingProfileDispObj instances are created during the foreach below, on the UI
                // thread, not in the background.
                IEnumerable<SettingProfileDispObj> settingProfileDispObjs = await Task.Run(
                    () => loadSettingProfiles.Select(
                        p =>
                        {
                            // A null manufacturer becomes an empty string before the display
                            // object is built.
                            if (p.DeviceInformation.Manufacturer == null)
                            {
                                p.DeviceInformation.Manufacturer = string.Empty;
                            }

                            return new SettingProfileDispObj(p);
                        })).ConfigureAwait(true);

                // Loading replaces the whole list instead of merging into it. The list is cleared
                // only after import succeeded, so a failed load leaves the current devices in
                // place.
                SettingProfileDispObjCollection.ClearProfileDispObj();
                foreach (SettingProfileDispObj settingProfileDispObj in settingProfileDispObjs)
                {
                    this.SettingProfileDispObjCollection.AddSettingProfileDispObj(settingProfileDispObj);
                    // The one-millisecond delay yields to the dispatcher after each row, so a long
                    // list fills in visibly and the UI stays responsive.
                    await Task.Delay(1).ConfigureAwait(true);
                }

                sw.Lap();
                // After loading, every device is re-queried, not only the selected ones.
                RenewUpdateSettingProfileDispObjCollection(false);
                sw.Stop();
            }
            catch (Ionic.Zip.BadPasswordException)
            {
                ShowError(Resources.APP_GENERIC_FILE_OPEN_PASSWORD_ERROR_MESSAGE);
            }
            catch
            {
                ShowError(Resources.APP_GENERIC_FILE_OPEN_ERROR_MESSAGE);
            }
            finally
            {
                IsNowRenewingSettingProfileDispList.Value = false;
            }
        }

        /// <summary>
        /// Save profiles task.
        /// </summary>
        /// <param name="isNeedPassword">is need password flag.</param>
        private async Task OnSaveProfilesAsync(bool isNeedPassword)
        {
            // Saving to plain CSV while any device holds a password needs confirmation first.
            // Cancelling the prompt saves nothing.
            if (!isNeedPassword && SettingProfileDispObjCollection.List.Any(e => !string.IsNullOrEmpty(e.DevicePassword.Value)))
            {
                if (new MessageBoxService().ShowMessage(Resources.APP_WINDOW_TITLE, Resources.ERROR_SAVE_PROFILE_WITHOUT_PASSWORD, MessageType.Information, ButtonType.OKCancel) == MessageBoxResult.OK)
                {
                    await SaveProfilesAsync(isNeedPassword).ConfigureAwait(true);
                }
            }
            else
            {
                await SaveProfilesAsync(isNeedPassword).ConfigureAwait(true);
            }
        }

        private async Task SaveProfilesAsync(bool isNeedPassword)
        {
            // Profiles are captured before the save dialog opens.
            var settingProfiles = SettingProfileDispObjCollection.List.Select(e => e.SettingProfile).ToList();

            // The folder chosen in the dialog is stored as the last folder even when the save
            // later fails or the ZIP password prompt is cancelled.
            string savefilePath = SaveCsvFile(isNeedPassword);

            if (savefilePath == null)
            {
                return;
            }

            try
            {
                if (!isNeedPassword)
                {
                    await Deploy.ExportSettingProfiles(
                        settingProfiles,
                        savefilePath,
                        ApplicationService.Instance.ConfigurationControl.SectionOperationMode).ConfigureAwait(true);
                }
                else
                {
                    // An empty ZIP password is accepted here. Cancelling the prompt writes no
                    // file.
                    ResultInfo<string> result = new InputPasswordWindowService().Show(isAllowEmpty: true);
                    if (!result.IsSuccess)
                    {
                        return;
                    }

                    await SettingProfilesManager.ExportSettingProfiles(
                        settingProfiles,
                        savefilePath,
                        ApplicationService.Instance.ConfigurationControl.SectionOperationMode,
                        result.Value).ConfigureAwait(true);
                }
            }
            catch (IOException ioEx) when (
                (ioEx.HResult & 0xFFFF) == 0x27 || /* ERROR_HANDLE_DISK_FULL */
                (ioEx.HResult & 0xFFFF) == 0x70 /* ERROR_DISK_FULL */)
            {
                ShowError(Resources.APP_DISK_FULL_WRITE_ERROR_MESSAGE);
            }
            catch (IOException ioEx)
            {
                ShowError(ioEx.Message);
            }
            catch
            {
                ShowError(Resources.ERROR_SAVE_PROFILE_DIFFERENT_DRIVE);
            }
        }

        /// <summary>
        /// This picks the initial folder for the save dialog as the folder shared by the most
        /// devices' send files that still exists. For example, paths in A, A and B give A, or B if
        /// A has been deleted. With no send paths, or on any path error, it falls back to the last
        /// profile folder.
        /// </summary>
        private string GetInitialFolderPath()
        {
            try
            {
                List<string> sendFilePath = SettingProfileDispObjCollection.List
                    .Select(m => m.SendFilePath.Value)
                    .Where(p => !string.IsNullOrEmpty(p))
                    .Select(p => Path.GetDirectoryName(p))
                    .ToList();

                if (!sendFilePath.Any())
                {
                    return GetLastOpenedOrSavedProfileFolderPath();
                }

                return sendFilePath
                    .GroupBy(s => s)
                    .OrderByDescending(g => g.Count())
                    .Select(g => g.Key)
                    .Where(fp => Directory.Exists(fp))
                    .FirstOrDefault() ?? GetLastOpenedOrSavedProfileFolderPath();
            }
            catch
            {
                return GetLastOpenedOrSavedProfileFolderPath();
            }
        }

        /// <summary>
        /// This falls back to the user's Documents folder when no folder has been remembered or the
        /// remembered folder no longer exists.
        /// </summary>
        private static string GetLastOpenedOrSavedProfileFolderPath()
        {
            string lastOpenedOrSavedProfileFolderPath = Settings.Default.LastOpenedOrSavedProfileFolderPath;

            if (string.IsNullOrEmpty(lastOpenedOrSavedProfileFolderPath) || !Directory.Exists(lastOpenedOrSavedProfileFolderPath))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return lastOpenedOrSavedProfileFolderPath;
        }

        private static void SetLastOpenedOrSavedProfileFolderPath(string filePath)
        {
            string filePathFolder = Path.GetDirectoryName(filePath);
            Settings.Default.LastOpenedOrSavedProfileFolderPath = filePathFolder;
            Settings.Default.Save();
        }

        /// <summary>
        /// Setting setting profile dispay object.
        /// </summary>
        private async Task<bool> SettingToDeviceAsync()
        {
            // Select file dialog.
            string filePath = SelectDeployFile();
            if (filePath == null)
            {
                return false;
            }

            if (!File.Exists(filePath))
            {
                ShowError(Resources.APP_GENERIC_FILE_OPEN_ERROR_MESSAGE);
                return false;
            }

            // Encrypted .edpk files first need a decryption password, and a non-empty one is
            // required. Every other supported type is read directly.
            if (ExtensionService.GetExtType(filePath) == ExtType.Edpk)
            {
                return await AddEdpkFileToDeviceAsync(filePath).ConfigureAwait(true);
            }
            else
            {
                return await AddFileToDeviceAsync(filePath).ConfigureAwait(true);
            }
        }

        private async Task<bool> AddEdpkFileToDeviceAsync(string filePath)
        {
            ResultInfo<string> result = new InputPasswordWindowService().Show(isAllowEmpty: false, isAllowMultiByte: false);
            if (!result.IsSuccess)
            {
                return false;
            }

            SettingFileCreaterResult settingFileResult = SettingFileCreater.CreateEdpkFileInstance(filePath, result.Value);
            if (settingFileResult.Result != SettingFileCreaterResultEnum.Success)
            {
                ShowError(Resources.MAIN_FAILED_TO_DECRYPTION_MESSAGE);
                return false;
            }

            await AddSettingFileToDeviceAsync(settingFileResult.File).ConfigureAwait(true);

            return true;
        }

        /// <summary>
        /// An unreadable file returns false without any message, unlike the encrypted path, which
        /// reports a decryption failure.
        /// </summary>
        private async Task<bool> AddFileToDeviceAsync(string filePath)
        {
            SettingFileCreaterResult result = SettingFileCreater.CreateSettingFileInstance(filePath);
            if (result.Result != SettingFileCreaterResultEnum.Success)
            {
                return false;
            }

            await AddSettingFileToDeviceAsync(result.File).ConfigureAwait(true);

            return true;
        }

        /// <summary>
        /// The same setting-file instance is assigned to every selected device. The busy flag
        /// disables Add Device and Renew while this runs, and the finally block clears it even on
        /// failure.
        /// </summary>
        private async Task AddSettingFileToDeviceAsync(ISettingFile settingFile)
        {
            IsNowRenewingSettingProfileDispList.Value = true;

            try
            {
                await Task.Run(() =>
                {
                    // The enumeration runs on a worker thread over the live collection. Changing
                    // the list during this call is not handled here.
                    foreach (SettingProfileDispObj settingProfileDispObj in SettingProfileDispObjCollection.List.Where(e => e.IsSelected.Value))
                    {
                        settingProfileDispObj.SetSettingFile(settingFile);
                    }
                }).ConfigureAwait(true);
            }
            finally
            {
                IsNowRenewingSettingProfileDispList.Value = false;
            }
        }

        /// <summary>
        /// This returns true only if at least one device is selected and every selected device's
        /// setting file exists on disk. For example, with three selected devices and one missing
        /// file, it returns false.
        /// </summary>
        private bool ApplySettingCommandCanExecute()
        {
            bool canExecute = false;
            if (this.SettingProfileDispObjCollection.List.Any(e => e.IsSelected.Value))
            {
                canExecute = true;
                foreach (SettingProfileDispObj item in SettingProfileDispObjCollection.List)
                {
                    if (item.IsSelected.Value && !File.Exists(item.SettingFilePath.Value))
                    {
                        canExecute = false;
                    }
                }
            }

            return canExecute;
        }

        /// <summary>
        /// New SettingProfile created dispObj to add collection.
        /// </summary>
        /// <param name="deviceDatas">Device datas.</param>
        private void UpdateSettingProfileDispObjCollection(IEnumerable<DeviceData> deviceDatas)
        {
            if (deviceDatas != null)
            {
                // Devices already in the list, compared by DeviceInformation, are skipped, so
                // adding the same device twice does not duplicate it. New rows start with a
                // DeviceSettingProfile created with null settings, and OnAddedDevice is called for
                // each new row after it is added.
                deviceDatas
                    .Where(deviceData =>
                        !SettingProfileDispObjCollection.List.Any(settingProfileDispObj =>
                            settingProfileDispObj.SettingProfile.DeviceInformation.Equals(deviceData.ToDeviceProfile())))
                    .Select(deviceData => new SettingProfile
                        {
                            DeviceInformation = deviceData.ToDeviceProfile(),
                            Profile = new DeviceSettingProfile(deviceData, null, null),
                        })
                    .Select(settingProfile => new SettingProfileDispObj(settingProfile))
                    .ToList()
                    .ForEach(settingProfileDispObj =>
                    {
                        this.SettingProfileDispObjCollection.AddSettingProfileDispObj(settingProfileDispObj);
                        // Invoke throws if the constructor was given a null callback.
                        this.OnAddedDevice.Invoke(settingProfileDispObj);
                    });
            }
        }

        /// <summary>
        /// New SettingProfile update to add collection.
        /// </summary>
        /// <param name="settingProfiles">Setting Profiles.</param>
        private void UpdateSettingProfileDispObjCollection(IEnumerable<SettingProfile> settingProfiles)
        {
            if (settingProfiles == null)
            {
                return;
            }

            // Incoming profiles are skipped if their DeviceInformation equals one already in the
            // list, then every row is re-queried.
            settingProfiles
                .Where(p => !this.SettingProfileDispObjCollection.List.Any(e => e.SettingProfile.DeviceInformation.Equals(p)))
                .Select(p => new SettingProfileDispObj(p))
                .ToList()
                .ForEach(p => this.SettingProfileDispObjCollection.AddSettingProfileDispObj(p));

            RenewUpdateSettingProfileDispObjCollection(false);
        }

        /// <summary>
        /// Renew ui control of SettingProfileDispObjs.
        /// </summary>
        /// <param name="isOnlyCheckedDevice">only checked flag.</param>
        /// <param name="isOnlyIncompletedDevice">only incompleted device flag.</param>
        private void RenewUpdateSettingProfileDispObjCollection(bool isOnlyCheckedDevice, bool isOnlyIncompletedDevice = false)
        {
            // This takes a snapshot of the rows to refresh: all rows, optionally only selected
            // ones, and optionally only rows whose Profile is still null. Rows added later are not
            // refreshed by this call.
            List<SettingProfileDispObj> settingProfileDispObjs = this.SettingProfileDispObjCollection.List
                .Where(p => isOnlyCheckedDevice ? p.IsSelected.Value : true)
                .Where(p => isOnlyIncompletedDevice ? p.SettingProfile.Profile == null : true)
                .ToList();

            this.IsNowRenewingSettingProfileDispList.Value = true;

            // Rows are marked as querying first, so any row the dialog leaves in that state can be
            // marked as Error afterwards.
            settingProfileDispObjs.ForEach(p => p.DeployStatus.Value = SettingProfileDispObj.DeployStatusType.GetDeviceInformationNow);

            RenewSettingDispWindowViewModel renewSettingDispViewModel = new RenewSettingDispWindowViewModel(
                settingProfileDispObjs,
                (p, c) =>
                {
                    // Each device update runs synchronously through JoinableTaskFactory.Run, which
                    // blocks the callback until the async query completes.
                    new JoinableTaskFactory(new JoinableTaskContext()).Run(async () =>
                    {
                        await p.UpdateDeviceSettingProfileAsync(c).ConfigureAwait(true);
                    });
                });
            RenewSettingDispWindowService renewSettingDispWindowService = new RenewSettingDispWindowService();
            // This call is blocking, and the code after it relies on every query having finished
            // or been abandoned.
            renewSettingDispWindowService.Show(renewSettingDispViewModel);

            settingProfileDispObjs
                .Where(p => p.DeployStatus.Value == SettingProfileDispObj.DeployStatusType.GetDeviceInformationNow)
                .ToList()
                .ForEach(p => p.DeployStatus.Value = SettingProfileDispObj.DeployStatusType.Error);

            // After the refresh, each row recomputes its result for the current mode.
            settingProfileDispObjs.ForEach(p => p.SetResultByMode(this.SelectedMode.Value));

            this.IsNowRenewingSettingProfileDispList.Value = false;
        }

        /// <summary>
        /// This is the completion callback passed to every mode. Results are matched to rows by
        /// SettingProfile equality. Results for rows that were removed in the meantime are ignored,
        /// and a null result set does nothing.
        /// </summary>
        private void OnApplySettingCompleted(IEnumerable<Tuple<SettingProfile, ResultType>> settingProfilesAndResults)
        {
            if (settingProfilesAndResults == null)
            {
                return;
            }

            foreach (var settingProfileAndResult in settingProfilesAndResults)
            {
                SettingProfile profile = settingProfileAndResult.Item1;
                ResultType result = settingProfileAndResult.Item2;

                SettingProfileDispObj dispObj = this.SettingProfileDispObjCollection.List
                    .FirstOrDefault(e => e.SettingProfile.Equals(profile));
                if (dispObj != null)
                {
                    dispObj.SetResultByMode(this.SelectedMode.Value, result);
                }
            }
        }

        private static string SelectDeployFile()
        {
            var extentions = new List<ExtType>() { ExtType.Dpk, ExtType.Edpk, ExtType.Json, ExtType.Pjl, ExtType.Djf, ExtType.Prn };

            var title = Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE;

            string initialDirectory = Settings.Default.LastOpenedSettingFileFolderPath;
            if (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory))
            {
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            string filePath = StandardFileDialogService.OpenFile(extentions, title, initialDirectory);
            if (filePath != null)
            {
                Settings.Default.LastOpenedSettingFileFolderPath = Path.GetDirectoryName(filePath);
                Settings.Default.Save();
            }

            return filePath;
        }

        private static string SelectSettingProfilesFile()
        {
            var extentions = new List<ExtType>() { ExtType.Csv, ExtType.Zip };

            var title = Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER;

            string loadfileDirectory = GetLastOpenedOrSavedProfileFolderPath();

            string loadfilePath = StandardFileDialogService.OpenFile(extentions, title, loadfileDirectory);

            // The last folder is remembered only for an existing file. A cancelled dialog leaves
            // it unchanged.
            if (loadfilePath != null && File.Exists(loadfilePath))
            {
                SetLastOpenedOrSavedProfileFolderPath(loadfilePath);
            }

            return loadfilePath;
        }

        private string SaveCsvFile(bool isNeedPassword)
        {
            // The extension offered decides the format: a password-protected save must be ZIP,
            // otherwise it is CSV.
            var extentions = new List<ExtType>() { isNeedPassword ? ExtType.Zip : ExtType.Csv };

            var title = Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER;

            string savefileDirectory = GetInitialFolderPath();

            string savefilePath = StandardFileDialogService.SaveFile(extentions, title, savefileDirectory);

            if (savefilePath != null)
            {
                SetLastOpenedOrSavedProfileFolderPath(savefilePath);
            }

            return savefilePath;
        }

        private void SelectedSettingProfiles()
        {
            // After confirmation, all selected rows are removed at once.
            if (new MessageBoxService().ShowMessage(Resources.APP_WINDOW_TITLE, Resources.MAIN_REMOVE_PROFILE_MESSAGE, MessageType.Information, ButtonType.YesNo) == MessageBoxResult.Yes)
            {
                this.SettingProfileDispObjCollection.RemoveAllSettingProfileDispObj(o => o.IsSelected.Value);
            }
        }

        private void SetPassword()
        {
            List<SettingProfileDispObj> passwordProtectedSettingProfileDispObjs = this.SettingProfileDispObjCollection.List
                .Where(o => o.IsSelected.Value && o.PasswordProtected.Value.GetValueOrDefault())
                .ToList();

            if (!passwordProtectedSettingProfileDispObjs.Any())
            {
                return;
            }

            // The dialog is pre-filled only when every selected protected device shares the same
            // password, otherwise it starts empty. The password entered is applied to all of them.
            string passwordOfFirstDevice = passwordProtectedSettingProfileDispObjs.First().DevicePassword.Value;
            bool isSamePassword = passwordProtectedSettingProfileDispObjs.All(d => d.DevicePassword.Value == passwordOfFirstDevice);
            string firstPassword = isSamePassword ? passwordOfFirstDevice : null;

            InputPasswordWindowService passwordPopupService = new InputPasswordWindowService();
            var result = passwordPopupService.Show(firstPassword, this.IsPasswordVisible.Value, true, true);
            if (result.IsSuccess)
            {
                passwordProtectedSettingProfileDispObjs
                    .ForEach(d => d.DevicePassword.Value = result.Value);
            }
        }

        private static void ShowError(string message)
        {
            ErrorWindowManager.ShowError(message);
        }
    }
}
