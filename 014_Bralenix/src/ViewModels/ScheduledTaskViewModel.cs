/*
 * Drives the page that assigns profiles to a set of target devices for one of four task kinds: log
 * sending, status notification, master settings and certificate management. The constructor picks
 * the title, hint and visible lists from the task kind. It then wires the reactive commands and
 * subscriptions to shared state: the inherited TargetDeviceList and Config, and the profile
 * collections. UpdateProfileList rebuilds those collections from Config or the passed profile
 * lists. Apply pushes the chosen profiles to PlatformAccess and, on success, navigates back
 * through ResultObservable. The settings dialogs and external setting updates replace Config and
 * refresh the lists the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// &lt;ビューモデル&gt;ログ送信先設定作成ページ
    /// </summary>
    public class ScheduledTaskViewModel : CreateTaskCommonViewModel
	{
        /// <summary>
        /// ページタイトル
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// 確定ボタン
        /// </summary>
        public ReactiveCommand ApplyCommand { get; }

        /// <summary>
        /// 確定ボタン押下の結果
        /// </summary>
        private readonly Subject<bool> SendDeviceStatusCommandResultSubject = new Subject<bool>();

        /// <summary>
        /// 確定ボタン押下の結果
        /// </summary>
        public IObservable<bool> SendDeviceStatusCommandObservable { get; }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 待機ダイアログを閉じる通知
        /// </summary>
        private readonly Subject<bool> CloseSubject = new Subject<bool>();

        /// <summary>
        /// 設定ファイル更新時の結果
        /// </summary>
        private IObservable<(CallbackResult Result, bool IsDeleted)> UpdateSettingObservable { get; }

        /// <summary>
        /// 対象デバイスリスト変更の購読
        /// </summary>
        private IDisposable TargetDeviceListSubscribe { get; }

        /// <summary>
        /// 設定ファイル更新の購読
        /// </summary>
        private IDisposable UpdateSettingSubscribe { get; }

        /// <summary>
        /// プロファイルリスト
        /// </summary>
        public ReactiveProperty<ObservableCollection<ProfileItemViewModel>> ProfileList { get; } = new ReactiveProperty<ObservableCollection<ProfileItemViewModel>>(new ObservableCollection<ProfileItemViewModel>());

        /// <summary>
        /// DMSプロファイルリスト
        /// </summary>
        public ReactiveCollection<DeviceMasterSettingsProfileViewModel> DmsProfileList { get; } = new ReactiveCollection<DeviceMasterSettingsProfileViewModel>();

        /// <summary>
        /// MCプロファイルリスト
        /// </summary>
        public ReactiveCollection<ManageCertificateProfileViewModel> McProfileList { get; } = new ReactiveCollection<ManageCertificateProfileViewModel>();

        /// <summary>
        /// 選択中のDMSプロファイル
        /// </summary>
        public ReactiveProperty<DeviceMasterSettingsProfileViewModel> SelectedDmsProfile { get; } = new ReactiveProperty<DeviceMasterSettingsProfileViewModel>();

        /// <summary>
        /// 選択中のMCプロファイル
        /// </summary>
        public ReactiveProperty<ManageCertificateProfileViewModel> SelectedMcProfile { get; } = new ReactiveProperty<ManageCertificateProfileViewModel>();

        /// <summary>
        /// ヒントメッセージ
        /// </summary>
        public ReactiveProperty<string> Hint { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// Smtp設定ボタンの表示状態
        /// </summary>
        public ReactiveProperty<Visibility> SmtpSettingButtonVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        /// <summary>
        /// Smtp設定メッセージの表示状態
        /// </summary>
        public ReactiveProperty<Visibility> SmtpSettingMessageVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        /// <summary>
        /// DMSプロファイルリストの表示状態
        /// </summary>
        public ReactiveProperty<Visibility> DmsListVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        /// <summary>
        /// MCプロファイルリストの表示状態
        /// </summary>
        public ReactiveProperty<Visibility> McListVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        /// <summary>
        /// プロファイル選択状態が変更になったときのアクション
        /// </summary>
        public ReactiveCommand ProfileSelectionChangedCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// SMTP設定リンクを押した時のアクション
        /// </summary>
        public ReactiveCommand EditSmtpSettingsCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// プロファイル編集リンクを押した時のアクション
        /// </summary>
        public ReactiveCommand EditProfileCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="mainWindowService">メインウィンドウサービス</param>
        /// <param name="pageNavigationService">ページナビゲーションサービス</param>
        /// <param name="checkedDeviceList">選択済みデバイスリスト</param>
        /// <param name="allDeviceList">現在のデバイスリスト</param>
        /// <param name="configuration">設定ファイル</param>
        /// <param name="type">遷移元</param>
        public ScheduledTaskViewModel(MainWindowService mainWindowService, IPageNavigationService pageNavigationService, DeviceFilterList checkedDeviceList, ObservableCollection<DeviceDataVm> allDeviceList, ConfigurationControl configuration, CreateTaskType type)
            : base(pageNavigationService, checkedDeviceList, configuration)
		{
            // The task kind decides which list the page shows. Log and status pages use the
            // check-box ProfileList; master-settings and certificate pages use the single-choice
            // DmsProfileList or McProfileList.
            switch (type)
            {
                case CreateTaskType.SendDeviceLog:
                    Title = Resources.Common_Task_Log;
                    Hint.Value = Resources.Common_Text_Hint_SetEmailServer1 + " " + Resources.ScheduledTaskPage_TextBlock_Hint2_Log;
                    // Log and status tasks do no per-device support check, so every target device
                    // gets SupportCollapsed.
                    TargetDeviceList.List.ToList().ForEach(SupportCollapsed);
                    break;
                case CreateTaskType.SendDeviceStatus:
                    Title = Resources.Common_Task_Notification;
                    Hint.Value = Resources.Common_Text_Hint_SetEmailServer1 + " " + Resources.ScheduledTaskPage_TextBlock_Hint2_Ntf;
                    TargetDeviceList.List.ToList().ForEach(SupportCollapsed);
                    break;
                case CreateTaskType.DeviceMasterSettings:
                    Title = Resources.Common_Task_MasterSettings;
                    Hint.Value = string.Empty;
                    DmsListVisibility.Value = Visibility.Visible;
                    MainWindowViewModel.GlobalDmsProfileList.ForEach(p => DmsProfileList.Add(new DeviceMasterSettingsProfileViewModel(p)));
                    // The property object is replaced, not just its Value, so this must run before
                    // ApplyCommand is built, because CombineLatest subscribes to whichever
                    // instance exists at that point. The initial pick is the profile whose Id
                    // matches the first checked device's profile Id, or null.
                    SelectedDmsProfile = new ReactiveProperty<DeviceMasterSettingsProfileViewModel>(DmsProfileList.FirstOrDefault(p => p.Id.Value == checkedDeviceList.List.FirstOrDefault()?.DeviceMasterSettingsProfileId.Value));
                    SetSupportVisibility();
                    // Re-evaluates support whenever the target device collection changes. The
                    // subscription is kept so DisposeIObservable can release it; on log and status
                    // pages it stays null.
                    TargetDeviceListSubscribe = TargetDeviceList.List.ToCollectionChanged()
                        .Subscribe(a => SetSupportVisibility());
                    break;
                case CreateTaskType.ManageCertificate:
                    Title = Resources.Common_Task_ManageCertificate;
                    Hint.Value = string.Empty;
                    McListVisibility.Value = Visibility.Visible;
                    MainWindowViewModel.GlobalMcProfileList.ForEach(p => McProfileList.Add(new ManageCertificateProfileViewModel(p)));
                    SelectedMcProfile = new ReactiveProperty<ManageCertificateProfileViewModel>(McProfileList.FirstOrDefault(p => p.Id.Value == checkedDeviceList.List.FirstOrDefault()?.ManageCertificateProfileId.Value));
                    SetCertSupportVisibility();
                    TargetDeviceListSubscribe = TargetDeviceList.List.ToCollectionChanged()
                        .Subscribe(a => SetCertSupportVisibility());
                    break;
                default:
                    Title = string.Empty;
                    Hint.Value = string.Empty;
                    break;
            }

            // CanExecute turns false only when ProfileList is empty and a non-empty DMS or MC list
            // has no selection. For example, a master-settings page with two DMS profiles and
            // nothing selected is disabled. A log page whose DMS and MC lists are empty stays
            // enabled even with no profiles.
            ApplyCommand = ProfileList.CombineLatest(SelectedDmsProfile, SelectedMcProfile,
                (profileList, selectedDmsProfile, selectedMcProfile) =>
                {
                    if ((profileList == null || profileList.Count == 0) &&
                        ((DmsProfileList.Count > 0 && selectedDmsProfile == null) ||
                         (McProfileList.Count > 0 && selectedMcProfile == null)))
                    {
                        return false;
                    }

                    return true;
                }).ToReactiveCommand();

            ApplyCommand.Subscribe(async _ =>
            {
                // Profiles whose IsSelect is null (mixed state) fall in neither list, so each
                // device keeps or lacks them exactly as before.
                var selectedProfile = ProfileList.Value.Where(p => p.IsSelect.Value == true).Select(p => p.Id).ToList();
                var unSelectedProfile = ProfileList.Value.Where(p => p.IsSelect.Value == false).Select(p => p.Id).ToList();
                var machineInfoList = new Dictionary<string, List<string>>();

                var isServerError = false;

                // Each device's profile set becomes its old set, plus every checked Id it lacked,
                // minus every unchecked Id. The full resulting list per MachineId is then sent in
                // one call.
                if (type == CreateTaskType.SendDeviceStatus)
                {
                    TargetDeviceList.List.ToList().ForEach(dev =>
                    {
                        selectedProfile.ForEach(x =>
                        {
                            if (!dev.NotificationProfiles.Contains(x))
                            {
                                dev.NotificationProfiles.Add(x);
                            }
                        });
                        unSelectedProfile.ForEach(x =>
                        {
                            dev.NotificationProfiles.Remove(x);
                        });
                        // Dictionary.Add throws on a repeated key, so each target device must have
                        // a distinct MachineId.
                        machineInfoList.Add(dev.MachineId.Value, dev.NotificationProfiles.ToList());
                    });

                    // The async lambda is run through the dispatcher inside Task.Run and awaited,
                    // so isServerError is set by the time the check below reads it. CloseSubject
                    // is signalled on both outcomes; the error dialog follows only on failure.
                    await Task.Run(() =>
                        Application.Current.Dispatcher.Invoke(async () =>
                        {
                            isServerError = !await PlatformAccess.Instance.SetNotificationProfileIdAsync(machineInfoList).ConfigureAwait(true);

                            if (isServerError)
                            {
                                CloseSubject.OnNext(true);

                                new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                            }
                            else
                            {
                                CloseSubject.OnNext(true);
                            }
                        })).ConfigureAwait(true);

                    // The waiting dialog is shown only after a successful server call, and it is
                    // tied to CloseSubject.
                    if (isServerError == false)
                    {
                        Application.Current.Dispatcher.Invoke(() => mainWindowService.ShowWaitingDialog(CloseSubject, true));
                    }
                }
                else if (type == CreateTaskType.SendDeviceLog)
                {
                    // Same merge as the status branch, applied to DeviceLogProfiles and sent with
                    // SetDeviceLogProfileIdAsync.
                    TargetDeviceList.List.ToList().ForEach(dev =>
                    {
                        selectedProfile.ForEach(x =>
                        {
                            if (!dev.DeviceLogProfiles.Contains(x))
                            {
                                dev.DeviceLogProfiles.Add(x);
                            }
                        });
                        unSelectedProfile.ForEach(x =>
                        {
                            dev.DeviceLogProfiles.Remove(x);
                        });
                        machineInfoList.Add(dev.MachineId.Value, dev.DeviceLogProfiles.ToList());
                    });

                    await Task.Run(() =>
                        Application.Current.Dispatcher.Invoke(async () =>
                        {
                            isServerError = !await PlatformAccess.Instance.SetDeviceLogProfileIdAsync(machineInfoList).ConfigureAwait(true);

                            if (isServerError)
                            {
                                CloseSubject.OnNext(true);

                                new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                            }
                            else
                            {
                                CloseSubject.OnNext(true);
                            }
                        })).ConfigureAwait(true);

                    if (isServerError == false)
                    {
                        Application.Current.Dispatcher.Invoke(() => mainWindowService.ShowWaitingDialog(CloseSubject, true));
                    }
                }
                else if (type == CreateTaskType.ManageCertificate)
                {
                    // With no certificate profile selected, no server call is made and
                    // isServerError stays false, so the code below still updates config and
                    // reports success.
                    if (this.SelectedMcProfile.Value != null)
                    {
                        await Task.Run(() =>
                            Application.Current.Dispatcher.Invoke(async () =>
                            {
                                // Every target device gets the same certificate profile, sent as
                                // the MachineId list plus the profile's Id and name.
                                isServerError = !await PlatformAccess.Instance.SetManageCertificateProfileIdAsync(this.TargetDeviceList.List.Select(d => d.MachineId.Value).ToList(), this.SelectedMcProfile.Value.Id.Value, this.SelectedMcProfile.Value.ProfileName.Value).ConfigureAwait(true);

                                if (isServerError)
                                {
                                    CloseSubject.OnNext(true);

                                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                }
                                else
                                {
                                    CloseSubject.OnNext(true);
                                }
                            })).ConfigureAwait(true);

                        if (isServerError == false)
                        {
                            Application.Current.Dispatcher.Invoke(() => mainWindowService.ShowWaitingDialog(CloseSubject, true));
                        }
                    }
                }
                else
                {
                    // Any task kind not matched above lands here and is handled as master
                    // settings. With no DMS profile selected nothing is sent, and the result
                    // counts as success.
                    if (this.SelectedDmsProfile.Value != null)
                    {
                        await Task.Run(() =>
                            Application.Current.Dispatcher.Invoke(async () =>
                            {
                                isServerError = !await PlatformAccess.Instance.SetDeviceMasterSettingsProfileIdAsync(this.TargetDeviceList.List.Select(d => d.MachineId.Value).ToList(), this.SelectedDmsProfile.Value.Id.Value).ConfigureAwait(true);

                                if (isServerError)
                                {
                                    CloseSubject.OnNext(true);

                                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                }
                                else
                                {
                                    CloseSubject.OnNext(true);
                                }
                            })).ConfigureAwait(true);

                        if (isServerError == false)
                        {
                            Application.Current.Dispatcher.Invoke(() => mainWindowService.ShowWaitingDialog(CloseSubject, true));
                        }
                    }
                }

                // Reports the outcome through SendDeviceStatusCommandResultSubject. Only true
                // leads to navigation, because ResultObservable filters out false. Config is
                // refreshed only after success.
                if (isServerError)
                {
                    Logger.Debug(LogCategory.User, Title);

                    SendDeviceStatusCommandResultSubject.OnNext(false);
                }
                else
                {
                    PlatformAccess.Instance.UpdateConfig();

                    Logger.Debug(LogCategory.User, Title);

                    SendDeviceStatusCommandResultSubject.OnNext(true);
                }
            });

            SendDeviceStatusCommandObservable = SendDeviceStatusCommandResultSubject;

            // Both a successful apply and a cancel end in GoBack. Publish with RefCount shares one
            // upstream subscription, so GoBack runs once per event however many observers
            // subscribe, provided at least one is connected.
            ResultObservable = Observable.Merge(
                    SendDeviceStatusCommandObservable.Where(n => n).Select(_ => true),
                    CancelCommand.Select(_ => false))
                .Do(_ => pageNavigationService?.GoBack())
                .Publish()
                .RefCount();

		    // Changing a profile's IsSelect does not notify ProfileList itself. Forcing a
		    // notification re-runs the visibility subscription and the ApplyCommand CanExecute
		    // evaluation.
		    ProfileSelectionChangedCommand.Subscribe(() => { this.ProfileList.ForceNotify(); });

            EditSmtpSettingsCommand.Subscribe(async () =>
            {
                (var isOk, var x, var newDmsProfile, var newMcProfile) = mainWindowService.ShowApplicationSettings(DeepCopyHelper.DeepCopy(Config), MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList, ApplicationSettingType.EmailServer, allDeviceList, false);

                if (isOk)
                {
                    var closeSubj = new Subject<bool>();
                    var isDone = false;

                    // Task.Run is not awaited here, so the wait dialog opens while the settings
                    // are applied below, and closeSubj closes it afterwards. It is not opened once
                    // they are applied.
                    Task.Run(() => Application.Current.Dispatcher.Invoke(() => { if (!isDone) mainWindowService.ShowWaitingDialog(closeSubj, true); }));

                    // Config must be replaced before UpdateProfileList runs, because that method
                    // reads the profile sections from Config.
                    Config = x;

                    UpdateProfileList(type, newDmsProfile, newMcProfile);

                    // Awaited before the DMS and MC handlers, so those run after the general
                    // setting change has completed.
                    await this.SettingChangedAction(Config).ConfigureAwait(true);
                    DmsSettingChangedAction(newDmsProfile);
                    McSettingChangedAction(newMcProfile);

                    // Set before closeSubj fires, so a waiting-dialog call that has not yet run
                    // sees isDone and never opens.
                    isDone = true;
                    closeSubj.OnNext(true);
                }
            });

            EditProfileCommand.Subscribe(async () =>
            {
                // Maps the page's task kind to the settings tab to open; an unknown kind returns
                // without opening the dialog.
                ApplicationSettingType settingType;

                switch (type)
                {
                    case CreateTaskType.SendDeviceLog:
                        settingType = ApplicationSettingType.SendDeviceLog;
                        break;
                    case CreateTaskType.SendDeviceStatus:
                        settingType = ApplicationSettingType.SendDeviceStatus;
                        break;
                    case CreateTaskType.DeviceMasterSettings:
                        settingType = ApplicationSettingType.DeviceMasterSettings;
                        break;
                    case CreateTaskType.ManageCertificate:
                        settingType = ApplicationSettingType.ManageCertificate;
                        break;
                    default:
                        return;
                }

                (var isOk, var x, var newDmsProfile, var newMcProfile) = mainWindowService.ShowApplicationSettings(DeepCopyHelper.DeepCopy(Config), MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList, settingType, allDeviceList, false);

                if (isOk)
                {
                    var closeSubj = new Subject<bool>();
                    var isDone = false;

                    // Task.Run is not awaited here, so the wait dialog opens while the settings
                    // are applied below, and closeSubj closes it afterwards. It is not opened once
                    // they are applied.
                    Task.Run(() => Application.Current.Dispatcher.Invoke(() => { if (!isDone) mainWindowService.ShowWaitingDialog(closeSubj, true); }));

                    Config = x;

                    UpdateProfileList(type, newDmsProfile, newMcProfile);

                    await this.SettingChangedAction(Config).ConfigureAwait(true);
                    DmsSettingChangedAction(newDmsProfile);
                    McSettingChangedAction(newMcProfile);

                    isDone = true;
                    closeSubj.OnNext(true);
                }
            });

            // Recomputes the SMTP button and message visibility each time ProfileList notifies,
            // which happens after every rebuild and selection change.
            ProfileList.Subscribe(x =>
            {
                // On a log page this is true when at least one checked profile matches, by Id, a
                // configured log profile with OutputEmail set. For example, checking only profiles
                // without email output gives false.
                bool isLogType = type == CreateTaskType.SendDeviceLog && x.Where(p => p.IsSelect.Value == true)
                                     .Join(Config.SectionDeviceLogProfile, p => p.Id, deviceLog => deviceLog.Id,
                                         (profile, deviceLog) => new
                                         {
                                             profile,
                                             deviceLog
                                         })
                                     .Where(t => t.deviceLog.OutputEmail).ToList().Count > 0;

                // The status page shows the button whenever any profile is checked. The log page
                // shows it only when isLogType holds, which already implies an email-output
                // profile exists and one is checked.
                this.SmtpSettingButtonVisibility.Value = ((type == CreateTaskType.SendDeviceLog && Config.SectionDeviceLogProfile.Any(deviceLog => deviceLog.OutputEmail)) || type == CreateTaskType.SendDeviceStatus) && this.ProfileList.Value.Count(n => n.IsSelect.Value == true) > 0 && (type == CreateTaskType.SendDeviceStatus || isLogType) ? Visibility.Visible : Visibility.Collapsed;

                // Blocks on the OAuth lookup; a null result counts as invalid OAuth data.
                var data = PlatformAccess.Instance.GetOAuthData().Result ?? new OAuthData { IsValid = false };

                // The warning appears only alongside the button, and only when the chosen mail
                // method is unusable: SMTP with an empty server name, or OAuth2 whose data is not
                // valid.
                this.SmtpSettingMessageVisibility.Value = ((Config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.Smtp && Config.SectionSmtpSettings.ServerName == string.Empty) || (Config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth2 && data.IsValid == false)) && this.SmtpSettingButtonVisibility.Value == Visibility.Visible && (CreateTaskType.SendDeviceStatus == type || isLogType) ? Visibility.Visible : Visibility.Collapsed;
            });

            UpdateSettingObservable = DbModule.Current.UpdateApplicationSettingObservable;

            // Updates are observed on the UI dispatcher because the handler replaces Config and
            // device view models that the page binds to. Non-success callbacks are ignored.
            UpdateSettingSubscribe = UpdateSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(async x =>
            {
                if (x.Result != CallbackResult.Success)
                {
                    return;
                }

                // Config is replaced only when the reload reports success; otherwise the current
                // Config is kept.
                var (loadedConfig, isLoaded, _) = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, "", Config, null);

                if (isLoaded)
                {
                    Config = loadedConfig;
                }

                // When something was deleted, the device data is fetched again so stale profile
                // Ids disappear from the target devices. A null result is treated as a database
                // access failure and exits.
                if (x.IsDeleted)
                {
                    var devices = await PlatformAccess.Instance.GetDeviceAsync((List<string>)null).ConfigureAwait(true);

                    if (devices == null)
                    {
                        await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                        return;
                    }

                    // Keeps only devices that were already targets, matched by MachineId. Each one
                    // is rebuilt from the fresh data, and any device that is no longer executable
                    // under the current Azure master mode is dropped.
                    TargetDeviceList.ChangeList(devices
                        .Where(n => TargetDeviceList.List.Any(dev => dev.MachineId.Value == n.MachineId))
                        .Select(n =>
                        {
                            var device = new DeviceDataVm(DeepCopyHelper.DeepCopy(n));
                            // The view model's profile collections are cleared and refilled from
                            // the fresh device record, so they hold exactly the server's current
                            // Ids.
                            device.DeviceLogProfiles.Clear();
                            device.NotificationProfiles.Clear();
                            n.DeviceLogProfiles.ToList().ForEach(device.DeviceLogProfiles.Add);
                            n.NotificationProfiles.ToList().ForEach(device.NotificationProfiles.Add);
                            return device;
                        })
                        .Where(d => DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, configuration.SectionAzureConnect.IsAzureMasterMode()))
                        .ToList());
                }

                // Rebuilds the lists from the reloaded Config and the global DMS and MC profiles.
                UpdateProfileList(type, MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList);
            });

            // Initial fill of the lists. On DMS and MC pages this clears the lists built earlier
            // in the constructor and falls back to the first profile if nothing matched.
            UpdateProfileList(type, MainWindowViewModel.GlobalDmsProfileList, MainWindowViewModel.GlobalMcProfileList);
        }

        /// <summary>
        /// OnIObservableをDisposeする
        /// </summary>
        public void DisposeIObservable()
        {
            // The null checks cover log and status pages, where TargetDeviceListSubscribe is never
            // assigned; the base class Dispose runs last.
            TargetDeviceListSubscribe?.Dispose();
            UpdateSettingSubscribe?.Dispose();
            Dispose();
        }

	    /// <summary>
        /// DMS/MCの対応状況に応じて、表示・非表示を切り替える
        /// </summary>
        private void SetSupportVisibility()
	    {
	        // A device counts as supported for master settings when its SchemaVersion is above 0.
	        // The page-level notice is visible if any target device ends up unsupported.
	        TargetDeviceList.List.ToList().ForEach(d =>
	        {
	            if (d.SchemaVersion.Value > 0)
	            {
	                SupportCollapsed(d);
	            }
	            else
	            {
	                SupportVisible(d, false);
	            }
	        });
	        
            // With no target devices, All returns true and the notice stays collapsed.
            this.SupportVisibility.Value = TargetDeviceList.List.ToList().All(d => d.IsSupported.Value) ?
                Visibility.Collapsed : Visibility.Visible;
	    }

        /// <summary>
        /// デバイスの使えるMCフォルダに応じて、表示・非表示を切り替える
        /// </summary>
        private void SetCertSupportVisibility()
	    {
	        TargetDeviceList.List.ToList().ForEach(d =>
	        {
                // A device is supported for certificates only if all three hold: certification
                // capability Supported, a connection other than USB, and SchemaVersion of at least
                // 1. For example, a supported USB device still counts as unsupported.
                if (d.PhoenixCapability.Value.CertificationInfo == PhoenixCapability.CapabilityStatus.Supported && !(d.DeviceDataCopy.ConnectionType == ConnectionType.Usb) && d.SchemaVersion.Value >= 1)
	            {
                    SupportCollapsed(d);
	            }
	            else
	            {
                    SupportVisible(d, false);
	            }
	        });

	        this.SupportVisibility.Value = TargetDeviceList.List.ToList().All(d => d.IsSupported.Value) ?
                Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// プロファイルリスト、プロファイル選択状態を更新
        /// </summary>
        /// <param name="type">画面タイプ</param>
        /// <param name="dmsProfileList">DMSプロファイルリスト</param>
        /// <param name="mcProfileList">MCプロファイルリスト</param>
        private void UpdateProfileList(CreateTaskType type, List<DeviceMasterSettingsProfile> dmsProfileList, List<ManageCertificateProfile> mcProfileList)
        {
            // This list stays empty for DMS and MC pages, so the loop below adds nothing there and
            // the final removal empties ProfileList.
            var profiles = new List<Tuple<string, string>>();

            switch (type)
            {
                case CreateTaskType.SendDeviceLog:
                    profiles = Config.SectionDeviceLogProfile.Select(n => new Tuple<string, string>(n.Id, n.Name)).ToList();
                    break;
                case CreateTaskType.SendDeviceStatus:
                    profiles = Config.SectionDeviceStatusProfile.Select(n => new Tuple<string, string>(n.Id, n.Name)).ToList();
                    break;
                case CreateTaskType.DeviceMasterSettings:
                    DmsProfileList.Clear();
                    dmsProfileList.ForEach(p => DmsProfileList.Add(new DeviceMasterSettingsProfileViewModel(p)));
                    // Keeps the profile assigned to the first target device if it still exists;
                    // otherwise it takes the first profile, and null when the list is empty.
                    SelectedDmsProfile.Value = DmsProfileList.FirstOrDefault(p => p.Id.Value == TargetDeviceList.List.FirstOrDefault()?.DeviceMasterSettingsProfileId.Value) ?? DmsProfileList.FirstOrDefault();
                    break;
                case CreateTaskType.ManageCertificate:
                    McProfileList.Clear();
                    mcProfileList.ForEach(p => McProfileList.Add(new ManageCertificateProfileViewModel(p)));
                    SelectedMcProfile.Value = McProfileList.FirstOrDefault(p => p.Id.Value == TargetDeviceList.List.FirstOrDefault()?.ManageCertificateProfileId.Value) ?? McProfileList.FirstOrDefault();
                    break;
                default:
                    return;
            }

            foreach (var profile in profiles)
            {
                bool? isSelect;

                // The check state is tri-state across target devices: true if every device has the
                // profile, null if only some do, and false if none do. For example, a profile on
                // two of three devices gets null. With no target devices, All is true, so every
                // profile starts checked.
                if (TargetDeviceList.List.All(n => type == CreateTaskType.SendDeviceStatus ? n.NotificationProfiles.Contains(profile.Item1) : n.DeviceLogProfiles.Contains(profile.Item1)))
                {
                    isSelect = true;
                }
                else if (TargetDeviceList.List.Any(n => type == CreateTaskType.SendDeviceStatus ? n.NotificationProfiles.Contains(profile.Item1) : n.DeviceLogProfiles.Contains(profile.Item1)))
                {
                    isSelect = null;
                }
                else
                {
                    isSelect = false;
                }

                // Existing entries keep their current check state and only get their name
                // refreshed, so a user's unsaved selection survives a settings reload. Only new
                // profiles take the computed isSelect.
                var x = ProfileList.Value.FirstOrDefault(n => n.Id == profile.Item1);

                if (x != null)
                {
                    x.Name.Value = profile.Item2;
                }
                else
                {
                    ProfileList.Value.Add(new ProfileItemViewModel(profile.Item2, profile.Item1, type, isSelect));
                }
            }

            // Drops entries whose Id no longer appears in the current profile source, then
            // notifies so the visibility and apply-state logic see the rebuilt collection.
            ProfileList.Value.Where(p => profiles.All(n => n.Item1 != p.Id)).ToList().ForEach(n => { ProfileList.Value.Remove(n); });
            ProfileList.ForceNotify();
        }
    }
}
