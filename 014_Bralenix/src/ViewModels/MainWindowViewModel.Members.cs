using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.ViewModels.SnackBars;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;
using UmbrellaUIModules.Common.UserControls;
using Task = System.Threading.Tasks.Task;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// The state the partial files of the main window share, and the constructor that joins the
    /// back-end notices (DbModule) and the view's commands to their handlers.
    /// </summary>
    public partial class MainWindowViewModel
    {
        // Some partial files reach the view model through these names.
        private MainWindowViewModel drb => this;
        private MainWindowService service => _mainWindowService;

        /// <summary>
        /// The locks and profile lists are static and so shared across instances. FilterDevice and
        /// OnMoveToDeviceTab read the device list under DeviceListLock.
        /// </summary>
        public static ReadWriteLock DeviceListLock { get; } = new ReadWriteLock();
        public static ReadWriteLock AzureDeviceListLock { get; } = new ReadWriteLock();
        public static List<DeviceMasterSettingsProfile> GlobalDmsProfileList { get; } = new List<DeviceMasterSettingsProfile>();
        public static List<ManageCertificateProfile> GlobalMcProfileList { get; } = new List<ManageCertificateProfile>();
        /// <summary>
        /// This is static, so it is shared by every instance of this view model. The three
        /// search-gated commands below and the delete button follow it.
        /// </summary>
        public static ReactiveProperty<bool> IsSearching { get; } = new ReactiveProperty<bool>(false);
        public static Subject<bool> UpdateAcProgressPanelAsyncSubj { get; } = new Subject<bool>();
        public static Subject<(List<TaskLogData>, List<AutoConfigurationProfile>, ConfigurationControl)> UpdateAcProgressPanelSubj { get; } =
            new Subject<(List<TaskLogData>, List<AutoConfigurationProfile>, ConfigurationControl)>();

        private readonly List<DeviceMasterSettingsProfile> _dmsProfileList = new List<DeviceMasterSettingsProfile>();
        private readonly List<ManageCertificateProfile> _mcProfileList = new List<ManageCertificateProfile>();
        private readonly object _devicesLock = new object();
        private readonly Subject<bool> _closeWaitingWindow = new Subject<bool>();
        private readonly Subject<bool> closeSplashSubject;
        private bool _startUpFlag = true;
        private readonly Subject<(string, string, string, NotificationType, bool, TimeSpan?, CreateTaskType,
            (TasksTabViewModel, TaskLogData, bool, Action<TasksTabViewModel, TaskLogData>))> _snackBarSubject =
            new Subject<(string, string, string, NotificationType, bool, TimeSpan?, CreateTaskType, (TasksTabViewModel, TaskLogData, bool, Action<TasksTabViewModel, TaskLogData>))>();
        private readonly Subject<(string, string, string, bool, CreateTaskType, Action)> _discoverSnackBarSubject =
            new Subject<(string, string, string, bool, CreateTaskType, Action)>();
        private readonly Subject<string> ItemPropertyChangedSubject = new Subject<string>();
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public ReactiveProperty<string> WindowTitle { get; } = new ReactiveProperty<string>(Resources.Common_Application_Title);
        public ReactiveProperty<bool> EnableAllControl { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<ResizeMode> WindowStyle { get; } = new ReactiveProperty<ResizeMode>(ResizeMode.NoResize);
        public ObservableCollection<DeviceDataVm> ExistDeviceList { get; } = new ObservableCollection<DeviceDataVm>();
        public ObservableCollection<DeviceDataVm> AllAzureDeviceList { get; } = new ObservableCollection<DeviceDataVm>();
        public DeviceFilterList CheckedDeviceList { get; } = new DeviceFilterList(new List<DeviceDataVm>());
        public ReactiveProperty<ObservableCollection<AllDeviceGroupVm>> AllDeviceGroupList { get; } = new ReactiveProperty<ObservableCollection<AllDeviceGroupVm>>(new ObservableCollection<AllDeviceGroupVm>());
        public ReactiveProperty<ObservableCollection<StaticGroupVm>> StaticGroupList { get; } = new ReactiveProperty<ObservableCollection<StaticGroupVm>>(new ObservableCollection<StaticGroupVm>());
        public ReactiveProperty<ObservableCollection<SmartGroupVm>> SmartGroupList { get; } = new ReactiveProperty<ObservableCollection<SmartGroupVm>>(new ObservableCollection<SmartGroupVm>());
        public ReactiveProperty<ObservableCollection<AzureProfileVm>> AzureProfileList { get; } = new ReactiveProperty<ObservableCollection<AzureProfileVm>>(new ObservableCollection<AzureProfileVm>());
        public ReactiveProperty<int> SelectedAllDeviceIndex { get; } = new ReactiveProperty<int>(0);
        /// <summary>
        /// A value of -1 means no group of that kind is selected, and FilterDevice skips that kind.
        /// </summary>
        public ReactiveProperty<int> SelectedStaticGroupIndex { get; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<int> SelectedSmartGroupIndex { get; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<int> SelectedAzureProfileIndex { get; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<bool> IsMasterMode { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> DeviceTabSelected { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> IsShowAllAction { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsShowAllInstantTask { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> RightSideIsHidden { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> DeleteDeviceEnable { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsAllChecked { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> SortColumnsTrigger { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<Visibility> DataGridVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
        public ReactiveCollection<ColumnSetting> ColumnSettings { get; } = new ReactiveCollection<ColumnSetting>();
        public SnackBarViewModel SnackBarVm { get; } = new SnackBarViewModel();
        public SnackBarViewModel DiscoverSnackBarVm { get; } = new SnackBarViewModel();
        public ReactiveProperty<Azure.ClientTabViewModel> ClientTabViewModel { get; }
        public ReactiveProperty<Dashboard.DashboardTabViewModel> DashboardTabViewModel { get; }
        public ReactiveCommand DataGridSelectAllCommand { get; } = new ReactiveCommand();
        public ReactiveCommand LoadedCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeleteDeviceContextCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ToggleLeftSideCommand { get; } = new ReactiveCommand();
        public ReactiveCommand<CreateTaskType> ActionCommand { get; } = new ReactiveCommand<CreateTaskType>();
        public ReactiveCommand<object> UpdateAzureProfileCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> DeleteAzureProfileCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> ExportAzureFilesCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> ChooseAzureHubCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> TreeViewSelectedCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> EditGroupCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> DeleteGroupCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> EditSmartFilterCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> DeleteSmartFilterCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand ColumnSettingsCommand { get; } = new ReactiveCommand();
        public ReactiveCommand HideDeviceListCommand { get; } = new ReactiveCommand();
        public ReactiveCommand<object> ApplicationSettingsCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand<object> StaticGroupShowCommand { get; } = new ReactiveCommand<object>();
        /// <summary>Devices dropped on a static group (DropItemToGroupBehavior) join it as the add-to-groups action adds them.</summary>
        public ReactiveCommand<(StaticGroupBaseVm, List<DeviceDataVm>)> AddDeviceToGroupCommand { get; } = new ReactiveCommand<(StaticGroupBaseVm, List<DeviceDataVm>)>();

        public MainWindowViewModel(MainWindowService mainWindowService, IMainWindowPageNavigator pageNavigator,
            Subject<bool> closeSplashSubject, ConfigurationControl config)
        {
            _mainWindowService = mainWindowService;
            MainWindowPageNavigator = pageNavigator;
            this.closeSplashSubject = closeSplashSubject;
            Configuration = config;
            _dBModule = DbModule.GetModule();
            IsMasterMode.Value = config.SectionAzureConnect.IsAzureMasterMode();
            // The column set depends on whether advanced mode is enabled.
            ColumnSetting.GetColumnSettings(config.SectionDeviceListColumn, config.SectionOperationMode.AdvancedModeEnable).ForEach(ColumnSettings.Add);

            // The tasks tab and the dashboard receive the same ExistDeviceList instance, not a
            // copy.
            TasksTabViewModel = new TasksTabViewModel(mainWindowService, config, ShowSnackBar, ExistDeviceList);
            ClientTabViewModel = new ReactiveProperty<Azure.ClientTabViewModel>(new Azure.ClientTabViewModel(mainWindowService, config, ShowSnackBar));
            DashboardTabViewModel = new ReactiveProperty<Dashboard.DashboardTabViewModel>(new Dashboard.DashboardTabViewModel(ExistDeviceList, config));
            // This is built over ExistDeviceList before the subscriptions below that read
            // FilteringList.
            FilteringList = new DeviceFilterList(ExistDeviceList);

            // Notices of the back-end service, as DbModule hands them on.
            SnackBarObservable = _snackBarSubject;
            // The subject nests its last four values in one inner tuple; this spreads them back
            // out so the handler gets one flat tuple of eleven values. These two snack-bar
            // subjects are not moved to the dispatcher, so their handlers run on the thread that
            // calls OnNext.
            SnackBarObservableSubject = SnackBarObservable.Subscribe(x => OnSnackBarStarted_Work((x.Item1, x.Item2, x.Item3, x.Item4, x.Item5, x.Item6, x.Item7,
                x.Item8.Item1, x.Item8.Item2, x.Item8.Item3, x.Item8.Item4)));
            DiscoverSnackBarObservable = _discoverSnackBarSubject;
            DiscoverSnackBarObservableSubject = DiscoverSnackBarObservable.Subscribe(OnDiscoverStarted_Work);
            StatusChangedObservable = _dBModule.StatusChangedSubject;
            // DbModule subjects are moved to the dispatcher, so their handlers can update bound
            // collections and properties.
            StatusChangedSubject = StatusChangedObservable.ObserveOnDispatcher().Subscribe(OnDeviceStatusChanged_Work);
            GetAllDeviceListObservable = _dBModule.UpdateDeviceListSubject;
            GetAllDeviceListObservableSubject = GetAllDeviceListObservable.ObserveOnDispatcher().Subscribe(FinishMasterDbxProcess);
            UpdateTaskStatusObservable = _dBModule.UpdateTaskStatusSubject;
            UpdateTaskStatusSubject = UpdateTaskStatusObservable.ObserveOnDispatcher().Subscribe(RefreshInstantTaskAndAction);
            GetIsAzureConnectedObservable = _dBModule.NotifyAzureConnectedSubject;
            GetIsAzureConnectedSubject = GetIsAzureConnectedObservable.ObserveOnDispatcher().Subscribe(OnAzureConnectionChanged_Work);
            TaskStatusChangedObservable = _dBModule.TaskStatusChangedSubject.Select(x => (x.command, x.status));
            TaskStatusChangedSubject = TaskStatusChangedObservable.ObserveOnDispatcher().Subscribe(SelectTaskHandle);
            UpdateScenarioListObservable = _dBModule.UpdateScenarioListSubject;
            UpdateScenarioListSubject = UpdateScenarioListObservable.ObserveOnDispatcher().Subscribe(_ => RefreshInstantTaskAndAction(true));
            UpdateApplicationSettingObservable = _dBModule.UpdateApplicationSettingObservable.Select(x => (x.callbackResult, x.isRestore));
            UpdateApplicationSettingSubject = UpdateApplicationSettingObservable.ObserveOnDispatcher().Subscribe(ReloadDataWhenOpening);
            // This subscription is kept in _subscriptions, so DisposeIObservable ends it along
            // with the others.
            _subscriptions.Add(UpdateApplicationSettingObservable.ObserveOnDispatcher().Subscribe(_ => FinishUpdateApplicationSettingProcess()));
            FilePathPermissionCheckSubject = _dBModule.FilePathPermissionCheckSubject.ObserveOnDispatcher().Subscribe(ShowServicePermissionsChangedError);
            IsRemoveOldFlowFromAutoConfigProfileSubject = _dBModule.IsRemoveOldFlowFromAutoConfigProfileSubject.ObserveOnDispatcher().Subscribe(ShowOldFlowRemovedError);
            TaskLogExportSubject = _dBModule.TaskLogExportSubject.ObserveOnDispatcher().Subscribe(x => OnTaskLogExported(x));

            // The task tab's requests.
            ShowTaskPageObservable = TasksTabViewModel.ShowTaskPageSubject;
            ShowTaskPageSubject = ShowTaskPageObservable.Subscribe(AddTaskOfType);
            ShowTaskDetailPageObservable = TasksTabViewModel.ShowTaskDetailPageSubject;
            ShowTaskDetailPageSubject = ShowTaskDetailPageObservable.Subscribe(ShowTaskDetail);
            ShowTaskSettingPageObservable = TasksTabViewModel.ShowTaskSettingsPageSubject;
            ShowTaskSettingPageSubject = ShowTaskSettingPageObservable.Subscribe(TaskFinishedHandle);
            UpdateProfileActiveObservable = TasksTabViewModel.UpdateProfileActiveSubject;
            UpdateProfileActiveSubject = UpdateProfileActiveObservable.Subscribe(SetTaskProfileActive);
            // These subscriptions bind to the tab instances created above. Assigning a new Value
            // later would not rewire them.
            ShowClientTaskPageObservable = ClientTabViewModel.Value.ShowTaskPageSubject;
            ShowClientTaskPageSubject = ShowClientTaskPageObservable.Subscribe(AddTaskOfType);
            DashboardTabShowPageSubject = DashboardTabViewModel.Value.ShowPage.Subscribe(ShowCreateTaskPage);
            DashboardTabMoveToDeviceTabSubject = DashboardTabViewModel.Value.MoveToDeviceTab.Subscribe(OnMoveToDeviceTab);

            // The device list and the group tree.
            ItemPropertyChangedObservableSubject = ItemPropertyChangedObservable.Subscribe(OnDeviceCheckedListChanged_Work);
            FilteringListSubject = FilteringList.FilteringWord.Subscribe(OnDeviceCheckedListChanged_Work);
            FilteringList.OnFilter += OnDeviceStatusDetailRefresh_Work;
            IsMasterModeSubject = IsMasterMode.Subscribe(UpdateClientConnectionVisibility);
            FilterDeviceObservable = AzureConnectTypeVm.FilterDeviceSubject;
            FilterDeviceSubject = FilterDeviceObservable.Subscribe(OnFilterDeviceHideStaticGroupChecked_Work);
            StaticGroupFilterDeviceObservable = StaticGroupSubVm.FilterDeviceSubject;
            StaticGroupFilterDeviceSubject = StaticGroupFilterDeviceObservable.Subscribe(OnFilterDeviceInStaticGroupChecked_Work);
            StaticGroupNotificationShowMenuObservable = StaticGroupSubVm.NotificationShowMenu;
            StaticGroupNotificationShowMenuSubject = StaticGroupNotificationShowMenuObservable.Subscribe(OnExistStaticGroupChanged_Work);
            // This handler is removed again in DisposeIObservable.
            ExistDeviceList.CollectionChanged += OnExistDeviceChangeAction_Work;
            _subscriptions.Add(CheckedDeviceList.List.ToCollectionChanged().Subscribe(OnCheckedDeviceCollectionChanged_Work));
            // These run at once with the starting index (0 or -1) and then on every change, so
            // their handlers must accept the initial value.
            _subscriptions.Add(SelectedAllDeviceIndex.Subscribe(OnSelectedAllDeviceIndexChanged_Work));
            _subscriptions.Add(SelectedSmartGroupIndex.Subscribe(OnSelectedSmartGroupIndexChanged_Work));
            _subscriptions.Add(SelectedStaticGroupIndex.Subscribe(OnSelectedStaticGroupIndexChanged_Work));
            _subscriptions.Add(SelectedAzureProfileIndex.Subscribe(OnSelectedAzureProfileIndexChanged_Work));
            // A ReactiveProperty sends its current value as soon as it is subscribed. Skip(1)
            // drops that first empty collection, so the handler runs only when a new collection is
            // assigned to Value. Adding to or removing from the existing collection does not
            // trigger it.
            _subscriptions.Add(StaticGroupList.Skip(1).Subscribe(OnStaticGroupListChanged_Work));
            _subscriptions.Add(SmartGroupList.Skip(1).Subscribe(UpdateSmartGroups));
            _subscriptions.Add(AzureProfileList.Skip(1).Subscribe(UpdateAzureProfileStatusAndClientInfo));
            _subscriptions.Add(IsSearching.Subscribe(OnSearchBoxSet_Work));
            _subscriptions.Add(UpdateAcProgressPanelAsyncSubj.ObserveOnDispatcher().Subscribe(_ => UpdateAutoConfigProgress()));
            _subscriptions.Add(UpdateAcProgressPanelSubj.ObserveOnDispatcher().Subscribe(UpdateAutoConfigProgress));
            // Only false closes the waiting window; true is ignored here.
            _subscriptions.Add(_closeWaitingWindow.Where(x => !x).Subscribe(_ => CloseWindowAction()));

            // The view's commands.
            _subscriptions.Add(LoadedCommand.Subscribe(OnLoaded_Work));
            _subscriptions.Add(DataGridSelectAllCommand.Subscribe(OnSearchingBox_Work));
            _subscriptions.Add(DeleteDeviceContextCommand.Subscribe(OnDeleteDevice_Work));
            _subscriptions.Add(ToggleLeftSideCommand.Subscribe(_ => ToggleLeftSide()));
            _subscriptions.Add(ActionCommand.Subscribe(OnAction));
            _subscriptions.Add(AddDeviceToGroupCommand.Subscribe(AddDeviceToStaticGroup));
            _subscriptions.Add(UpdateAzureProfileCommand.Subscribe(UpdateAzureProfile));
            _subscriptions.Add(DeleteAzureProfileCommand.Subscribe(DeleteAzureProfileAction));
            _subscriptions.Add(ExportAzureFilesCommand.Subscribe(ExportAzureFilesAction));
            _subscriptions.Add(ChooseAzureHubCommand.Subscribe(ChooseAzureHub));
            _subscriptions.Add(TreeViewSelectedCommand.Subscribe(TreeViewSelected));
            _subscriptions.Add(EditGroupCommand.Subscribe(EditGroupCommandAction));
            _subscriptions.Add(DeleteGroupCommand.Subscribe(DeleteGroupContentVm_Execute));
            _subscriptions.Add(EditSmartFilterCommand.Subscribe(EditSmartFilter_Click));
            _subscriptions.Add(DeleteSmartFilterCommand.Subscribe(DeleteSmartFilter_Click));
            _subscriptions.Add(ColumnSettingsCommand.Subscribe(_ => ConfigSettingsAction()));
            _subscriptions.Add(HideDeviceListCommand.Subscribe(_ => HideDeviceListCommandAction()));
            _subscriptions.Add(ApplicationSettingsCommand.Subscribe(ValidationHandle));
            _subscriptions.Add(StaticGroupShowCommand.Subscribe(SmartFilter_Click));
            // These commands are enabled only while no search runs. AsyncReactiveCommand also
            // stays disabled while its own async handler is running.
            DiscoverCommand = IsSearching.Select(s => !s).ToAsyncReactiveCommand();
            DiscoverCommand.Subscribe(SubscribeDiscovery);
            AddDeviceCommand = IsSearching.Select(s => !s).ToAsyncReactiveCommand();
            AddDeviceCommand.Subscribe(SubscribeAddDevice);
            RefreshDeviceListCommand = IsSearching.Select(s => !s).ToAsyncReactiveCommand();
            RefreshDeviceListCommand.Subscribe(UpdateStatusAsync);
            // The delete button's state is set in UpdateAllCheckStatus.
            DeleteDeviceCommand = DeleteDeviceEnable.ToAsyncReactiveCommand();
            DeleteDeviceCommand.Subscribe(DeleteDevice);
            CreateNewGroupCommand = new ReactiveCommand();
            CreateNewGroupCommand.Subscribe(EditStaticGroup);
            AddSubGroupCommand = new ReactiveCommand<object>();
            AddSubGroupCommand.Subscribe(AddSubGroupCommandAction);
            CreateSmartFilterCommand = new ReactiveCommand();
            CreateSmartFilterCommand.Subscribe(NewMenu_Click);
            CreateNewAzureProfileCommand = new ReactiveCommand();
            CreateNewAzureProfileCommand.Subscribe(AddAzureProfile);
        }

        public bool CancelEditSettingsWithEditorTask() => CancelPageTask<EditSettingsWithEditorPageViewModel>(vm => vm.CancelCommand);

        public bool CancelRemotePanelTask() => CancelPageTask<RemotePanelPageViewModel>(vm => vm.CancelCommand);

        /// <summary>Cancels the task of the page the main frame shows, when it is a page of that kind; the window may close unless that page cannot cancel now.</summary>
        private bool CancelPageTask<T>(Func<T, ReactiveCommand> cancelCommand) where T : class
        {
            // If the window is not a MainWindow, the frame holds no FrameworkElement, or the page
            // is of another type, nothing is cancelled and the result is true.
            if (((_mainWindowService.TargetWindow as Views.MainWindow)?.MainFrame.Content as FrameworkElement)?.DataContext is T vm)
            {
                // Returning false tells the caller the page refuses to cancel now, so the window
                // should stay open.
                if (!cancelCommand(vm).CanExecute())
                    return false;
                cancelCommand(vm).Execute();
            }
            return true;
        }

        /// <summary>Ends every subscription the constructor made, when the window closes.</summary>
        public void DisposeIObservable()
        {
            ExistDeviceList.CollectionChanged -= OnExistDeviceChangeAction_Work;
            // Any subscription still null is skipped by the null-conditional Dispose.
            new[]
            {
                DashboardTabShowPageSubject, DashboardTabMoveToDeviceTabSubject, FilteringListSubject, ItemPropertyChangedObservableSubject,
                FilePathPermissionCheckSubject, IsRemoveOldFlowFromAutoConfigProfileSubject, TaskLogExportSubject, IsMasterModeSubject,
                GetAllDeviceListObservableSubject, SnackBarObservableSubject, DiscoverSnackBarObservableSubject, StatusChangedSubject,
                UpdateTaskStatusSubject, GetIsAzureConnectedSubject, TaskStatusChangedSubject, UpdateScenarioListSubject, ShowTaskPageSubject,
                ShowClientTaskPageSubject, UpdateApplicationSettingSubject, ShowTaskDetailPageSubject, ShowTaskSettingPageSubject,
                UpdateProfileActiveSubject, FilterDeviceSubject, StaticGroupFilterDeviceSubject, StaticGroupNotificationShowMenuSubject, IsSettingLockModeSubject,
            }.Concat(_subscriptions).ToList().ForEach(d => d?.Dispose());
            // The child tabs end their own subscriptions.
            TasksTabViewModel.DisposeIObservable();
            DashboardTabViewModel.Value.DisposeIObservable();
            ClientTabViewModel.Value.DisposeIObservable();
        }

        /// <summary>
        /// The last four arguments are packed into the inner tuple that _snackBarSubject expects.
        /// The flat handler unpacks them again.
        /// </summary>
        private void SnackBarSubjectOnNext(string title, string text, string buttonText, NotificationType type = NotificationType.info,
            bool isProgressRing = false, TimeSpan? operationTime = null, CreateTaskType taskType = CreateTaskType.Unknow,
            TasksTabViewModel tasksTab = null, TaskLogData taskLog = null, bool showDetail = false,
            Action<TasksTabViewModel, TaskLogData> navigateToTaskDetail = null)
            => _snackBarSubject.OnNext((title, text, buttonText, type, isProgressRing, operationTime, taskType, (tasksTab, taskLog, showDetail, navigateToTaskDetail)));

        private void DiscoverSnackBarSubjectOnNext(string title, string text, string buttonText, bool isProgressRing = false,
            CreateTaskType taskType = CreateTaskType.Unknow, Action cancelDiscover = null)
            => _discoverSnackBarSubject.OnNext((title, text, buttonText, isProgressRing, taskType, cancelDiscover));

        /// <summary>
        /// Shows the banner. A started test mail keeps its banner until its result comes; any
        /// other notice closes after the given time.
        /// </summary>
        private void SetSnackBarLivePeriod(CreateTaskType type, TimeSpan transitionTime)
        {
            SnackBarVm.IsActive.Value = true;
            // Disposing the timer cancels any pending auto-close, so the start banner of a test
            // mail stays up until a later notice replaces it.
            if (type == CreateTaskType.SendTestMailStart)
            {
                SnackBarVm.TimerSub?.Dispose();
            }
            else
            {
                // A successful test mail hides the busy indicator its start banner showed, then
                // closes like any other notice.
                if (type == CreateTaskType.SendTestMailSucceed)
                {
                    SnackBarVm.ShowIndicator.Value = false;
                }
                SnackBarVm.CloseAfterDuration(transitionTime);
            }
            // The type is remembered for the next notice.
            SnackBarVm.PreviousTaskType = type;
        }

        /// <summary>Asks the service to stop the running discovery.</summary>
        private async void CancelDiscover()
        {
            // The button is disabled first, so it cannot be pressed again while the cancels are
            // being sent.
            DiscoverSnackBarVm.RightButtonEnable.Value = false;
            // A null result is treated as no scenarios. ConfigureAwait(true) resumes on the
            // captured UI context.
            var scenarios = await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true) ?? new List<DeviceActionScenarioData>();
            // This cancels every Discover and Refresh scenario the platform reports, not only one
            // started from this window.
            scenarios.Where(s => s.ActionTypeMainId == DeviceActionScenarioData.ActionType.Discover || s.ActionTypeMainId == DeviceActionScenarioData.ActionType.Refresh)
                .ToList().ForEach(s => PlatformAccess.Instance.CancelScenario(s.DeviceActionScenarioId));
        }

        private void NavigateToTaskDetail(TaskViewModel taskVm, TaskLogData taskLog)
            => ShowTaskDetail((taskVm, new TaskDataLogViewModel(taskLog, Configuration)));

        /// <summary>
        /// Shows the devices of the selected group (all devices, a smart or static group, or an
        /// Azure profile) in the device list.
        /// </summary>
        public void FilterDevice()
        {
            // The order of precedence is smart group, then static group, then Azure profile, where
            // -1 means nothing is selected. For a profile, its selected connection type wins over
            // the profile itself. When nothing is selected, the list shows every device.
            GroupVm selected = SelectedSmartGroupIndex.Value != -1 ? SmartGroupList.Value.FirstOrDefault(x => x.IsSelect.Value)
                : SelectedStaticGroupIndex.Value != -1 ? StaticGroupList.Value.Select(GetSelectedGroup).FirstOrDefault(x => x != null)
                : SelectedAzureProfileIndex.Value != -1 ? AzureProfileList.Value.Where(x => x.IsSelect.Value).Select(p => p.AzureConnectTypes.FirstOrDefault(t => t.IsSelect.Value) ?? (GroupVm)p).FirstOrDefault()
                : null;
            List<DeviceDataVm> list;
            // The read lock is held only while the copy is made. ChangeList then works on that
            // copy outside the lock.
            using (DeviceListLock.Read())
            {
                list = selected == null ? ExistDeviceList.ToList()
                    : ExistDeviceList.Where(d => selected.DeviceIdList.Value.Contains(d.MachineId.Value)).ToList();
            }
            FilteringList.ChangeList(list);
            UpdateAllCheckStatus();
        }

        /// <summary>The dashboard chart's click: the Devices tab shows the devices of the group that have the chosen status.</summary>
        private void OnMoveToDeviceTab((DeviceStatus Status, GroupVm Group) x)
        {
            DeviceTabSelected.Value = true;
            // DeviceStatus.All matches every device of the group, whatever its status.
            using (DeviceListLock.Read())
                FilteringList.ChangeList(ExistDeviceList.Where(d => x.Group.DeviceIdList.Value.Contains(d.MachineId.Value)
                    && (x.Status == DeviceStatus.All || d.Status.Value == x.Status)).ToList());
            UpdateAllCheckStatus();
        }

        /// <summary>The selected sub-group of g (second or third level), else g when it is selected.</summary>
        private static GroupVm GetSelectedGroup(StaticGroupVm g)
        {
            // A selected sub-group takes precedence over g even when g is selected too. For each
            // second-level item, the item itself is used when it is selected, else whatever
            // GetSelectedSubMenu finds under it.
            GroupVm sub = g.AzureConnectTypes.Value.Select(t => t.IsSelect.Value ? t : GetSelectedSubMenu(t)).FirstOrDefault(x => x != null);
            return sub ?? (g.IsSelect.Value ? g : null);
        }

        /// <summary>Keeps the checked list, the "all checked" box and the delete button in step with the devices' check boxes.</summary>
        private void UpdateAllCheckStatus()
        {
            var checkedList = FilteringList.List.Where(d => d.IsSelected.Value).ToList();
            // The comparison is order-sensitive. The checked list is replaced only when its
            // members or their order differ, so an unchanged selection raises no collection change
            // for the handler subscribed to it.
            if (!checkedList.SequenceEqual(CheckedDeviceList.List))
            {
                CheckedDeviceList.ChangeList(checkedList);
            }
            // An empty list gives false, so the "all checked" box is cleared when nothing is
            // shown.
            IsAllChecked.Value = FilteringList.List.Any() && FilteringList.List.All(d => d.IsSelected.Value);
            // Deletion needs at least one local device among the checked ones and no search in
            // progress. The same rule enables the update-specific-device menu.
            DeleteDeviceEnable.Value = !IsSearching.Value && checkedList.Any(IsLocalDevice);
            SetMenuButtonEnable(CreateTaskType.UpdateSpecificDevice, !IsSearching.Value && checkedList.Any(IsLocalDevice));
        }

        private static bool IsLocalDevice(DeviceDataVm d) => Umbrella.Common.Util.DeviceDataHelper.IsLocalDevice(d.DeviceDataCopy);

        private bool IsInstantTask(DeviceActionScenarioData.ActionType type) => DeviceActionScenarioData.IsInstantTask(type);

        private void ModifyDeviceDetailProperties(DeviceDataVm d)
        {
            d.ConfigurationDisplayName = GetConfigurationDisplayName(d.DeviceDataCopy.DeviceMasterSettingsProfileId);
            UpdateDeviceAzureProfileName(d);
        }

        /// <summary>
        /// An empty or null id gives an empty name. An id that matches no loaded profile is shown
        /// as the id itself.
        /// </summary>
        private string GetConfigurationDisplayName(string configProfileName)
            => string.IsNullOrEmpty(configProfileName) ? string.Empty
                : (_dmsProfileList.FirstOrDefault(p => p.ProfileId == configProfileName)?.Name ?? configProfileName);

        /// <summary>
        /// A null result becomes an empty list, and the setter runs back on the UI context.
        /// </summary>
        private async Task LoadAllDmsProfileListToApp()
            => DmsProfileList = await PlatformAccess.Instance.GetDeviceMasterSettingsProfileListAsync().ConfigureAwait(true) ?? new List<DeviceMasterSettingsProfile>();

        private async Task LoadAllMcProfileListToApp()
            => McProfileList = await PlatformAccess.Instance.GetManageCertificateProfileListAsync().ConfigureAwait(true) ?? new List<ManageCertificateProfile>();

        private void UpdateDeviceMasterSettings(List<DeviceMasterSettingsProfile> profiles) => DmsProfileList = profiles;

        private void UpdateManageCertificate(List<ManageCertificateProfile> profiles) => McProfileList = profiles;

        /// <summary>Takes the new settings as the program's own and saves them through the service; a client's settings go to its row of the Azure table too.</summary>
        private async Task UpdateApplicationSettingAsync(ConfigurationControl config)
        {
            // The new configuration is stored before the client table update, the date format
            // refresh and FilterDevice, which all read it.
            Configuration = config;
            IsMasterMode.Value = config.SectionAzureConnect.IsAzureMasterMode();
            // The file is saved on the thread pool. ConfigureAwait(true) brings the remaining
            // steps, which touch bound properties, back to the UI context.
            await Task.Run(() => new ConfigurationFileSaver().SaveDefaultConfigurationControl(config)).ConfigureAwait(true);
            // Only a client writes its settings to the Azure table.
            if (config.SectionAzureConnect.Mode == ModeFilter.Client)
                await UpdateTableClientSettingAsync().ConfigureAwait(true);
            UpdateDateTimeFormat();
            DashboardTabViewModel.Value.UpdateConfig(config);
            FilterDevice();
        }

        private void UpdateDateTimeFormat()
        {
            TasksTabViewModel.UpdateDateTimeFormat(Configuration.SectionPreferences.DateFormat);
            Bralenix.ViewModels.Dashboard.DashboardTabViewModel.UpdateAcProgressDateTimeFormat(Configuration);
        }

        /// <summary>The dashboard's all-devices group (with its print volume) and its static groups.</summary>
        private void UpdateDashboard()
        {
            // The all-devices groups are passed first, then the static groups, both against the
            // same device list.
            DashboardTabViewModel.Value.UpdateDashboard(AllDeviceGroupList.Value, ExistDeviceList, Configuration);
            DashboardTabViewModel.Value.UpdateDashboard(StaticGroupList.Value, ExistDeviceList, Configuration);
        }

        private void UpdateGroup() => OnStaticGroupUpdate();

        private void UpdateStaticGroup() => CreateStaticGroup();

        private void SetSectionStaticGroupToConfigFileExtend(ObservableCollection<StaticGroupVm> groups)
        {
            // Only the top-level static groups go in this section; their sub-groups go in
            // SectionStaticGroupSubSub.
            Configuration.SectionStaticGroup = groups.Select(g => g.GetGroupInfo()).ToList();
            // Second-level groups and their third-level items are flattened into one list, each
            // item followed by its own children. For example, subs A (children A1, A2) and B give
            // [A, A1, A2, B].
            Configuration.SectionStaticGroupSubSub = groups.SelectMany(g => g.AzureConnectTypes.Value)
                .SelectMany(s => new[] { s.GetGroupInfo() }.Concat(s.SubMenu.Value.Select(x => x.GetGroupInfo()))).ToList();
            // Unlike the save in UpdateApplicationSettingAsync, this one runs synchronously on the
            // calling thread.
            new ConfigurationFileSaver().SaveDefaultConfigurationControl(Configuration);
        }

        private void SetSectionSmartGroupToConfigFile(ObservableCollection<SmartGroupVm> groups)
        {
            Configuration.SectionSmartFilter = groups.Select(g => g.GetFilterInfo()).ToList();
            new ConfigurationFileSaver().SaveDefaultConfigurationControl(Configuration);
        }

        private void SetSectionAzureProfileToConfigFile(ObservableCollection<AzureProfileVm> profiles)
        {
            Configuration.SectionAzureProfile = profiles.Select(p => p.GetAzureProfileInfo()).ToList();
            new ConfigurationFileSaver().SaveDefaultConfigurationControl(Configuration);
        }
    }
}
