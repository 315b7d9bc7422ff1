/*
 * Drives a page for running solution tasks on a set of selected devices: activating solution
 * licenses (or recovering them), sending a custom UI file, toggling the custom UI write lock, and,
 * when advanced mode is on, registering devices online. The constructor wires everything: a
 * combined validity check enables ContinueCommand, and the index handler recomputes which options
 * and devices are usable each time the ComboBox selection changes. ContinueCommand either calls
 * PlatformAccess directly or shows a waiting dialog and leaves the rest to the handlers on
 * DbModule's CanRead and CanWrite subjects. Every outcome is pushed into
 * ContinueCommandResultSubject, and ResultObservable turns a success or a cancel into a GoBack
 * navigation.
 */
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.BrotherOnlineRegistration;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// ManageSolutionsPage.xaml に対する ViewModel を表します。
    /// </summary>
    public class ManageSolutionsPageViewModel : CreateTaskCommonViewModel
    {
        /// <summary>
        /// Activation Code List.
        /// </summary>
        public List<string> ActivationCodeData;

        /// <summary>
        /// Subscription order matters: ContinueCommand must exist before it is subscribed to, and
        /// the index handler is attached last, so when ReactiveProperty replays the current index 0
        /// on subscribe, NeedRecovery and the ManageSolutions items are already set.
        /// </summary>
        public ManageSolutionsPageViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList, ConfigurationControl configuration) : base(service, checkedDeviceList, configuration)
        {
            // Fills the ComboBox items first, so the indexes 0 to 3 tested below line up with the
            // order in which the items are added.
            ModifyManageSolutions(configuration);
            // Computed once from the devices passed in and never refreshed here; it switches index
            // 0 from license activation to recovery for the whole page.
            this.NeedRecovery.Value = this.TargetDeviceList.List.Any(n => n.LightSolutionNeedRecovery.Value);

            // Continue is enabled when the fields for the selected index are filled: index 0 needs
            // either a recovery case or a result folder plus a license file path or a non-blank
            // code; index 1 needs a custom UI file and a password of at least 8 characters; index
            // 2 needs an On password of at least 8 characters, or Off with custom UI enabled;
            // index 3 needs a PIN of at least 5 characters. For example, index 1 with a file set
            // and password "abcd1234" enables it, while "abcd123" does not.
            this.ContinueCommand = this.ManageSolutionsSelectedIndex.CombineLatest(
                this.NeedRecovery,
                this.ResultFolderPath,
                this.LicenseFileIsChecked,
                this.LicenseFilePath,
                this.LicenseCodeIsChecked,
                this.LicenseCode,
                this.CustomUiFilePath,
                this.WriteLockPassword,
                this.WriteLockOnPassword,
                this.WriteLockOffPassword,
                this.IsWriteLockOn,
                this.CustomUiEnabled,
                this.PinCode,
                (index, needrecovery, resultfilepath, licensefilechecked, licensefilepath, licensecodechecked, licensecode, customUiFilePath, password, writeOnPassword, writeLockOffPassword, isWriteLockOn, customUiEnabled, pinCode) =>
                ((index == 0) && needrecovery)
                || ((index == 0) && !string.IsNullOrEmpty(resultfilepath) && ((licensefilechecked && !string.IsNullOrEmpty(licensefilepath)) || (licensecodechecked && !string.IsNullOrEmpty(licensecode.Trim()))))
                || ((index == 1) && !string.IsNullOrEmpty(customUiFilePath) && (password.Length >= 8))
                || ((index == 2) && isWriteLockOn && (writeOnPassword.Length >= 8))
                || ((index == 2) && !isWriteLockOn && customUiEnabled)
                || ((index == 3) && (pinCode.Length >= 5))).ToReactiveCommand();

            // DB書き込み可能判定
            this.CanWrite = DbModule.Current.CanWriteSubject
                .ObserveOn(Application.Current.Dispatcher)
                .Subscribe(async (canWrite) =>
                {
                    // CloseSubject is the same subject handed to ShowWaitingDialog, so this
                    // emission reaches the waiting dialog before the outcome is handled.
                    this.CloseSubject.OnNext(true);
                    // Without write access, the error branch below pushes false, which
                    // ResultObservable filters out, so the page stays open.
                    if (canWrite)
                    {
                        // The code and file checks are independent ifs; if both flags were true,
                        // both activation calls would run, codes first. ActivationCodeData is the
                        // list CheckSettings built from the text box.
                        if (this.LicenseCodeIsChecked.Value)
                        {
                            // A return value of -1 shows the error dialog and returns without
                            // pushing a result, so no navigation happens.
                            if (await PlatformAccess.Instance.ActivateLightSolutionAsync(this.TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), this.DevicePassword.Value, this.ActivationCodeData, this.ResultFolderPath.Value) == -1)
                            {
                                new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                return;
                            }
                        }

                        // The file path is sent as entered; its size and read access were already
                        // checked in ContinueCommand before the waiting dialog was shown.
                        if (this.LicenseFileIsChecked.Value)
                        {
                            if (await PlatformAccess.Instance.ActivateLightSolutionAsync(this.TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), this.DevicePassword.Value, this.LicenseFilePath.Value, this.ResultFolderPath.Value) == -1)
                            {
                                new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                return;
                            }
                        }
                        // Success is reported only after every enabled activation call has
                        // returned something other than -1.
                        Logger.Debug(LogCategory.NoHandling, "Manage Solution:");
                        this.ContinueCommandResultSubject.OnNext(true);
                    }
                    else
                    {
                        new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_FolderPermission, Application.Current.MainWindow);
                        this.ContinueCommandResultSubject.OnNext(false);
                    }
                });

            // RW判定
            this.CanRead = DbModule.Current.CanReadSubject.ObserveOn(Application.Current.Dispatcher).Subscribe(async (canRead) =>
            {
                // As in the write handler, the waiting dialog is signaled before the branch runs.
                // canRead is a tuple, and only its first item decides the outcome.
                this.CloseSubject.OnNext(true);
                if (canRead.Item1)
                {
                    // Activate Solution
                    if (this.ManageSolutionsSelectedIndex.Value == 0)
                    {
                        // With no result folder there is nothing to write, so the read check alone
                        // counts as success.
                        if (string.IsNullOrEmpty(this.ResultFolderPath.Value))
                        {
                            this.ContinueCommandResultSubject.OnNext(true);
                            return;
                        }

                        // When the write check passes, a second waiting dialog is shown; its
                        // result comes later through the CanWrite handler, not from here. When it
                        // fails, no result is pushed.
                        if (FileUtils.CheckWritePermissionScenario(this.ResultFolderPath.Value, DeviceActionScenarioData.ActionType.UpdateTask))
                        {
                            Application.Current.Dispatcher.Invoke(
                                () => { new MainWindowService().ShowWaitingDialog(this.CloseSubject, true); });
                        }
                    }
                    else if (this.ManageSolutionsSelectedIndex.Value == 1)
                    {
                        // Index 1 deploys the custom UI file using WriteLockPassword. As in the
                        // other calls, -1 means failure and stops before a result is pushed.
                        if (await PlatformAccess.Instance.CustomUiDeployAsync(this.TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), this.DevicePassword.Value, this.CustomUiFilePath.Value, this.WriteLockPassword.Value) == -1)
                        {
                            new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                            return;
                        }
                        this.ContinueCommandResultSubject.OnNext(true);
                    }
                    else
                    {
                        // Indexes 2 and 3 need nothing more after the read check, so a readable
                        // state alone is success.
                        this.ContinueCommandResultSubject.OnNext(true);
                    }
                }
                else
                {
                    // A failed read check reports false; ResultObservable drops false results, so
                    // only the error dialog is seen.
                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_FolderPermission, Application.Current.MainWindow);
                    this.ContinueCommandResultSubject.OnNext(false);
                }
            });

            // Continue flow: validate the inputs, then branch on the selected index. The
            // file-based paths show a waiting dialog and return, leaving the CanRead and CanWrite
            // handlers to report the result. The direct paths call PlatformAccess and fall through
            // to the shared success push at the end.
            this.ContinueCommand.Subscribe(async _ =>
            {
                // CheckSettings shows its own error messages, so a failed check just ends the
                // command with no result.
                if (!this.CheckSettings())
                {
                    return;
                }

                if (this.ManageSolutionsSelectedIndex.Value == 0)
                {
                    // Recovery runs before any license handling. If the result folder is empty and
                    // the license file branch is not taken, control falls through to the final
                    // success push after recovery.
                    if (this.NeedRecovery.Value)
                    {
                        if (await PlatformAccess.Instance.RecoveryLightSolutionAsync(this.TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), this.DevicePassword.Value) == -1)
                        {
                            new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                            return;
                        }
                    }

                    if (this.LicenseFileIsChecked.Value && !string.IsNullOrEmpty(this.LicenseFilePath.Value))
                    {
                        // Files of 10 * 1024 * 1024 = 10,485,760 bytes or more are rejected. A
                        // path that does not exist skips the size test and goes to the read
                        // permission check.
                        if (File.Exists(this.LicenseFilePath.Value) && new FileInfo(this.LicenseFilePath.Value).Length >= 10 * 1024 * 1024)
                        {
                            new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_FileSizeOver, Application.Current.MainWindow);
                        }
                        else if (FileUtils.CheckReadPermissionScenario(this.LicenseFilePath.Value, DeviceActionScenarioData.ActionType.UpdateTask))
                        {
                            Application.Current.Dispatcher.Invoke(
                                () => { new MainWindowService().ShowWaitingDialog(this.CloseSubject, true); });
                        }
                        // This branch always returns without pushing a result. Success, if any,
                        // comes from the DbModule subject handlers after the waiting dialog.
                        return;
                    }

                    // Used when the license code option is the selected one: only write access to
                    // the result folder is checked before waiting for the CanWrite handler.
                    if (!string.IsNullOrEmpty(this.ResultFolderPath.Value))
                    {
                        if (FileUtils.CheckWritePermissionScenario(this.ResultFolderPath.Value, DeviceActionScenarioData.ActionType.UpdateTask))
                        {
                            Application.Current.Dispatcher.Invoke(
                                () => { new MainWindowService().ShowWaitingDialog(this.CloseSubject, true); });
                        }
                        return;
                    }
                }
                else if (this.ManageSolutionsSelectedIndex.Value == 1)
                {
                    // The custom UI file limit is 200 * 1024 * 1024 = 209,715,200 bytes. As with
                    // the license file, this branch always returns and leaves the result to the
                    // CanRead handler.
                    if (File.Exists(this.CustomUiFilePath.Value) && new FileInfo(this.CustomUiFilePath.Value).Length >= 200 * 1024 * 1024)
                    {
                        new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_FileSizeOver, Application.Current.MainWindow);
                    }
                    else if (FileUtils.CheckReadPermissionScenario(this.CustomUiFilePath.Value, DeviceActionScenarioData.ActionType.SendCustomUiFile))
                    {
                        Application.Current.Dispatcher.Invoke(
                            () => { new MainWindowService().ShowWaitingDialog(this.CloseSubject, true); });
                    }
                    return;
                }
                else if (this.ManageSolutionsSelectedIndex.Value == 2)
                {
                    // The password sent matches the direction of the toggle: the On field when
                    // locking and the Off field when unlocking. For both, -1 means failure.
                    var password = this.IsWriteLockOn.Value ? this.WriteLockOnPassword.Value : this.WriteLockOffPassword.Value;
                    if (await PlatformAccess.Instance.CustomUiWriteLockAsync(this.TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), this.DevicePassword.Value, this.IsWriteLockOn.Value, password) == -1)
                    {
                        new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                        return;
                    }
                }
                else if (this.ManageSolutionsSelectedIndex.Value == 3)
                {
                    // ProxySetting is rebuilt from the proxy fields only when the checkbox is
                    // ticked; otherwise null is passed to the registration call.
                    if (this.ProxySettingsIsChecked.Value)
                    {
                        // The field may have been set to null on an earlier run, so it is
                        // recreated before its properties are assigned.
                        this.ProxySetting = this.ProxySetting ?? new ProxySettings();
                        this.ProxySetting.Enable = this.UseProxyServerIsChecked.Value;
                        this.ProxySetting.Server = this.ProxyServerName.Value;
                        this.ProxySetting.Port = this.ProxyServerPort.Value;
                        this.ProxySetting.Username = this.ProxyUsername.Value;
                        this.ProxySetting.Password = this.ProxyPassword.Value;
                    }
                    else
                    {
                        this.ProxySetting = null;
                    }

                    if (await PlatformAccess.Instance.RegisterDeviceWithBrotherOnlineAsync(this.TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), this.DevicePassword.Value, this.PinCode.Value, this.ProxySetting) == -1)
                    {
                        new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                        return;
                    }
                }

                // Reached after a direct call succeeds for index 0, 2 or 3, including the
                // recovery-only case of index 0.
                Logger.Debug(LogCategory.NoHandling, "Manage Solution:");
                this.ContinueCommandResultSubject.OnNext(true);
            });

            // Exposes the subject only as an observable, so outside code can observe the results
            // but cannot push them.
            this.ContinueCommandResultObservable = this.ContinueCommandResultSubject;

            // Successful results and cancels both become one stream and trigger GoBack; false
            // results are dropped, so errors keep the page open. Publish().RefCount() shares one
            // subscription, so GoBack runs once per event while there is a subscriber.
            this.ResultObservable = this.ContinueCommandResultObservable
                .Where(r => r)
                .Select(_ => true)
                .Merge(this.CancelCommand.Select(_ => false))
                .Do((_) => { service?.GoBack(); })
                .Publish()
                .RefCount();

            this.SelectLicenseFileCommand.Subscribe(() =>
            {
                // The current path is passed in and the returned value replaces it; the command
                // does no checking of its own, and size checks happen in ContinueCommand.
                this.LicenseFilePath.Value = FolderHelper.SelectLicenseFile(this.LicenseFilePath.Value, 10, null);
            });

            this.SelectCustomUiFileCommand.Subscribe(() =>
            {
                // Same pattern for the custom UI file, which replaces CustomUiFilePath.
                this.CustomUiFilePath.Value = FolderHelper.SelectDjfFile(this.CustomUiFilePath.Value, 200);
            });

            this.SelectResultFolderCommand.Subscribe(() =>
            {
                // Same pattern for the result folder, which ContinueCommand and the CanRead
                // handler test for write access.
                this.ResultFolderPath.Value = FolderHelper.ShowSelectFolderDialog(this.ResultFolderPath.Value, null);
            });

            // Runs on every index change, and once when it is attached, because ReactiveProperty
            // in Default mode replays the current value on subscribe. It recomputes each enable
            // flag from the device list, then marks each device as supported or not for the chosen
            // task.
            this.ManageSolutionsSelectedIndex.Subscribe(index =>
            {
                // Reset from the device list each time, so the per-index narrowing below never
                // carries over from a previous selection.
                this.DevicePasswordIsEnable.Value = IsDevicePasswordEnable(this.TargetDeviceList);
                this.CustomUiEnabled.Value = this.TargetDeviceList.List.Any(n => n.CustomUiActivation.Value);
                if (index == 1)
                {
                    // For sending a custom UI file, devices that all report lock On disable the
                    // option. All() on an empty list is true, but Any() above already gave false
                    // in that case.
                    if (this.TargetDeviceList.List.All(n => n.CustomUiLockState.Value == Resources.Common_Text_On))
                    {
                        this.CustomUiEnabled.Value = false;
                    }
                }

                this.BrotherOnlineRegistrationEnabled.Value = this.TargetDeviceList.List.Any(n => n.IsBrotherOnlineRegistrationSupportDevice());
                // Proxy settings are enabled only when none of the devices is a cloud connection
                // device.
                this.ProxySettingsIsEnabled.Value = !this.TargetDeviceList.List.Any(n => DeviceDataHelper.IsCloudConnectionDevice(n.DeviceDataCopy));
                this.SolutionLicenseEnabled.Value = this.TargetDeviceList.List.Any(n => n.LightSolutionSupport.Value);
                // Narrowing applies only when some device needs a password at all. It then depends
                // on whether the chosen task is usable, and any index outside the four named
                // values keeps the password enabled.
                if (this.DevicePasswordIsEnable.Value)
                {
                    this.DevicePasswordIsEnable.Value = (Solution)index switch
                    {
                        Solution.ActivateSolution => this.SolutionLicenseEnabled.Value,
                        Solution.SendCustomUiFile => this.CustomUiEnabled.Value,
                        Solution.CustomUiWriteLock => this.CustomUiEnabled.Value,
                        Solution.BrotherOnline => this.BrotherOnlineRegistrationEnabled.Value,
                        _ => true,
                    };
                }

                // Lock On is preselected and selectable when any device reports Off. For example,
                // devices reporting Off and On enable both choices with On preselected, while all
                // On leaves lock On unselected and only Off selectable.
                this.IsWriteLockOn.Value = this.WriteLockOnEnabled.Value = this.TargetDeviceList.List.Any(n => n.CustomUiLockState.Value == Resources.Common_Text_Off);
                this.WriteLockOffEnabled.Value = this.TargetDeviceList.List.Any(n => n.CustomUiLockState.Value == Resources.Common_Text_On);

                // The button reads Start only for index 0 in the recovery case; every other case
                // reads Deploy.
                this.ManageSolutionsButtonText.Value = this.NeedRecovery.Value && (index == 0) ? Resources.InstantTaskPage_Button_Start : Resources.InstantTaskPage_Button_Deploy;

                foreach (var item in this.TargetDeviceList.List)
                {
                    // Each device is tested only against the support check for the selected index.
                    // Unsupported devices are flagged and the loop moves on, and the rest go
                    // through SupportCollapsed.
                    if ((!item.IsActivateSolutionsSupportDevice(this.NeedRecovery.Value) && index == 0)
                        || (!item.IsSendCustomUiFileSupportDevice() && index == 1) || (!item.IsCustomUiWriteLockSupportDevice() && index == 2)
                        || (!item.IsBrotherOnlineRegistrationSupportDevice() && index == 3))
                    {
                        this.SupportVisible(item, false);
                        continue;
                    }
                    this.SupportCollapsed(item);
                }

                // The support column is shown when at least one device ended up in the
                // NotSupported or NoRepairRequired state; otherwise it stays collapsed.
                this.SupportVisibility.Value = this.TargetDeviceList.List.ToList().Any(n => n.Support.Value == this.NotSupported || n.Support.Value == this.NoRepairRequired) ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// タイトルを表します。
        /// </summary>
        public string Title => Resources.Common_Task_Solution;

        /// <summary>
        /// 継続ボタンのコマンドを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveCommand ContinueCommand { get; }

        /// <summary>
        /// 継続ボタンのコマンドの実行結果を表します。
        /// </summary>
        private IObservable<bool> ContinueCommandResultObservable { get; }

        /// <summary>
        /// 継続ボタンのコマンドの実行結果を送信するためのサブジェクトを表します。
        /// </summary>
        private Subject<bool> ContinueCommandResultSubject { get; } = new Subject<bool>();

        /// <summary>
        /// 中止ボタンのコマンドを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveCommand CancelCommand { get; } = new Reactive.Bindings.ReactiveCommand();

        /// <summary>
        /// License File のオープンダイアログのコマンドを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveCommand SelectLicenseFileCommand { get; } = new Reactive.Bindings.ReactiveCommand();

        /// <summary>
        /// License File を入力するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> LicenseFilePath { get; } = new Reactive.Bindings.ReactiveProperty<string>();

        /// <summary>
        /// 取得結果格納フォルダーの選択ダイアログのコマンドを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveCommand SelectResultFolderCommand { get; } = new Reactive.Bindings.ReactiveCommand();

        /// <summary>
        /// CustomUi File を入力するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> CustomUiFilePath { get; } = new Reactive.Bindings.ReactiveProperty<string>();

        /// <summary>
        /// CustomUi File のヒントを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> CustomUiHint { get; } = new Reactive.Bindings.ReactiveProperty<string>(Resources.Common_Text_Hint_SendCustomUiFile1 + Resources.Common_Text_Hint_SendCustomUiFile2, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// CustomUi File のオープンダイアログのコマンドを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveCommand SelectCustomUiFileCommand { get; } = new Reactive.Bindings.ReactiveCommand();

        /// <summary>
        /// 取得結果格納フォルダー名を表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> ResultFolderPath { get; } = new Reactive.Bindings.ReactiveProperty<string>();

        /// <summary>
        /// License Code を入力するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> LicenseCode { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// License Code ラジオボタンの選択状態を表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> LicenseCodeIsChecked { get; } = new Reactive.Bindings.ReactiveProperty<bool>();

        /// <summary>
        /// License File ラジオボタンの選択状態を表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> LicenseFileIsChecked { get; } = new Reactive.Bindings.ReactiveProperty<bool>(true, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// Manage SolutionsのComboBoxの値を表します。
        /// </summary>
        public Reactive.Bindings.ReactiveCollection<string> ManageSolutions { get; } = new Reactive.Bindings.ReactiveCollection<string>();

        /// <summary>
        /// Write Lockのパスワードを入力するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> WriteLockPassword { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// Write Lock Onのパスワードを入力するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> WriteLockOnPassword { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// Write Lock Offのパスワードを入力するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> WriteLockOffPassword { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// Write Lock On ID password ラジオボタンの選択状態を表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> IsWriteLockOn { get; } = new Reactive.Bindings.ReactiveProperty<bool>(true, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// Manage Solutionsの機能を判定するためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<int> ManageSolutionsSelectedIndex { get; } = new Reactive.Bindings.ReactiveProperty<int>(0, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// CustomUiはシステムが有効にしていることを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> CustomUiEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>();

        /// <summary>
        /// SolutionLicenseはシステムが有効にしていることを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> SolutionLicenseEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>();

        /// <summary>
        /// WriteLockOnが選択可能かどうかを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> WriteLockOnEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// WriteLockOffが選択可能かどうかを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> WriteLockOffEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// Brother Online RegistrationはシステムがEnableにしていることを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> BrotherOnlineRegistrationEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// 選択された設備中にActivate Solutionsが回復必要の有無判定
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> NeedRecovery { get; set; } = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// 継続ボタンの文字を設定する
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> ManageSolutionsButtonText { get; } = new Reactive.Bindings.ReactiveProperty<string>(Resources.InstantTaskPage_Button_Deploy, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// パスワードの入力が必要か判定する
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> DevicePasswordIsEnable { get; set; } = new Reactive.Bindings.ReactiveProperty<bool>(true, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// システムが終了通知を提供するためのサブジェクトを表します。
        /// </summary>
        private Subject<bool> CloseSubject { get; } = new Subject<bool>();

        /// <summary>
        /// Brother Online RegistrationのConfirmation CodeをInputするためのプロパティを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> PinCode { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// プロキシ設定が有効かどうかを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> ProxySettingsIsEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>();

        /// <summary>
        /// プロキシ設定のチェック状態を表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> ProxySettingsIsChecked { get; } = new Reactive.Bindings.ReactiveProperty<bool>();

        /// <summary>
        /// プロキシサーバーを使用するかどうかを表します。
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> UseProxyServerIsChecked { get; } = new Reactive.Bindings.ReactiveProperty<bool>();

        /// <summary>
        /// プロキシサーバーのホスト名
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> ProxyServerName { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// プロキシサーバーのポート番号
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<int> ProxyServerPort { get; } = new Reactive.Bindings.ReactiveProperty<int>(8080, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// プロキシサーバーへの認証に使用するユーザー名
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> ProxyUsername { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// プロキシサーバーへの認証に使用するパスワード
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> ProxyPassword { get; } = new Reactive.Bindings.ReactiveProperty<string>(string.Empty, Reactive.Bindings.ReactivePropertyMode.Default);

        /// <summary>
        /// ProxySettingの内容を管理する
        /// </summary>
        public ProxySettings ProxySetting = new ProxySettings();

        /// <summary>
        /// パスワードを入力必要か判定する
        /// </summary>
        private bool IsDevicePasswordEnable(DeviceFilterList checkedDeviceList)
        {
            // Cloud connection devices are excluded first. A password is needed when any remaining
            // device has the DeviceMaker value tested and a status other than UnConfigured; an
            // empty list gives false.
            return checkedDeviceList.List.Where(x => x.CommunicationType.Value != CommunicationType.CloudConnection).Any(n => n.DeviceMaker.Value == DeviceMaker.Brother && n.Status.Value != DeviceStatus.UnConfigured);
        }

        /// <summary>
        /// 入力設定を確認します。
        /// </summary>
        /// <returns>正常の場合true</returns>
        private bool CheckSettings()
        {
            // For every index other than 0, the only check is the device password, and only when
            // the password field is enabled.
            if (this.ManageSolutionsSelectedIndex.Value != 0)
            {
                return !this.DevicePasswordIsEnable.Value || this.CheckPassword();
            }
            // Recovery needs no license input and skips the password check entirely.
            if (this.NeedRecovery.Value)
            {
                return true;
            }

            if (this.LicenseCodeIsChecked.Value)
            {
                // An empty text box fails here. Unlike the Continue enable check, this test does
                // not trim, so whitespace-only text reaches the parsing below.
                if (string.IsNullOrEmpty(this.LicenseCode.Value))
                {
                    MessageUtil.ShowMessage(Application.Current.MainWindow, $"{Resources.Common_Application_Title}", $"{Resources.Message_Error_InvalidLicenseFormat}", MessageDialogViewModel.MessageType.Error);
                    return false;
                }

                // Splits on both Windows and Unix line endings and drops empty lines. For example,
                // "A\r\n\r\nB\n" gives ["A", "B"]. The list is stored for the CanWrite handler,
                // which sends it later.
                this.ActivationCodeData = this.LicenseCode.Value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(x => !string.IsNullOrEmpty(x)).ToList();
                foreach (var code in this.ActivationCodeData)
                {
                    // One invalid line rejects the whole input, and the same format error message
                    // is shown as for empty text.
                    if (!LightSolutionUtil.AnalysisCodeData(code))
                    {
                        MessageUtil.ShowMessage(Application.Current.MainWindow, $"{Resources.Common_Application_Title}", $"{Resources.Message_Error_InvalidLicenseFormat}", MessageDialogViewModel.MessageType.Error);
                        return false;
                    }
                }
            }
            else if (this.LicenseFileIsChecked.Value)
            {
                // Only the presence of a path is checked here; existence, size and readability are
                // checked in ContinueCommand.
                if (string.IsNullOrEmpty(this.LicenseFilePath.Value))
                {
                    MessageUtil.ShowMessage(Application.Current.MainWindow, $"{Resources.Common_Application_Title}", $"{Resources.Message_Error_NoLicenseFile}", MessageDialogViewModel.MessageType.Error);
                    return false;
                }
            }

            // Reached after the license input passes; the password check comes last, so license
            // errors are shown first.
            if (this.DevicePasswordIsEnable.Value)
            {
                return this.CheckPassword();
            }
            return true;
        }

        /// <summary>
        /// ManageSolutions模式
        /// </summary>
        /// <param name="configuration">構成情報</param>
        private void ModifyManageSolutions(ConfigurationControl configuration)
        {
            // The insertion order defines the indexes used throughout: 0 solution, 1 custom UI, 2
            // write lock, 3 online registration.
            this.ManageSolutions.Add(Resources.ManageSolutionsUserControl_ComboBoxItem_Solution);
            this.ManageSolutions.Add(Resources.ManageSolutionsUserControl_ComboBoxItem_CustomUi);
            this.ManageSolutions.Add(Resources.ManageSolutionsUserControl_ComboBoxItem_CostomUiWriteLock);
            // The fourth item is added only when the "advanced_mode.enable" key is present and
            // true and AdvancedModeEnable is also set, so without both the list has three items.
            if (configuration.SectionOperationMode.KeyAssignedInfo.TryGetValue("advanced_mode.enable", out var enableAdvanceMode) && enableAdvanceMode
                && configuration.SectionOperationMode.AdvancedModeEnable)
            {
                this.ManageSolutions.Add(Resources.ManageSolutionsUserControl_ComboBoxItem_BOR);
            }
        }
    }
}
