/*
 * Main-window view model that holds the shared configuration and profile lists, the commands the
 * window binds to, and a set of observable streams, each paired with an IDisposable property that
 * keeps a subscription handle. The Configuration setter and the two profile-list setters mirror
 * their data into static Global counterparts, so code outside this instance sees the same values.
 * The get-only observable and IDisposable properties can only be assigned during construction.
 * Close hands window shutdown to MainWindowService.
 */
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Umbrella.Common.ApplicationCommunication;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using UmbrellaUIModules.Common.UserControls;
using Task = System.Threading.Tasks.Task;
using DeviceListDataGrid = Bralenix.Views.UserControls.DeviceListDataGrid;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        // Global目的で使用
        public static ConfigurationControl GlobalConfiguration { get; private set; }

        private readonly MainWindowService _mainWindowService;

        private readonly DbModule _dBModule;

        private ConfigurationControl _configuration;

        /// <summary>
        /// Plain flag. Nothing in this class part reads or writes it.
        /// </summary>
        private bool _isLoaded;

        public ConfigurationControl Configuration
        {
            get { return _configuration; }
            // Every assignment also overwrites the static GlobalConfiguration. With several
            // instances, the last one assigned wins for all readers of the static property.
            set
            {
                _configuration = value;
                GlobalConfiguration = value;
            }
        }


        /// <summary>
        /// The getter returns the instance list. Readers that want the shared copy go through
        /// GlobalDmsProfileList instead.
        /// </summary>
        private List<DeviceMasterSettingsProfile> DmsProfileList
        {
            get { return _dmsProfileList; }
            // The setter copies contents instead of swapping the reference, so anyone already
            // holding _dmsProfileList or GlobalDmsProfileList sees the new items. An empty value
            // leaves both lists empty. A null value throws on ForEach after both lists are already
            // cleared.
            set
            {
                // Both lists are cleared first so they end up equal to value. Without this, old
                // entries would stay. For example, assigning three profiles twice would leave six
                // entries in each list.
                _dmsProfileList.Clear();
                GlobalDmsProfileList.Clear();
                value.ForEach(_dmsProfileList.Add);
                value.ForEach(GlobalDmsProfileList.Add);
            }
        }

        private List<ManageCertificateProfile> McProfileList
        {
            get { return _mcProfileList; }
            // Same copy-into-both-lists rule as DmsProfileList, applied to the certificate
            // profiles and GlobalMcProfileList, including the clear-then-fill order and the
            // behaviour on empty or null input.
            set
            {
                _mcProfileList.Clear();
                GlobalMcProfileList.Clear();
                value.ForEach(_mcProfileList.Add);
                value.ForEach(GlobalMcProfileList.Add);
            }
        }

        /// <summary>
        /// Expression-bodied, so the resource string is read on every access and follows the
        /// current UI culture's resource lookup.
        /// </summary>
        public string NoDeviceMessage => Properties.Resources.DeviceListDataGrid_TextBlock_NoDevices;

        /// <summary>
        /// These IDisposable properties hold subscription handles rather than streams. They are
        /// get-only, so they are set once when the instance is built.
        /// </summary>
        private IDisposable DashboardTabShowPageSubject { get; }
        private IDisposable DashboardTabMoveToDeviceTabSubject { get; }

        public TasksTabViewModel TasksTabViewModel { get; }

        public DeviceFilterList FilteringList { get; }

        private IDisposable FilteringListSubject { get; }

        /// <summary>
        /// Exposes ItemPropertyChangedSubject only as IObservable&lt;string&gt;, so callers of this
        /// property can subscribe but cannot push values.
        /// </summary>
        public IObservable<string> ItemPropertyChangedObservable => ItemPropertyChangedSubject;

        private IDisposable ItemPropertyChangedObservableSubject { get; }

        private IDisposable FilePathPermissionCheckSubject { get; }

        private IDisposable IsRemoveOldFlowFromAutoConfigProfileSubject { get; }

        private IDisposable TaskLogExportSubject { get; }

        /// <summary>
        /// AsyncReactiveCommand blocks re-execution while its async handler is still running, so a
        /// second click during an add, discover or refresh does not start a parallel run.
        /// </summary>
        public AsyncReactiveCommand AddDeviceCommand { get; }
        public AsyncReactiveCommand DiscoverCommand { get; }
        public AsyncReactiveCommand RefreshDeviceListCommand { get; }
        private IDisposable IsMasterModeSubject { get; }

        /// <summary>
        /// Emits ReadOnlyCollection snapshots, so subscribers receive the device list without being
        /// able to change it.
        /// </summary>
        private IObservable<ReadOnlyCollection<DeviceData>> GetAllDeviceListObservable { get; }
        private IDisposable GetAllDeviceListObservableSubject { get; }

        //SnackBarObservable ... 通常のタスクのSnackBarの表示に使用（Discover以外）
        public IObservable<(string message, string actionButtonString, string failureCount, NotificationType type,
            bool isRemoveSnackBarAfterCloseDialog, TimeSpan? operationTime, CreateTaskType createTaskType,
            (TasksTabViewModel, TaskLogData, bool isConductTestNotEmpty, Action<TasksTabViewModel, TaskLogData>))>
            SnackBarObservable
        { get; set; }

        private IDisposable SnackBarObservableSubject { get; }

        //DiscoverSnackBarObservable ... Discoverタスクの表示に使用
        private IObservable<(string message, string actionString, string failureCount, bool showChangeCheckboxButton,
            CreateTaskType createTaskType, Action clickButtonAction)> DiscoverSnackBarObservable
        { get; }

        private IDisposable DiscoverSnackBarObservableSubject { get; }

        //statusChangedObservable ... Updateタスクが完了し対象Deviceのstatusが変わった時に使用
        private IObservable<Tuple<string, DeviceStatus>> StatusChangedObservable { get; }

        private IDisposable StatusChangedSubject { get; }

        //UpdateTaskStatusObservable ... エンドユーザーのデータベースパスワードの変更が完了してステータスバー(タスクインジケーター)を戻したい時に使用
        private IObservable<bool> UpdateTaskStatusObservable { get; }

        private IDisposable UpdateTaskStatusSubject { get; }

        //GetIsAzureConnectedObservable ... MonitorClientのステータストラッキングにAzureの接続ステータスを参照させる為に使用
        private IObservable<bool> GetIsAzureConnectedObservable { get; }

        private IDisposable GetIsAzureConnectedSubject { get; }

        //TaskStatusChangedObservable ... タスク実行時にタスクのstatusが変わった時に使用
        private IObservable<(UmbrellaCommand Command, DeviceActionScenarioData.TaskStatus CurrentTaskStatus)> TaskStatusChangedObservable { get; }

        private IDisposable TaskStatusChangedSubject { get; }

        //updateScenarioListObservable ... Scenarioの情報を更新する時に使用
        private IObservable<List<DeviceActionScenarioData>> UpdateScenarioListObservable { get; }

        private IDisposable UpdateScenarioListSubject { get; }

        //showTaskPageObservable ... タスクページの表示に使用
        private IObservable<CreateTaskType> ShowTaskPageObservable { get; }

        private IDisposable ShowTaskPageSubject { get; }

        private IObservable<CreateTaskType> ShowClientTaskPageObservable { get; }

        private IDisposable ShowClientTaskPageSubject { get; }

        //UpdateApplicationSettingObservable ... ApplicationConfigurationの値を更新する時に使用
        private IObservable<(CallbackResult Result, bool IsCallbackReceived)> UpdateApplicationSettingObservable { get; }

        private IDisposable UpdateApplicationSettingSubject { get; }

        //ShowTaskDetailPageObservable ... タスクの詳細の表示に使用
        private IObservable<(TaskViewModel TaskViewModel, TaskDataLogViewModel TaskDataLogViewModel)>
            ShowTaskDetailPageObservable
        { get; }

        private IDisposable ShowTaskDetailPageSubject { get; }

        //ShowTaskSettingPageObservable ... タスクの設定の表示に使用
        private IObservable<(TaskViewModel TaskViewModel, ActionTypeTaskTab ActionTypeTaskTab)>
            ShowTaskSettingPageObservable
        { get; }

        private IDisposable ShowTaskSettingPageSubject { get; }

        /// <summary>
        /// Each value carries a profile name, whether the profile is checked, and the task type it
        /// belongs to, as named in the tuple.
        /// </summary>
        private IObservable<(string ProfileName, bool IsProfileChecked, CreateTaskType CreateTaskType)> UpdateProfileActiveObservable { get; }
        private IDisposable UpdateProfileActiveSubject { get; }

        /// <summary>
        /// A plain ReactiveCommand without a parameter. AddSubGroupCommand, in contrast, takes an
        /// object parameter from the binding.
        /// </summary>
        public ReactiveCommand CreateNewGroupCommand { get; }
        public ReactiveCommand<object> AddSubGroupCommand { get; }
        public ReactiveCommand CreateSmartFilterCommand { get; }
        public ReactiveCommand CreateNewAzureProfileCommand { get; }
        private IObservable<bool> FilterDeviceObservable { get; }
        private IDisposable FilterDeviceSubject { get; }

        private IObservable<bool> StaticGroupFilterDeviceObservable { get; }
        private IDisposable StaticGroupFilterDeviceSubject { get; }

        private IObservable<bool> StaticGroupNotificationShowMenuObservable { get; }
        private IDisposable StaticGroupNotificationShowMenuSubject { get; }

        public AsyncReactiveCommand DeleteDeviceCommand { get; }
        private IDisposable IsSettingLockModeSubject { get; }

        /// <summary>
        /// Navigation to pages is routed through this interface, which is fixed for the lifetime of
        /// the instance.
        /// </summary>
        private IMainWindowPageNavigator MainWindowPageNavigator { get; }

        /// <summary>
        /// Does no cleanup of its own here. The subscription handles above are not disposed by this
        /// method.
        /// </summary>
        public void Close()
        {
            _mainWindowService.Close();
        }
    }
}
