/*
 * Runs the application settings window. It builds one child view model per settings page from a
 * shared ConfigurationControl and the profile lists. GetResult or GetResultClientSetting writes
 * each page's edited values back into that object, and CheckErrorSetting validates them before the
 * window is accepted. The full constructor also waits for device-list and error-list
 * write-permission results from DbModule, and it reloads its baselines when a settings update
 * succeeds. The ClientSetting constructor hides most pages. In both modes the window's Closing
 * handler compares the current values against deep-copied baselines to decide whether to prompt,
 * save or restart, and the backup/restore page calls the three Update*Vm methods to swap page view
 * models after an import.
 */
namespace Bralenix.ViewModels
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using System.Windows;

    using Bralenix.Models;
    using Bralenix.Models.Configurations;
    using Bralenix.Properties;
    using Bralenix.Services;

    using Livet;

    using Reactive.Bindings;

    using Umbrella.Common.ApplicationCommunication.PlatformAccess;
    using Umbrella.Common.Data.AutoProvisioning;
    using Umbrella.Common.Data.Azure;
    using Umbrella.Common.Data.ConfigurationControl;
    using Umbrella.Common.Data.DeviceActionScenario;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Util;

    using UmbrellaUIModules.ViewModels;

    #endregion

    /// <summary>
    /// Window-level view model whose ReactiveProperty page slots can be replaced at run time, so
    /// code that reaches into a page always goes through .Value at the moment of use rather than
    /// holding a page instance.
    /// </summary>
    public class ApplicationSettingsWindowViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        ///     Điều khiển cửa sổ ẩn hoặc hiện.
        /// </summary>
        private readonly IApplicationSettingWindowService _windowService;

        /// <summary>
        ///     Cửa sổ cài đặt.
        /// </summary>
        private readonly Window _appSettingsWindow;

        /// <summary>
        ///     Hàm khởi động lại chương trình.
        /// </summary>
        private readonly Action _restartApp;

        /// <summary>
        ///     Có error hay không
        /// </summary>
        private bool _hasError;

        /// <summary>
        ///     Có đọc file ini hay không
        /// </summary>
        private bool _isIniFileImported;

        /// <summary>
        ///     Settings shared between the setting pages.
        /// </summary>
        private readonly ApplicationSettingsShareViewModel _applicationSettingsShare = new ApplicationSettingsShareViewModel();
        #endregion

        #region Properties

        /// <summary>
        ///     Tab được chọn.
        /// </summary>
        public ReactiveProperty<int> SelectedTab { get; }

        /// <summary>
        ///     Notification of application setting updates.
        /// </summary>
        private IObservable<(CallbackResult, bool)> UpdateApplicationSettingObservable { get; }

        /// <summary>
        ///     Subscription to application setting updates.
        /// </summary>
        private IDisposable UpdateApplicationSettingSubscribe { get; }

        /// <summary>
        ///     Subscription to the device list write permission check.
        /// </summary>
        public IDisposable CanWriteDeviceList { get; set; }

        /// <summary>
        ///     Subscription to the error device list write permission check.
        /// </summary>
        public IDisposable CanWriteErrorDeviceList { get; set; }

        /// <summary>
        ///     Tiêu đề cửa sổ.
        /// </summary>
        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>(
            Resources.ApplicationSettingsDlg_Title,
            ReactivePropertyMode.Default);

        /// <summary>
        ///     Hiển thị chữ trên nút chấp nhận.
        /// </summary>
        public ReactiveProperty<string> AcceptBtnText { get; } = new ReactiveProperty<string>(
            Resources.Common_Button_OK,
            ReactivePropertyMode.Default);

        /// <summary>
        /// nút chấp nhận
        /// </summary>
        public ReactiveCommand AcceptCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// nút hủy
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// General
        /// </summary>
        public ReactiveProperty<GeneralViewModel> GeneralVm { get; }

        /// <summary>
        /// Security
        /// </summary>
        public ReactiveProperty<SecurityViewModel> SecurityVm { get; }

        /// <summary>
        /// DeviceMasterSettings
        /// </summary>
        public ReactiveProperty<DeviceMasterSettingsViewModel> DeviceMasterSettingsVm { get; }

        /// <summary>
        /// ManageCertificate
        /// </summary>
        public ReactiveProperty<ManageCertificateViewModel> ManageCertificateVm { get; }

        /// <summary>
        /// 送信するログ
        /// </summary>
        public ReactiveProperty<SendDeviceLogViewModel> SendDeviceLogVm { get; }

        /// <summary>
        /// デバイスステータスを送信
        /// </summary>
        public ReactiveProperty<SendDeviceStatusViewModel> SendDeviceStatusVm { get; }

        /// <summary>
        /// メール送信サーバー
        /// </summary>
        public ReactiveProperty<EmailServerSettingViewModel> EmailServerSettingVm { get; }

        /// <summary>
        /// ネットワーク
        /// </summary>
        public ReactiveProperty<NetworkViewModel> NetworkVm { get; }

        /// <summary>
        /// 情報
        /// </summary>
        public ReactiveProperty<InformationViewModel> InformationVm { get; }

        /// <summary>
        /// ツール
        /// </summary>
        public ReactiveProperty<ToolsViewModel> ToolsVm { get; }

        /// <summary>
        /// バックアップ/リストア
        /// </summary>
        public ReactiveProperty<BackupAndRestoreViewModel> BackupAndRestoreVm { get; }

        /// <summary>
        /// ソリューション
        /// </summary>
        public ReactiveProperty<SolutionViewModel> SolutionVm { get; }
        
        /// <summary>
        /// デバイスリスト
        /// </summary>
        public ReactiveProperty<SendDeviceListUserControlViewModel> SendDeviceListUserControlVm { get; }

        /// <summary>
        /// Danh sách lỗi.
        /// </summary>
        public ReactiveProperty<SendDeviceListErrorConnectionViewModel> SendDeviceListErrorConnectionVm { get; }      
        
        /// <summary>
        /// Method discovery device
        /// </summary>
        public ReactiveProperty<DeviceDiscoveryMethodViewModel> DeviceDiscoveryMethodVm { get; }

        /// <summary>
        /// Schedule discovery device
        /// </summary>
        public ReactiveProperty<DeviceDiscoveryScheduleViewModel> DeviceDiscoveryScheduleVm { get; }

        /// <summary>
        /// Azure Connection
        /// </summary>
        public ReactiveProperty<AzureProfileViewModel> AzureProfileViewModel { get; }

        /// <summary>
        /// Khóa chế độ cài đặt.
        /// </summary>
        public ReactiveProperty<bool> IsSettingLockMode { get; } = new ReactiveProperty<bool>();

        /// <summary>
        /// 送信するログ
        /// </summary>
        public ReactiveProperty<SendApplicationLogViewModel> SendApplicationLogVm { get; }

        /// <summary>
        /// Hiển thị Error badge.
        /// </summary>
        public ReactiveProperty<Visibility> ErrorBadgeShow { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed, ReactivePropertyMode.Default);

        /// <summary>
        /// Trả về true nếu lưu setting, false nếu không lưu, hoặc chưa.
        /// </summary>
        private bool IsAccept { get; set; }

        /// <summary>
        /// Sự kiện đóng form.
        /// </summary>
        private Subject<bool> CloseSubject { get; } = new Subject<bool>();

        /// <summary>
        /// Settings being edited.
        /// </summary>
        private ConfigurationControl Settings { get; set; }

        /// <summary>
        /// Device master settings profiles being edited.
        /// </summary>
        private List<DeviceMasterSettingsProfile> DmsProfileList { get; set; }

        /// <summary>
        /// Certificate management profiles being edited.
        /// </summary>
        private List<ManageCertificateProfile> McProfileList { get; set; }
        #endregion

        #region Methods

        #region Constructor

        /// <summary>
        /// Full-settings constructor. The type argument picks the initial tab. The lists and
        /// settings passed in are the caller's own objects: pages and GetResult edit them in place.
        /// The closing baselines are separate copies made before any page is built. The showMessage
        /// delegate's bool? result is treated as confirmed only when it is true.
        /// </summary>
        public ApplicationSettingsWindowViewModel(
            ApplicationSettingType type,
            List<DeviceMasterSettingsProfile> dmsProfileList,
            List<ManageCertificateProfile> mcProfileList,
            ConfigurationControl settings,
            System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm> allDeviceList,
            IApplicationSettingWindowService windowService,
            Func<string, MessageDialogViewModel.MessageType, bool?> showMessage,
            Action restart,
            Window appSettingsWindow,
            bool supportSolution)
        {
            // The window and restart action are kept in fields because the Closing handler, the
            // permission callbacks and the rebuilt BackupAndRestoreViewModel in UpdateSettingVm
            // all need them after construction.
            this._appSettingsWindow = appSettingsWindow;
            this._restartApp = restart;

            this.Settings = settings;
            this._windowService = windowService;
            
            // Baseline for the unsaved-changes check. It is a captured local, not a field, so only
            // the Closing handler and the update-notification handler below can see or replace it.
            var backupSetting = DeepCopyHelper.DeepCopy(settings);
            // These copies are new lists holding the same profile instances as the caller's lists,
            // so adding, removing or replacing a profile shows up as a difference at close.
            var backupDmsSetting = new List<DeviceMasterSettingsProfile>(dmsProfileList);
            var backupMcSetting = new List<ManageCertificateProfile>(mcProfileList);

            // The ApplicationSettingType value is cast to int so that it can bind directly to the
            // tab control's selected index.
            this.SelectedTab = new ReactiveProperty<int>((int)type, ReactivePropertyMode.Default);
            // The callback lets the General page write IsSettingLockMode. GetResult later copies
            // that flag into the matching Azure profile in Master mode.
            this.GeneralVm = new ReactiveProperty<GeneralViewModel>(
                new GeneralViewModel(this._windowService, settings, x => { this.IsSettingLockMode.Value = x; }));

            // The page receives a delegate instead of a snapshot. Each call runs the whole
            // GetResult collection, so every page's current values are written into Settings
            // first.
            this.AzureProfileViewModel = new ReactiveProperty<AzureProfileViewModel>(
                new AzureProfileViewModel(
                    this.Settings,
                    () => this.GetResult().settings));
            this.SecurityVm = new ReactiveProperty<SecurityViewModel>(
                new SecurityViewModel(windowService, settings.SectionSecurity));
            // The email server page and the network page share _applicationSettingsShare; the two
            // subscriptions further down forward what the share publishes to the other pages.
            this.EmailServerSettingVm = new ReactiveProperty<EmailServerSettingViewModel>(
                new EmailServerSettingViewModel(
                    this._windowService,
                    settings.SectionSmtpSettings,
                    settings.SectionEmailServerSettings,
                    this._applicationSettingsShare));

            // Device-based pages get the live device collection. The update-notification handler
            // may clear and refill this collection while the window is open.
            this.SendDeviceStatusVm = new ReactiveProperty<SendDeviceStatusViewModel>(
                new SendDeviceStatusViewModel(
                    settings.SectionDeviceStatusProfile,
                    settings.SectionDeviceStatus,
                    windowService,
                    allDeviceList, 
                    showMessage));

            this.SendDeviceLogVm = new ReactiveProperty<SendDeviceLogViewModel>(
                new SendDeviceLogViewModel(
                    settings, 
                    windowService,
                    allDeviceList,
                    showMessage));

            // Both profile pages edit the caller's lists directly; the backup lists made above are
            // the separate objects that the close check compares against.
            this.DeviceMasterSettingsVm = new ReactiveProperty<DeviceMasterSettingsViewModel>(
                new DeviceMasterSettingsViewModel(
                    dmsProfileList,
                    windowService,
                    allDeviceList, 
                    showMessage));
            this.ManageCertificateVm = new ReactiveProperty<ManageCertificateViewModel>(
                new ManageCertificateViewModel(
                    mcProfileList, 
                    windowService,
                    allDeviceList,
                    showMessage));

            this.NetworkVm = new ReactiveProperty<NetworkViewModel>(
                new NetworkViewModel(settings, windowService, this._applicationSettingsShare));
            // The update checker asks NetworkVm for the proxy each time it needs one, so it uses
            // the proxy as currently edited in this window and follows a NetworkVm replaced by
            // UpdateSettingVm.
            this.InformationVm = new ReactiveProperty<InformationViewModel>(
                new InformationViewModel(
                    windowService, 
                    new CheckingAppliUpdateWindowService(() => this.NetworkVm.Value.GetProxySetting().setting)));
            this.ToolsVm = new ReactiveProperty<ToolsViewModel>(
                new ToolsViewModel());
            // The three Update*Vm methods are handed over as callbacks so that a restore or import
            // on this page can rebuild the other pages' view models inside this window.
            this.BackupAndRestoreVm = new ReactiveProperty<BackupAndRestoreViewModel>(
                new BackupAndRestoreViewModel(
                    settings,
                    windowService,
                    this.UpdateSettingVm,
                    this.UpdateDmsSettingVm,
                    this.UpdateMcSettingVm,
                    this._restartApp,
                    this._appSettingsWindow,
                    allDeviceList));
            this.SolutionVm = new ReactiveProperty<SolutionViewModel>(
                new SolutionViewModel(settings.SectionSolution, supportSolution));
            // Both device-list pages report problems through _showMessage, which shows an error
            // dialog owned by the settings window.
            this.SendDeviceListUserControlVm = new ReactiveProperty<SendDeviceListUserControlViewModel>(
                new SendDeviceListUserControlViewModel(settings, windowService, this._showMessage));
            this.SendDeviceListErrorConnectionVm = new ReactiveProperty<SendDeviceListErrorConnectionViewModel>(
                new SendDeviceListErrorConnectionViewModel(settings, windowService, this._showMessage));

            // The two true flags are passed as they stand. The SNMP timeout comes from the
            // settings as loaded, not from any value edited on the Network page.
            this.DeviceDiscoveryMethodVm = new ReactiveProperty<DeviceDiscoveryMethodViewModel>(
                new DeviceDiscoveryMethodViewModel(
                    settings.SectionDeviceTarget, settings.SectionDeviceTargetIpRanges, true, this.Settings.SectionSnmp.Timeout, true));
            this.DeviceDiscoveryScheduleVm = new ReactiveProperty<DeviceDiscoveryScheduleViewModel>(
                new DeviceDiscoveryScheduleViewModel(
                    settings.SectionDeviceTargetSchedule, settings.SectionPreferences.DiscoveryOnStartupEnable, windowService));

            // The application log page gets the EULA dialog opener from the window service, passed
            // as a method group.
            this.SendApplicationLogVm = new ReactiveProperty<SendApplicationLogViewModel>(
                new SendApplicationLogViewModel(windowService.ShowEulaPpDialog, true));

            // The window's badge follows the email server page's badge. It starts at Visible until
            // that source publishes a value, and it stays tied to the page instance that exists at
            // this point.
            this.ErrorBadgeShow = this.EmailServerSettingVm.Value.ErrorBadgeShow.ToReactiveProperty(Visibility.Visible, ReactivePropertyMode.Default);

            // The application log page is hidden for the Vietnamese UI language; the Closing
            // handler skips its caution dialogs for the same language.
            if (settings.SectionPreferences.Lang == ConfigurationSectionPreferences.UiLanguage.VIETNAMESE)
            {
                this.SendApplicationLogVm.Value.IsVisible.Value = Visibility.Collapsed;
            }

            // Master mode expects at least one Azure profile, because First throws
            // InvalidOperationException on an empty list. The lock flag is read from that first
            // profile.
            if (settings.SectionAzureConnect.Mode == ModeFilter.Master)
            {
                this.IsSettingLockMode.Value = settings.SectionAzureProfile.First().IsSettingLockMode;
            }

            // Each change to the shared email server settings enables the From address on the four
            // sending pages only when basic authentication is selected. The handler reads each
            // page's .Value when a change arrives, so pages rebuilt later are updated too.
            this._applicationSettingsShare.SectionEmailServerSettings.Subscribe(
                x =>
                    {
                        var isAuth = x.AuthenticationMethod == EmailServerAuthenticationMethod.BASIC_AUTH;
                        this.SendDeviceLogVm.Value.IsEmailFromEnable.Value = isAuth;
                        this.SendDeviceStatusVm.Value.IsEmailFromEnable.Value = isAuth;
                        this.SendDeviceListUserControlVm.Value.IsEmailFromEnable.Value = isAuth;
                        this.SendDeviceListErrorConnectionVm.Value.IsEmailFromEnable.Value = isAuth;
                    });

            // The proxy edited on the Network page is pushed into the email server page, which has
            // no proxy editor of its own.
            this._applicationSettingsShare.SectionProxy.Subscribe(
                x =>
                    {
                        this.EmailServerSettingVm.Value.SectionProxy.Value = x;
                    });

            // Accept runs validation first and shows any errors. If a device-list or error-list
            // export file is configured, the handler returns after starting the permission check.
            // Finishing the accept, including the _hasError check, then happens in the permission
            // subscriptions below.
            this.AcceptCommand.Subscribe(
                _ =>
                {
                    var result = this.CheckErrorSetting();
                    this._hasError = !result.check;
                    if (!result.check)
                    {
                        showMessage(result.msg, MessageDialogViewModel.MessageType.Error);
                    }
                    
                    // The device-list export check has priority: while it is enabled with a path,
                    // the error-list check below is not reached from this handler.
                    if (this.SendDeviceListUserControlVm.Value.AllDeviceOutputFile.Value && !string.IsNullOrEmpty(this.SendDeviceListUserControlVm.Value.AllDeviceSavePath.Value))
                    {
                        // The waiting dialog opens only when the check returns true. It stays open
                        // until a permission subscription below calls CloseSubject.OnNext. With a
                        // false result no dialog opens, but the handler still returns.
                        if (FileUtils.CheckWritePermissionScenario(this.SendDeviceListUserControlVm.Value.AllDeviceSavePath.Value, DeviceActionScenarioData.ActionType.DeviceDataListExport))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                this._windowService.ShowWaitingDialog(this.CloseSubject);
                            });
                        }
                        return;
                    }
                    
                    // Reached only when device-list export is off or has no path; this is the same
                    // pattern for the error list, answered by CanWriteErrorDeviceList.
                    if (this.SendDeviceListErrorConnectionVm.Value.OutputFile.Value && !string.IsNullOrEmpty(this.SendDeviceListErrorConnectionVm.Value.SavePath.Value))
                    {
                        if (FileUtils.CheckWritePermissionScenario(this.SendDeviceListErrorConnectionVm.Value.SavePath.Value, DeviceActionScenarioData.ActionType.DeviceErrorListExport))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                this._windowService.ShowWaitingDialog(this.CloseSubject);
                            });
                        }
                        return;
                    }

                    // With no export configured, this is where a validation failure stops the
                    // accept; the error text has already been shown above.
                    if (this._hasError)
                    {
                        return;
                    }

                    // IsAccept must be set before Close, because Close raises Closing
                    // synchronously and that handler reads the flag to choose between prompting
                    // and saving.
                    this.IsAccept = true;
                    // Broadcast discovery problems are shown only after acceptance; they never
                    // prevent the window from closing.
                    this.DisplayWarningMessage(showMessage);
                    // CompareSetting returning false means the log settings differ from what is
                    // stored, so SavePfData runs only when there is something to write.
                    if (!this.SendApplicationLogVm.Value.CompareSetting())
                    {
                        this.SendApplicationLogVm.Value.SavePfData();
                    }

                    // The OAuth and From-address cleanups run before Close, so the Closing
                    // handler's comparisons and GetResult see the values after cleanup.
                    this.EmailServerSettingVm.Value.IfSaveWithSmtpSelectDeleteOAuthData();
                    this.SendDeviceStatusVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                    this.SendDeviceLogVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                    appSettingsWindow.Close();
                });

            // The DbModule subject reports whether the device-list export location can be written.
            // Its handler finishes or rejects the accept that AcceptCommand left pending.
            this.CanWriteDeviceList = DbModule.Current.CanWriteDeviceListSubject.ObserveOn(Application.Current.Dispatcher)
                    .Subscribe(
                        canWrite =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // The waiting dialog is closed first, whether permission was
                                // granted or refused.
                                this.CloseSubject.OnNext(true);
                                if (canWrite)
                                {
                                    // When error-list export is also configured, its permission
                                    // check runs next. The returned bool is not used here, and
                                    // this handler stops, so finishing the accept for this case
                                    // falls to the CanWriteErrorDeviceList handler.
                                    if (this.SendDeviceListErrorConnectionVm.Value.OutputFile.Value && !string.IsNullOrEmpty(this.SendDeviceListErrorConnectionVm.Value.SavePath.Value))
                                    {
                                        FileUtils.CheckWritePermissionScenario(this.SendDeviceListErrorConnectionVm.Value.SavePath.Value, DeviceActionScenarioData.ActionType.DeviceErrorListExport);
                                        return;
                                    }

                                    // _hasError was set by the Accept click that started this
                                    // check, so validation errors still block the save even though
                                    // permission was granted.
                                    if (this._hasError)
                                    {
                                        return;
                                    }

                                    // This mirrors the tail of AcceptCommand except for the
                                    // application log save. The Closing handler performs that save
                                    // when IsAccept is true and the log settings differ.
                                    this.IsAccept = true;
                                    this.DisplayWarningMessage(showMessage);
                                    this.EmailServerSettingVm.Value.IfSaveWithSmtpSelectDeleteOAuthData();
                                    this.SendDeviceStatusVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                                    this.SendDeviceLogVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                                    appSettingsWindow.Close();
                                    return;
                                }

                                // On refused permission the window stays open and IsAccept is not
                                // changed. The message combines the device-list tab name with the
                                // folder-permission text, separated by a new line.
                                new MainWindowService().ShowErrorDialog(Resources.ApplicationSettingsDlg_TabItem_List + Environment.NewLine + Resources.Message_Error_FolderPermission, this._appSettingsWindow);
                            });
                        });

            // This handler handles the error-list permission result. ObserveOn already delivers it
            // on the dispatcher, so the handler touches the UI directly.
            this.CanWriteErrorDeviceList = DbModule.Current.CanWriteErrorDeviceListSubject.ObserveOn(Application.Current.Dispatcher)
                    .Subscribe(
                        canWrite =>
                        {
                            // The waiting dialog is closed whether or not writing is allowed.
                            this.CloseSubject.OnNext(true);
                            if (canWrite)
                            {
                                // This is the same _hasError gate as the device-list handler, set
                                // by the Accept click that led here.
                                if (this._hasError)
                                {
                                    return;
                                }

                                this.IsAccept = true;
                                this.DisplayWarningMessage(showMessage);
                                this.EmailServerSettingVm.Value.IfSaveWithSmtpSelectDeleteOAuthData();
                                this.SendDeviceStatusVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                                this.SendDeviceLogVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                                appSettingsWindow.Close();
                                return;
                            }

                            // On refusal the message names the error-list tab and the window stays
                            // open for the user to change the path.
                            new MainWindowService().ShowErrorDialog(Resources.ApplicationSettingsDlg_TabItem_ListError + Environment.NewLine + Resources.Message_Error_FolderPermission, this._appSettingsWindow);
                        });
            
            // Closing fires for Accept, Cancel and the window's own close button. GetResult is
            // called three times. Each call writes all pages into Settings again and reads the
            // same state, so the three parts are consistent with one another.
            appSettingsWindow.Closing += (sender, e) =>
                {
                    var currentSetting = this.GetResult().settings;
                    var dmsSetting = this.GetResult().dmsSetting;
                    var mcSetting = this.GetResult().manageCertificateSetting;
                    
                    // The || chain stops at the first difference. For example, a changed general
                    // setting means the DMS, log, MC and email comparisons are not evaluated.
                    if (!ConfigurationControlComparer.CompareSetting(backupSetting, currentSetting)
                        || !CompareDmsSetting(backupDmsSetting, dmsSetting)
                        || !this.SendApplicationLogVm.Value.CompareSetting()
                        || !CompareMcSetting(backupMcSetting, mcSetting)
                        || !this.EmailServerSettingVm.Value.CompareSetting())
                    {
                        // Not accepted with changes present: anything other than true from the
                        // dialog, including null when it is dismissed, cancels the close and keeps
                        // the edits on screen.
                        if (!IsAccept)
                        {
                            if (showMessage(Resources.Message_Info_ChangeUnsaved, MessageDialogViewModel.MessageType.Warning) != true)
                            {
                                e.Cancel = true;
                            }
                        }
                        else
                        {
                            // This saves the application log data on accepted paths that did not
                            // save it themselves, such as the two permission callbacks.
                            if (!this.SendApplicationLogVm.Value.CompareSetting())
                            {
                                this.SendApplicationLogVm.Value.SavePfData();
                            }

                            // A changed UI language restarts the application only on an accepted
                            // close, comparing the newly collected settings with the baseline.
                            if (currentSetting.SectionPreferences.Lang != backupSetting.SectionPreferences.Lang)
                            {
                                this._restartApp();
                            }
                        }
                    }

                    // The registry UUID check runs on every close attempt, including ones already
                    // cancelled above. .Result blocks the UI thread until the task finishes. Any
                    // exception shows an error and ends the process with exit code 1.
                    bool? valid = false;
                    try
                    {
                        valid = PlatformAccess.Instance.CompareCustomerRegistryUuid().Result;
                    }
                    catch
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, this._appSettingsWindow);
                        System.Environment.Exit(1);
                    }

                    // A false or null result shows the caution message and then the application
                    // log dialog, unless the edited language is Vietnamese, for which that page is
                    // hidden.
                    if (valid != true && currentSetting.SectionPreferences.Lang != ConfigurationSectionPreferences.UiLanguage.VIETNAMESE)
                    {
                        new MainWindowService().ShowErrorDialog(Resources.SendApplicationLogUserControl_Caution, this._appSettingsWindow);
                        new MainWindowService().ShowEditSendApplicationLogDialog(this._appSettingsWindow, true);
                    }

                    // A cancelled close leaves every subscription in place, so Accept, the
                    // permission callbacks and reloads keep working while the window stays open.
                    if (e.Cancel)
                    {
                        return;
                    }

                    // The subscriptions are disposed only when the window really closes, so no
                    // late notification reaches a closed window.
                    this.CanWriteDeviceList?.Dispose();
                    this.CanWriteErrorDeviceList?.Dispose();
                    this.UpdateApplicationSettingSubscribe?.Dispose();
                };

            // Cancel restores the OAuth data and clears IsAccept before closing. If values still
            // differ from the baseline, Closing then asks whether to discard them.
            this.CancelCommand.Subscribe(
                _ =>
                    {
                        this.EmailServerSettingVm.Value.CancelToRecoverOAuthData();
                        this.IsAccept = false;
                        appSettingsWindow.Close();
                    });

            // Subscribes to the application-setting update notification. Its tuple carries a
            // CallbackResult and a bool, and only Item1 is inspected.
            this.UpdateApplicationSettingObservable = DbModule.Current.UpdateApplicationSettingObservable;
            this.UpdateApplicationSettingSubscribe = this.UpdateApplicationSettingObservable.ObserveOn(Application.Current.Dispatcher)
                    .Subscribe(
                        async x =>
                        {
                            if (x.Item1 == CallbackResult.Success)
                            {
                                // The configuration is reloaded with the current baseline passed
                                // in. Item2 is the loader's success flag, and nothing below runs
                                // when it is false.
                                var config = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, string.Empty, backupSetting, null);
                                if (config.Item2)
                                {
                                    // The reloaded configuration becomes the new closing baseline,
                                    // so values changed by the update do not trigger the
                                    // unsaved-changes prompt.
                                    backupSetting = DeepCopyHelper.DeepCopy(config.Item1);
                                    // A null device list is treated as a database access failure;
                                    // the error dialog service shows its message and exits.
                                    var deviceList = (await PlatformAccess.Instance.GetDeviceAsync().ConfigureAwait(true));
                                    if (deviceList == null)
                                    {
                                        await Services.DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                                        return;
                                    }

                                    // The device collection is rebuilt on a worker thread while
                                    // holding the shared write lock. Each device is deep-copied,
                                    // and only devices that pass IsExecutableDevice for the
                                    // current Azure master mode are kept.
                                    await Task.Run(() =>
                                    {
                                        using (MainWindowViewModel.DeviceListLock.Write())
                                        {
                                            // add device
                                            allDeviceList.Clear();
                                            // 故障リストはそのまま
                                            deviceList
                                                .Select(data => new ContentVMs.DeviceDataVm(DeepCopyHelper.DeepCopy(data)))
                                                .Where(d => DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, this.Settings.SectionAzureConnect.IsAzureMasterMode()))
                                                .ToList()
                                                .ForEach(allDeviceList.Add);
                                        }
                                    }).ConfigureAwait(true);
                                    
                                    // Only the closing baselines for the profile lists are
                                    // replaced; the DMS and MC pages keep the lists they were
                                    // built with.
                                    var dmsList = await PlatformAccess.Instance.GetDeviceMasterSettingsProfileListAsync().ConfigureAwait(true);
                                    backupDmsSetting = dmsList;

                                    var mcList = await PlatformAccess.Instance.GetManageCertificateProfileListAsync().ConfigureAwait(true);
                                    backupMcSetting = mcList;

                                    // Without an INI import in this window, the filter, group and
                                    // Azure profile sections are taken from the reloaded
                                    // configuration. After an import, the imported sections are
                                    // kept.
                                    if (!this._isIniFileImported)
                                    {
                                        this.Settings.SectionSmartFilter = config.Item1.SectionSmartFilter;
                                        this.Settings.SectionStaticGroup = config.Item1.SectionStaticGroup;
                                        this.Settings.SectionStaticGroupSub = config.Item1.SectionStaticGroupSub;
                                        this.Settings.SectionStaticGroupSubSub = config.Item1.SectionStaticGroupSubSub;
                                        this.Settings.SectionAzureProfile = config.Item1.SectionAzureProfile;
                                    }

                                    // The first Azure profile with a non-empty ModeClientId
                                    // refreshes the Azure and General displays. When there is
                                    // none, both displays are left as they are.
                                    var mpClientSetting = this.Settings.SectionAzureProfile.FirstOrDefault(p => !string.IsNullOrEmpty(p.ModeClientId));
                                    if (mpClientSetting != null)
                                    {
                                        this.AzureProfileViewModel.Value.UpdateClientSettingDisplay(mpClientSetting);
                                        this.GeneralVm.Value.UpdateRefreshSettingDisplay(mpClientSetting);
                                    }

                                    // In Master mode the platform is also asked to refresh its
                                    // client-setting table, based on the mode in the reloaded
                                    // baseline.
                                    if (backupSetting.SectionAzureConnect.Mode == ModeFilter.Master)
                                    {
                                        // Remote Desktop user refresh table info from Cloud after Reload INI
                                        PlatformAccess.Instance.UpdateTableClientSetting();
                                    }
                                }
                            }
                        });
        }

        /// <summary>
        /// Client-setting constructor. It edits a ConfigurationControl converted from the
        /// ClientSetting, opens on the Preferences tab with a client title and an Upload button,
        /// and leaves only the network and discovery pages visible. It has no export permission
        /// checks and no update-notification subscription.
        /// </summary>
        public ApplicationSettingsWindowViewModel(ClientSetting settings, IApplicationSettingWindowService windowService, Func<string, MessageDialogViewModel.MessageType, bool?> showMessage, Window appSettingsWindow)
        {
            this._appSettingsWindow = appSettingsWindow;

            // The ClientSetting is edited as a ConfigurationControl; GetResultClientSetting
            // converts it back with ToClientSetting.
            var config = settings.ToConfigurationControl();
            this.Settings = config;
            this._windowService = windowService;

            // Deep copy used by the Closing handler below as the unchanged baseline.
            var backupSetting = DeepCopyHelper.DeepCopy(config);

            this.SelectedTab = new ReactiveProperty<int>((int)ApplicationSettingType.Preferences, ReactivePropertyMode.Default);
            this.Title.Value = Resources.ApplicationSettingsDlg_Title_Client;
            this.AcceptBtnText.Value = Resources.Common_Button_Upload;

            // A null callback is passed, so nothing on the General page can change
            // IsSettingLockMode in client mode.
            this.GeneralVm = new ReactiveProperty<GeneralViewModel>(
                new GeneralViewModel(this._windowService, config, null));
            
            this.AzureProfileViewModel = new ReactiveProperty<AzureProfileViewModel>(
                new AzureProfileViewModel(
                    this.Settings,
                    () => this.GetResult().settings));
            this.SecurityVm = new ReactiveProperty<SecurityViewModel>(
                new SecurityViewModel(windowService, config.SectionSecurity));
            this.EmailServerSettingVm = new ReactiveProperty<EmailServerSettingViewModel>(
                new EmailServerSettingViewModel(
                    this._windowService,
                    config.SectionSmtpSettings,
                    config.SectionEmailServerSettings,
                    this._applicationSettingsShare));

            // Pages that need devices or profiles get new empty collections, which keeps them
            // constructible while they stay hidden.
            this.SendDeviceStatusVm = new ReactiveProperty<SendDeviceStatusViewModel>(
                new SendDeviceStatusViewModel(
                    config.SectionDeviceStatusProfile,
                    config.SectionDeviceStatus,
                    windowService,
                    new System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm>(),
                    showMessage));

            this.SendDeviceLogVm = new ReactiveProperty<SendDeviceLogViewModel>(
                new SendDeviceLogViewModel(
                    config,
                    windowService, 
                    new System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm>(), 
                    showMessage));

            this.DeviceMasterSettingsVm = new ReactiveProperty<DeviceMasterSettingsViewModel>(
                new DeviceMasterSettingsViewModel(
                    new List<DeviceMasterSettingsProfile>(),
                    windowService,
                    new System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm>(),
                    showMessage));
            this.ManageCertificateVm = new ReactiveProperty<ManageCertificateViewModel>(
                new ManageCertificateViewModel(
                    new List<ManageCertificateProfile>(), 
                    windowService,
                    new System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm>(),
                    showMessage));

            this.NetworkVm = new ReactiveProperty<NetworkViewModel>(
                new NetworkViewModel(config, windowService, this._applicationSettingsShare));
            this.InformationVm = new ReactiveProperty<InformationViewModel>(
                new InformationViewModel(
                    windowService, 
                    new CheckingAppliUpdateWindowService(() => this.NetworkVm.Value.GetProxySetting().setting)));
            this.ToolsVm = new ReactiveProperty<ToolsViewModel>(
                new ToolsViewModel());
            this.BackupAndRestoreVm = new ReactiveProperty<BackupAndRestoreViewModel>(
                new BackupAndRestoreViewModel(
                    config,
                    windowService,
                    this.UpdateSettingVm,
                    this.UpdateDmsSettingVm,
                    this.UpdateMcSettingVm,
                    this._restartApp,
                    this._appSettingsWindow,
                    new System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm>()));
            this.SolutionVm = new ReactiveProperty<SolutionViewModel>(
                new SolutionViewModel(config.SectionSolution, false));
            this.SendDeviceListUserControlVm = new ReactiveProperty<SendDeviceListUserControlViewModel>(
                new SendDeviceListUserControlViewModel(config, windowService, this._showMessage));
            this.SendDeviceListErrorConnectionVm = new ReactiveProperty<SendDeviceListErrorConnectionViewModel>(
                new SendDeviceListErrorConnectionViewModel(config, windowService, this._showMessage));

            this.DeviceDiscoveryMethodVm = new ReactiveProperty<DeviceDiscoveryMethodViewModel>(
                new DeviceDiscoveryMethodViewModel(
                    config.SectionDeviceTarget, config.SectionDeviceTargetIpRanges, true, Settings.SectionSnmp.Timeout, true));
            this.DeviceDiscoveryScheduleVm = new ReactiveProperty<DeviceDiscoveryScheduleViewModel>(
                new DeviceDiscoveryScheduleViewModel(
                    config.SectionDeviceTargetSchedule, config.SectionPreferences.DiscoveryOnStartupEnable, windowService));

            this.SendApplicationLogVm = new ReactiveProperty<SendApplicationLogViewModel>(
                new SendApplicationLogViewModel(windowService.ShowEulaPpDialog, true));

            // The General page is hidden, but GetResultClientSetting still reads the preferences
            // and the node-name flag from it.
            this.GeneralVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.AzureProfileViewModel.Value.AzureConnectVisibility.Value = Visibility.Collapsed;
            this.EmailServerSettingVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SecurityVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SendDeviceLogVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SendDeviceStatusVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SendDeviceListUserControlVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SendDeviceListErrorConnectionVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.DeviceMasterSettingsVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.ManageCertificateVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.InformationVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.ToolsVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.BackupAndRestoreVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SolutionVm.Value.IsVisible.Value = Visibility.Collapsed;
            this.SendApplicationLogVm.Value.IsVisible.Value = Visibility.Collapsed;

            this._applicationSettingsShare.SectionEmailServerSettings.Subscribe(
                x =>
                    {
                        var isAuth = x.AuthenticationMethod == EmailServerAuthenticationMethod.BASIC_AUTH;
                        this.SendDeviceLogVm.Value.IsEmailFromEnable.Value = isAuth;
                        this.SendDeviceStatusVm.Value.IsEmailFromEnable.Value = isAuth;
                        this.SendDeviceListUserControlVm.Value.IsEmailFromEnable.Value = isAuth;
                        this.SendDeviceListErrorConnectionVm.Value.IsEmailFromEnable.Value = isAuth;
                    });

            this._applicationSettingsShare.SectionProxy.Subscribe(
                x =>
                {
                    this.EmailServerSettingVm.Value.SectionProxy.Value = x;
                });

            // The client Accept has no file-export branch. Validation failure stops it, and
            // otherwise it cleans up OAuth data, shows broadcast warnings and closes.
            this.AcceptCommand.Subscribe(
                _ =>
                    {
                        var result = this.CheckErrorSetting();
                        this._hasError = !result.check;
                        if (!result.check)
                        {
                            showMessage(result.msg, MessageDialogViewModel.MessageType.Error);
                        }

                        if (this._hasError)
                        {
                            return;
                        }

                        this.IsAccept = true;
                        this.EmailServerSettingVm.Value.IfSaveWithSmtpSelectDeleteOAuthData();
                        this.SendDeviceStatusVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                        this.SendDeviceLogVm.Value.IfSaveWithOAuthSelectClearEmailFrom();
                        this.DisplayWarningMessage(showMessage);
                        appSettingsWindow.Close();
                    });

            // The client Closing handler compares only the settings, application log and email
            // values, and it never restarts or disposes subscriptions. Note that it uses
            // GetResult, which writes every page into Settings, not just the visible ones.
            appSettingsWindow.Closing += (sender, e) =>
                {
                    var setting = this.GetResult().settings;

                    if (!ConfigurationControlComparer.CompareSetting(backupSetting, setting)
                        || !this.SendApplicationLogVm.Value.CompareSetting()
                        || !this.EmailServerSettingVm.Value.CompareSetting())
                    {
                        // Not accepted: any answer other than true cancels the close. When
                        // accepted, the application log data is saved if it differs from what is
                        // stored.
                        if (!IsAccept)
                        {
                            if (showMessage(Resources.Message_Info_ChangeUnsaved, MessageDialogViewModel.MessageType.Warning) != true)
                            {
                                e.Cancel = true;
                            }
                        }
                        else if (!this.SendApplicationLogVm.Value.CompareSetting())
                        {
                            this.SendApplicationLogVm.Value.SavePfData();
                        }
                    }

                    // Same registry check as in the full window: any exception ends the process
                    // with exit code 1, and a result of true ends the handler here.
                    bool? valid = false;
                    try
                    {
                        valid = PlatformAccess.Instance.CompareCustomerRegistryUuid().Result;
                    }
                    catch
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, this._appSettingsWindow);
                        System.Environment.Exit(1);
                    }

                    if (valid == true)
                    {
                        return;
                    }

                    // config is the same object as Settings unless UpdateSettingVm replaced it, so
                    // this language is usually the one GetResult has just written back.
                    if (config.SectionPreferences.Lang != ConfigurationSectionPreferences.UiLanguage.VIETNAMESE)
                    {
                        new MainWindowService().ShowErrorDialog(Resources.SendApplicationLogUserControl_Caution, this._appSettingsWindow);
                        new MainWindowService().ShowEditSendApplicationLogDialog(this._appSettingsWindow, true);
                    }
                };

            // Cancel behaves as in the full window: it restores the OAuth data, clears IsAccept
            // and lets Closing decide whether to prompt.
            this.CancelCommand.Subscribe(
                _ =>
                    {
                        this.EmailServerSettingVm.Value.CancelToRecoverOAuthData();
                        this.IsAccept = false;
                        appSettingsWindow.Close();
                    });
        }

        /// <summary>
        /// Disposes the i observable.
        /// </summary>
        public void DisposeIObservable()
        {
            // The log page's observables are released first, then the ViewModel's own Dispose
            // runs.
            this.SendDeviceLogVm.Value.DisposeIObservable();
            this.Dispose();
        }
        #endregion

        #region Helper

        /// <summary>
        /// Compares the dms setting.
        /// </summary>
        /// <param name="list1">The list1.</param>
        /// <param name="list2">The list2.</param>
        private static bool CompareDmsSetting(List<DeviceMasterSettingsProfile> list1, List<DeviceMasterSettingsProfile> list2)
        {
            // Different counts mean the lists differ. Otherwise each profile in list1 is looked up
            // by ProfileId in list2, so order does not matter: {A,B} against {B,A} with equal
            // content returns true.
            if (list1.Count != list2.Count)
            {
                return false;
            }

            foreach (var p1 in list1)
            {
                // With duplicate IDs a profile in list2 can be matched twice. For example, list1
                // {A,A} and list2 {A,C} with identical A's returns true.
                var found = list2.Find(p2 => p2.ProfileId == p1.ProfileId);
                if (found == null)
                {
                    return false;
                }
                // The profile contents are compared by DmsProfileCompare only after the IDs match;
                // the first mismatch ends the loop with false.
                if (!DmsProfileCompare.CompareTo(p1, found))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the mc setting.
        /// </summary>
        /// <param name="list1">The list1.</param>
        /// <param name="list2">The list2.</param>
        private static bool CompareMcSetting(List<ManageCertificateProfile> list1, List<ManageCertificateProfile> list2)
        {
            // This is the same count, ID-lookup and content check as CompareDmsSetting, using
            // McProfileCompare for certificate profiles.
            if (list1.Count != list2.Count)
            {
                return false;
            }

            foreach (var p1 in list1)
            {
                // Lookup is by ProfileId, so reordering alone never makes the lists differ, and
                // duplicate IDs in list1 can match the same entry in list2.
                var found = list2.Find(p2 => p2.ProfileId == p1.ProfileId);
                if (found == null)
                {
                    return false;
                }
                if (!McProfileCompare.CompareTo(p1, found))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Called by the backup/restore page after an import. It replaces Settings and rebuilds
        /// most page view models from it, passing null where a showMessage delegate is taken. The
        /// DMS, MC and application log pages are not rebuilt here. The closing baseline is not
        /// touched, so imported values count as unsaved until accepted.
        /// </summary>
        public void UpdateSettingVm(ConfigurationControl setting, System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm> allDeviceList)
        {
            // set import ini flag
            this._isIniFileImported = true;

            // Setting the flag first stops a later update notification from overwriting the
            // imported group, filter and Azure profile sections.
            this.Settings = setting;
            
            this.GeneralVm.Value = new GeneralViewModel(this._windowService, this.Settings, null);
            
            this.AzureProfileViewModel.Value = new AzureProfileViewModel(
                this.Settings,
                () => this.GetResult().settings);
            this.SecurityVm.Value = new SecurityViewModel(this._windowService, this.Settings.SectionSecurity);
            this.EmailServerSettingVm.Value = new EmailServerSettingViewModel(
                    this._windowService,
                    this.Settings.SectionSmtpSettings,
                    this.Settings.SectionEmailServerSettings,
                    this._applicationSettingsShare);
            this.SendDeviceStatusVm.Value = new SendDeviceStatusViewModel(
                    this.Settings.SectionDeviceStatusProfile,
                    this.Settings.SectionDeviceStatus,
                    this._windowService,
                    allDeviceList,
                    null);
            this.SendDeviceLogVm.Value = new SendDeviceLogViewModel(
                this.Settings,
                this._windowService,
                allDeviceList,
                null);

            this.NetworkVm.Value = new NetworkViewModel(this.Settings,
                    this._windowService, 
                    this._applicationSettingsShare);
            this.InformationVm.Value = new InformationViewModel(
                    this._windowService,
                    new CheckingAppliUpdateWindowService(() => this.NetworkVm.Value.GetProxySetting().setting));
            this.ToolsVm.Value = new ToolsViewModel();
            this.BackupAndRestoreVm.Value = new BackupAndRestoreViewModel(
                    this.Settings,
                    this._windowService,
                    this.UpdateSettingVm,
                    this.UpdateDmsSettingVm,
                    this.UpdateMcSettingVm,
                    this._restartApp,
                    this._appSettingsWindow,
                    allDeviceList);
            // The Solution page is rebuilt with support passed as false, whatever value the full
            // constructor received.
            this.SolutionVm.Value = new SolutionViewModel(this.Settings.SectionSolution, false);
            this.SendDeviceListUserControlVm.Value = new SendDeviceListUserControlViewModel(this.Settings, this._windowService, this._showMessage);
            this.SendDeviceListErrorConnectionVm.Value = new SendDeviceListErrorConnectionViewModel(this.Settings, this._windowService, this._showMessage);

            this.DeviceDiscoveryMethodVm.Value = new DeviceDiscoveryMethodViewModel(this.Settings.SectionDeviceTarget, this.Settings.SectionDeviceTargetIpRanges, true, this.Settings.SectionSnmp.Timeout, true);
            this.DeviceDiscoveryScheduleVm.Value = new DeviceDiscoveryScheduleViewModel(this.Settings.SectionDeviceTargetSchedule, this.Settings.SectionPreferences.DiscoveryOnStartupEnable, this._windowService);

            // The From-address flags are set directly from the imported settings, so the new pages
            // are right without waiting for the shared email settings to publish.
            var isAuth = setting.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.BASIC_AUTH;
            this.SendDeviceLogVm.Value.IsEmailFromEnable.Value = isAuth;
            this.SendDeviceStatusVm.Value.IsEmailFromEnable.Value = isAuth;
            this.SendDeviceListUserControlVm.Value.IsEmailFromEnable.Value = isAuth;
            this.SendDeviceListErrorConnectionVm.Value.IsEmailFromEnable.Value = isAuth;
        }

        /// <summary>
        /// Rebuilds the device master settings page around the given list, with no showMessage
        /// delegate.
        /// </summary>
        public void UpdateDmsSettingVm(List<DeviceMasterSettingsProfile> dmsProfileList, System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm> allDeviceList)
        {
            this.DeviceMasterSettingsVm.Value = new DeviceMasterSettingsViewModel(
                dmsProfileList,
                this._windowService, 
                allDeviceList,
                null);
        }

        /// <summary>
        /// Rebuilds the certificate page around the given list, with no showMessage delegate.
        /// </summary>
        public void UpdateMcSettingVm(List<ManageCertificateProfile> mcProfileList, System.Collections.ObjectModel.ObservableCollection<ContentVMs.DeviceDataVm> allDeviceList)
        {
            this.ManageCertificateVm.Value = new ManageCertificateViewModel(
                mcProfileList,
                this._windowService,
                allDeviceList,
                null);
        }

        /// <summary>
        /// Writes every page's current values into this.Settings, which is the object the caller
        /// passed in, and returns it with the DMS and MC lists. The bool is IsAccept. Each call
        /// repeats the whole collection, which matters because the Azure page and the Closing
        /// handler both call it.
        /// </summary>
        public (bool result, ConfigurationControl settings, List<DeviceMasterSettingsProfile> dmsSetting, List<ManageCertificateProfile> manageCertificateSetting) GetResult()
        {
            // The General page returns the node-name flag separately because that flag belongs to
            // the device-target section set further down.
            bool isUseNodeName;
            (isUseNodeName, this.Settings.SectionPreferences) = this.GeneralVm.Value.GetSettings();
            // In Master mode the edited Azure profile replaces the entry with the same ProfileId
            // at its existing index and takes the window's lock flag. When no entry matches, the
            // list is left unchanged.
            if (this.Settings.SectionAzureConnect.Mode == ModeFilter.Master)
            {
                var newAzureProfileSetting = this.AzureProfileViewModel.Value.GetSetting();
                var azureSetting = this.Settings.SectionAzureProfile.FirstOrDefault(x => x.ProfileId == newAzureProfileSetting.ProfileId);
                if (azureSetting != null)
                {
                    newAzureProfileSetting.IsSettingLockMode = this.IsSettingLockMode.Value;
                    this.Settings.SectionAzureProfile[this.Settings.SectionAzureProfile.IndexOf(azureSetting)] = newAzureProfileSetting;
                }
            }

            // The status profiles are materialised with ToList, so Settings holds its own list
            // rather than the page's sequence.
            var resultTupleSendDeviceStatus = this.SendDeviceStatusVm.Value.GetSetting();
            this.Settings.SectionDeviceStatusProfile = resultTupleSendDeviceStatus.profile.ToList();
            this.Settings.SectionDeviceStatus = resultTupleSendDeviceStatus.status;

            this.Settings.SectionDeviceLogProfile = this.SendDeviceLogVm.Value.GetProfiles().ToList();

            var resultTupleEmailSeverSetting = this.EmailServerSettingVm.Value.GetSetting();
            this.Settings.SectionEmailServerSettings = resultTupleEmailSeverSetting.ess;
            this.Settings.SectionSmtpSettings = resultTupleEmailSeverSetting.ss;

            this.Settings.SectionSnmp = this.NetworkVm.Value.GetSnmpSetting().setting;
            this.Settings.SectionProxy = this.NetworkVm.Value.GetProxySetting().setting;

            this.Settings.SectionSolution.CheckAndSet(s => s.SolutionProviderId, this.SolutionVm.Value.SolutionId.Value);

            // Thiết bị lỗi
            this.Settings.SectionConnectionErrorDevice = this.SendDeviceListErrorConnectionVm.Value.GetSetting_ConnectionErrorDevice();

            // decive list
            var deviceListProfile = this.SendDeviceListUserControlVm.Value.GetSetting_DeviceListProfile();
            // The device-list profile is stored as a one-element list, replacing whatever entries
            // the section held before.
            this.Settings.SectionDeviceListProfile = new List<ConfigurationSectionDeviceListProfile>
            {
                deviceListProfile
            };

            (this.Settings.SectionDeviceTarget, this.Settings.SectionDeviceTargetIpRanges) = this.DeviceDiscoveryMethodVm.Value.GetSettings();
            // This must follow the discovery assignment above, which replaces SectionDeviceTarget;
            // set earlier, the node-name flag would be lost.
            this.Settings.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = isUseNodeName;
            (this.Settings.SectionDeviceTargetSchedule, this.Settings.SectionPreferences.DiscoveryOnStartupEnable) = this.DeviceDiscoveryScheduleVm.Value.GetSettings();

            // The profile lists from the two pages are kept in properties and returned alongside
            // Settings.
            this.DmsProfileList = this.DeviceMasterSettingsVm.Value.GetSettings();
            this.McProfileList = this.ManageCertificateVm.Value.GetSettings();

            // Both branches return the same objects; only the leading flag reflects whether Accept
            // completed.
            if (!this.IsAccept)
            {
                return (false, this.Settings, this.DmsProfileList, this.McProfileList);
            }

            return (true, this.Settings, this.DmsProfileList, this.McProfileList);
        }

        /// <summary>
        /// Client-mode counterpart of GetResult: it collects only the general, discovery, schedule
        /// and network values, then converts Settings back to a ClientSetting with IsAccept as the
        /// flag.
        /// </summary>
        public (bool result, ClientSetting settings) GetResultClientSetting()
        {
            bool isUseNodeName;
            (isUseNodeName, this.Settings.SectionPreferences) = this.GeneralVm.Value.GetSettings();

            (this.Settings.SectionDeviceTarget, this.Settings.SectionDeviceTargetIpRanges) = this.DeviceDiscoveryMethodVm.Value.GetSettings();
            // As in GetResult, the flag is written after the discovery settings replace
            // SectionDeviceTarget.
            this.Settings.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = isUseNodeName;

            (this.Settings.SectionDeviceTargetSchedule, this.Settings.SectionPreferences.DiscoveryOnStartupEnable) = this.DeviceDiscoveryScheduleVm.Value.GetSettings();

            this.Settings.SectionSnmp = this.NetworkVm.Value.GetSnmpSetting().setting;
            this.Settings.SectionProxy = this.NetworkVm.Value.GetProxySetting().setting;

            // ToClientSetting is applied to the updated Settings, so any hidden-page values
            // carried over from the conversion pass through unchanged.
            return (this.IsAccept, this.Settings.ToClientSetting());
        }

        /// <summary>
        /// 設定のエラーチェックを行う。
        /// </summary>
        /// <returns>true: setting OK, false: setting Error.</returns>
        public (bool check, string msg) CheckErrorSetting()
        {
            // リスト
            var errMsg = new List<(string caption, string content, string individualMessage)>();

            // The Azure profile page is validated only in Azure master mode.
            if (this.Settings.SectionAzureConnect.IsAzureMasterMode())
            {
                var result = this.AzureProfileViewModel.Value.CheckSetting();
                if (!result.check)
                {
                    errMsg.Add((result.caption, result.content, result.individualMessage));
                }
            }

            // 探索
            // ユニキャスト
            var resultDiscovery = this.DeviceDiscoveryMethodVm.Value.GetErrors().ToList();

            // Only unicast errors block saving: the discovery page reports them as Error. Broadcast
            // errors are reported after acceptance by DisplayWarningMessage and never stop the save.
            if (resultDiscovery.Any(d => d.errorType == SettingErrorErrorType.Error))
            {
                // The detail text comes from the first entry of the whole discovery list, whatever
                // its type.
                errMsg.Add((Resources.ApplicationSettingsDlg_TabItem_Discovery, UmbrellaUIModules.Properties.Resources.SEARCH_SETTINGS_IP_UNICAST, resultDiscovery.FirstOrDefault().message));
            }

            // ネットワーク
            // V3有効
            // ユーザー名が入力されていない
            if (this.NetworkVm.Value.IsEnabledV3.Value && this.NetworkVm.Value.Snmpv3Settings.Value.Snmpv3UserName == string.Empty)
            {
                // The user name is compared with string.Empty, so only an empty string, not null,
                // adds this error.
                errMsg.Add(
                    (Resources.ApplicationSettingsDlg_TabItem_Network,
                    Resources.NetworkUserControl_TextBlock_V3Setting_Mess,
                    Resources.Message_Error_NoV3UserName));
            }

            // メール送信サーバー
            // 認証あり選択時、ユーザー名・パスワードが入力されていない。
            if (this.EmailServerSettingVm.Value.SmtpSettingVm.Value.Auth.Value == SmtpSettingAuth.SmtpAuth)
            {
                // With SMTP authentication selected, an empty password or an empty user name adds
                // one error.
                if (this.EmailServerSettingVm.Value.SmtpSettingVm.Value.AuthPassword.Value == string.Empty 
                    || this.EmailServerSettingVm.Value.SmtpSettingVm.Value.AuthUsername.Value == string.Empty)
                {
                    errMsg.Add(
                    (Resources.ApplicationSettingsDlg_TabItem_Email,
                    Resources.SmtpSettingUserControl_TextBlock_Method_Mess,
                    Resources.Message_Error_NoUserNoPassword));
                }
            }

            // デバイスステータス 送信先
            errMsg.AddRange(this.SendDeviceStatusVm.Value.CheckSetting());

            // 送信するログ 送信先
            errMsg.AddRange(this.SendDeviceLogVm.Value.CheckSetting());

            // デバイス一覧を送信
            errMsg.AddRange(this.SendDeviceListUserControlVm.Value.CheckSetting());

            // エラー一覧を送信
            errMsg.AddRange(this.SendDeviceListErrorConnectionVm.Value.CheckSetting());

            // The Solution page reports canBeSaved and a message; only a false flag adds an entry.
            var solutionResult = this.SolutionVm.Value.CheckSetting();
            if (!solutionResult.canBeSaved)
            {
                errMsg.Add((Resources.ApplicationSettingsDlg_TabItem_Solution, Resources.Common_Text_SolutionId, solutionResult.errorMessage));
            }

            if (errMsg.Count != 0)
            {
                // For two errors the text is the header, a blank line, then "caption: content", a
                // new line and the detail for each error, with a CRLF between errors.
                return (false, Resources.Message_Error_CheckSetting + "\r\n\r\n" + string.Join(
                        "\r\n",
                        errMsg.Select(e => e.caption + ": " + e.content + "\r\n" + e.individualMessage)));
            }

            // An empty message goes with success; callers show the message only when check is
            // false.
            return (true, string.Empty);
        }

        /// <summary>
        /// Queries the discovery errors again and shows each broadcast entry in its own error
        /// dialog, ignoring the results. It runs after IsAccept is set, so these warnings never
        /// block the save.
        /// </summary>
        public void DisplayWarningMessage(Func<string, MessageDialogViewModel.MessageType, bool?> showMessage)
        {
            var resultDiscovery = this.DeviceDiscoveryMethodVm.Value.GetErrors().ToList();
            resultDiscovery.Where(d => d.errorType == SettingErrorErrorType.Broadcast).ToList().ForEach(d => showMessage(d.message, MessageDialogViewModel.MessageType.Error));
        }

        /// <summary>
        /// Adapter with the (title, message) signature that the device-list pages take. It always
        /// shows an error-type dialog owned by the settings window, passing the two trailing nulls
        /// as they stand.
        /// </summary>
        private void _showMessage(string title, string message)
        {
            Models.MessageUtil.ShowMessage(this._appSettingsWindow, title, message, MessageDialogViewModel.MessageType.Error, null, null);
        }
        #endregion
    }
}
