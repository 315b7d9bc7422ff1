namespace Bralenix.ViewModels
{
    using Bralenix.Models;
    using Bralenix.Models.Configurations;
    using Bralenix.Models.Filtering;
    using Bralenix.Properties;
    using Bralenix.Services;
    using Bralenix.ViewModels.ContentVMs;
    using Livet;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Reactive.Bindings;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Umbrella.Common.ApplicationCommunication.Command;
    using Umbrella.Common.Data.AutoProvisioning;
    using Umbrella.Common.Data.Azure.ClientConfigureSettings;
    using Umbrella.Common.Data.ConfigurationControl;
    using Umbrella.Common.Data.DeviceActionScenario;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Data.TaskLog;
    using Umbrella.Common.Util;
    using TaskStatus = Bralenix.ViewModels.ContentVMs.TaskStatus;

    /// <summary>
    /// TaskViewModelのあつまり
    /// </summary>
    public class TaskViewModel : ViewModel
    {
        /// <summary>
        /// アクションボタンのアイコン(DeleteIconPath)
        /// </summary>
        public const string DeleteIconPath = "/Bralenix;component/Resources/Image/Delete.png";

        /// <summary>
        /// アクションボタンのアイコン(StopIconPath)
        /// </summary>
        public const string StopIconPath = "/Bralenix;component/Resources/Image/Stop.png";

        /// <summary>
        /// アクションボタンのアイコン(ActivateIconPath)
        /// </summary>
        public const string ActivateIconPath = "/Bralenix;component/Resources/Image/Activate.png";

        /// <summary>
        /// アクションボタンのアイコン(ExportIconPath)
        /// </summary>
        public const string ExportIconPath = "/Bralenix;component/Resources/Image/Export.png";

        /// <summary>
        /// アクションボタンのアイコン(TaskSettingIconPath)
        /// </summary>
        public const string TaskSettingIconPath = "/Bralenix;component/Resources/Image/TaskSettings.png";

        /// <summary>
        /// アクションボタンのアイコン(SendMailSettingIconPath)
        /// </summary>
        public const string SendMailSettingIconPath = "/Bralenix;component/Resources/Image/SendTestEmail.png";

        /// <summary>
        /// アクションボタンのアイコン(ShowDetailIconPath)
        /// </summary>
        public const string ShowDetailIconPath = "/Bralenix;component/Resources/Image/ShowDetail.png";

        /// <summary>
        /// アクションボタンのアイコン(OpenApplicationLogIconPath)
        /// </summary>
        public const string OpenApplicationLogIconPath = "/Bralenix;component/Resources/Image/DeviceList.png";

        /// <summary>
        /// アクションボタンのアイコン(DeactivateIconPath)
        /// </summary>
        public const string DeactivateIconPath = "/Bralenix;component/Resources/Image/Inactivate.png";

        /// <summary>
        /// アクションボタンのアイコン(RunNowIconPath)
        /// </summary>
        public const string RunNowIconPath = "/Bralenix;component/Resources/Image/RunNow.png";

        // Current Tasks ControlPanel

        /// <summary>
        /// 親ウインドウ
        /// </summary>
        protected readonly MainWindowService MainWindowService;

        /// <summary>
        /// Gets WorkingTaskList
        /// 作業中のタスク
        /// WorkingTaskList.Value.現在表示している ObservableCollection
        /// </summary>
        public ReactiveProperty<ObservableCollection<TaskDataLogViewModel>> WorkingTaskList { get; }

        /// <summary>
        /// Gets CompletedTaskList
        /// Completed task
        /// 完了したタスク
        /// </summary>
        public TaskFilterList CompletedTaskList { get; }

        /// <summary>
        /// Gets CompletedTaskListSubject
        /// </summary>
        protected IDisposable CompletedTaskListSubject { get; }

        /// <summary>
        /// Gets DeleteTaskCommand
        /// </summary>
        public ReactiveCommand DeleteTaskCommand { get; }

        /// <summary>
        /// Gets Header
        /// </summary>
        public ReactiveProperty<string> HeaderWithNumber { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// Gets Header
        /// </summary>
        public ReactiveProperty<string> Header { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// Gets Icon
        /// </summary>
        public ReactiveProperty<string> Icon { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// Gets TaskList
        /// </summary>
        public ReactiveCollection<TaskDataLogViewModel> TaskList { get; } = new ReactiveCollection<TaskDataLogViewModel>();

        /// <summary>
        /// Gets TaskSelectionChangedCommand
        /// </summary>
        public ReactiveCommand<object> TaskSelectionChangedCommand { get; } = new ReactiveCommand<object>();

        /// <summary>
        /// Gets TaskDoubleClickCommand
        /// </summary>
        public ReactiveCommand<object> TaskDoubleClickCommand { get; } = new ReactiveCommand<object>();

        /// <summary>
        /// Gets or sets ShowDiscoveryPageCommand
        /// </summary>
        public ReactiveCommand ShowDiscoveryPageCommand { get; set; } = new ReactiveCommand();

        /// <summary>
        /// Gets DiscoveryImportCommand
        /// </summary>
        public ReactiveCommand DiscoveryImportCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Gets SelectedTask
        /// 選択中のタスク
        /// </summary>
        public ReactiveProperty<TaskDataLogViewModel> SelectedTask { get; }

        /// <summary>
        /// 作業中のタスク切り替わりのサブスクライブ
        /// 作業中タスクのSelectionChangedイベント用
        /// </summary>
        protected IDisposable SelectedWorkingTaskIndexSubject { get; }

        /// <summary>
        /// 完了したタスク切り替わりのサブスクライブ
        /// 完了したタスクのSelectionChangedイベント用
        /// </summary>
        protected IDisposable SelectedCompletedTaskIndexSubject { get; }

        /// <summary>
        /// Gets or sets リダイレクト用のSubject
        /// </summary>
        public Subject<ValueTuple<TaskViewModel, TaskDataLogViewModel>> ShowTaskDetailPageSubject { get; protected set; }

        /// <summary>
        /// Gets or sets リダイレクト用のSubject
        /// </summary>
        public Subject<ValueTuple<TaskViewModel, ActionTypeTaskTab>> ShowTaskSettingsPageSubject { get; protected set; }

        /// <summary>
        /// Gets or sets Subject to update AutoConfigurationProfile IsActive when run task
        /// </summary>
        public Subject<(string ProfileId, bool IsActive, CreateTaskType TaskType)> UpdateProfileActiveSubject { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether is instant task
        /// </summary>
        public bool IsInstantTask { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether is DeviceMasterSettings
        /// </summary>
        public bool IsDeviceMasterSettings { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether is ManageCertificate
        /// </summary>
        public bool IsManageCertificate { get; protected set; }

        /// <summary>
        /// Gets or sets ブラウザの設定ファイル(共通設定+アプリケーション設定+言語設定)
        /// </summary>
        public ConfigurationControl Configuration { get; set; }

        /// <summary>
        /// Gets アクションの結果をもらったらそのコールバック メッセージ
        /// </summary>
        protected Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> ShowSnackBarAction { get; }

        /// <summary>
        /// Gets or sets Observable for UpdateApplicationSettingSubject
        /// </summary>
        protected IObservable<ValueTuple<CallbackResult, bool>> UpdateApplicationSettingObservable { get; set; }

        /// <summary>
        /// Subject to Observe update application setting
        /// </summary>
        protected IDisposable UpdateApplicationSettingSubject { get; }

        /// <summary>
        /// Gets ActionButtonのリスト(Working)
        /// </summary>
        public ReactiveCollection<ActionButtonViewModel> WorkingActionList { get; } = new ReactiveCollection<ActionButtonViewModel>();

        /// <summary>
        /// Gets ActionButtonのリスト(Completed)
        /// </summary>
        public ReactiveCollection<ActionButtonViewModel> CompletedActionList { get; } = new ReactiveCollection<ActionButtonViewModel>();

        /// <summary>
        /// Gets ActionButtonのリスト(MultipleTask)
        /// </summary>
        public ReactiveCollection<ActionButtonViewModel> MultipleTaskActionList { get; } = new ReactiveCollection<ActionButtonViewModel>();

        /// <summary>
        /// Gets or sets ドロップダウンのセレクトボックスViewModel
        /// </summary>
        public ReactiveProperty<int> SelectedStatusIndex { get; } = new ReactiveProperty<int>(0);

        /// <summary>
        /// Gets ドロップダウンのリスト
        /// </summary>
        public ReactiveCollection<TaskStatus> StatusList { get; } = new ReactiveCollection<TaskStatus>();

        /// <summary>
        /// Gets or sets 着信アイコンを表示するかどうか
        /// </summary>
        public ReactiveProperty<bool> IsNeedShowBudge { get; } = new ReactiveProperty<bool>();

        /// <summary>
        /// Gets or sets エラーアイコンを表示するかどうか
        /// </summary>
        public ReactiveProperty<bool> IsErrorBudge { get; } = new ReactiveProperty<bool>();

        /// <summary>
        /// Gets or sets IsSelected
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>(false, mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// Gets or sets AutomationFlowInfo
        /// </summary>
        public ReactiveProperty<string> AutomationFlowInfo { get; } = new ReactiveProperty<string>(string.Empty);

        // Task Action Detail Control
        /// <summary>
        /// Gets 右パネルの表示状態
        /// </summary>
        public ReactiveProperty<System.Windows.Visibility> TaskRightPanelVisibility { get; } =
            new ReactiveProperty<System.Windows.Visibility>(System.Windows.Visibility.Collapsed);

        /// <summary>
        /// Gets or sets 作業中のタスクのSelectionMode
        /// </summary>
        public ReactiveProperty<DataGridSelectionMode> WorkingTaskListSelectionMode { get; } =
            new ReactiveProperty<DataGridSelectionMode>(DataGridSelectionMode.Single);

        /// <summary>
        /// Gets or sets 作業中のタスクでSelectedItemのIndex
        /// </summary>
        public ReactiveProperty<int> SelectedWorkingTaskIndex { get; set; } =
            new ReactiveProperty<int>(-1);

        /// <summary>
        /// Gets or sets 完了したタスクでSelectedItemのIndex
        /// </summary>
        public ReactiveProperty<int> SelectedCompletedTaskIndex { get; } =
            new ReactiveProperty<int>(-1);

        /// <summary>
        /// Gets or sets 完了したタスクのグリッドの全選択チェック状態
        /// </summary>
        public ReactiveProperty<bool?> IsCompletedTaskListCheckAll { get; } = new ReactiveProperty<bool?>(false);

        /// <summary>
        /// Gets or sets 作業中のタスクのグリッドの全選択チェック状態
        /// </summary>
        public ReactiveProperty<bool?> IsWorkingTaskListCheckAll { get; } = new ReactiveProperty<bool?>(false);

        /// <summary>
        /// Gets or sets タスクリストのSelectionChangedイベントでListBoxから取得するタスク
        /// </summary>
        protected List<TaskDataLogViewModel> SelectedItems { get; set; } = new List<TaskDataLogViewModel>();

        /// <summary>
        /// Gets or sets a value indicating whether MultipleTask select
        /// </summary>
        public ReactiveProperty<bool> MultipleTaskSelected { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Gets or sets MultipleTaskSelectの文字列
        /// </summary>
        public ReactiveProperty<string> MultipleTaskSelectedString { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// Gets or sets Settingファイルのパス
        /// </summary>
        public ReactiveProperty<string> SettingFilePath { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// Starts true and is read only by the IsSelected handler: the first time an
        /// InstantTaskViewModel tab becomes selected, the handler sets it to false and returns
        /// without clearing badges, so later selections go through the normal badge-clearing path.
        /// </summary>
        private bool _isAutoSelected = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskViewModel"/> class.
        /// コンストラクター
        /// </summary>
        /// <param name="service">親ウィンドウ</param>
        /// <param name="configuration">ブラウザの設定ファイル(共通設定+アプリケーション設定+言語設定)</param>
        /// <param name="allDeviceList">AllDevices リスト</param>
        /// <param name="showSnackBar">showSnackBar</param>
        /// <param name="showDetailSubject">VIewをリダイレクトさせるためのSubject</param>
        /// <param name="showTaskSettingsSubject">VIewをリダイレクトさせるためのSubject</param>
        /// <param name="updateProfileActiveSubject">SubjectUpdateProfileActive</param>
        /// <param name="header">タスクの名称</param>
        /// <param name="iconPath">アイコンのパス</param>
        public TaskViewModel(
            MainWindowService service,
            ConfigurationControl configuration,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar,
            Subject<ValueTuple<TaskViewModel, TaskDataLogViewModel>> showDetailSubject,
            Subject<ValueTuple<TaskViewModel, ActionTypeTaskTab>> showTaskSettingsSubject,
            Subject<(string ProfileId, bool IsActive, CreateTaskType TaskType)> updateProfileActiveSubject = null,
            string header = "",
            string iconPath = "")
        {
            // Kept for the send-test-mail dialog and as the owner window of the error dialog shown
            // when a log export fails.
            this.MainWindowService = service;
            this.Configuration = configuration;
            // The settings-update stream comes from the DbModule singleton and is stored in a
            // property, so the subscription below and derived classes read the same observable.
            this.UpdateApplicationSettingObservable =
                Models.DbModule.Current.UpdateApplicationSettingObservable;
            // ObserveOn the WPF dispatcher makes the reload and the Configuration reassignment run
            // on the UI thread; it needs Application.Current to exist when the view model is
            // built. The subscription is stored so DisposeIObservable can end it.
            this.UpdateApplicationSettingSubject =
                this.UpdateApplicationSettingObservable.ObserveOn(System.Windows.Application.Current.Dispatcher)
                    .Subscribe(
                        x =>
                        {
                            // Item1 is the callback result; any value other than Success leaves
                            // the current Configuration as it is, and the bool in Item2 is not
                            // read here.
                            if (x.Item1 != CallbackResult.Success)
                            {
                                return;
                            }

                            // The current Configuration is passed as oldConfig, so the loader gets
                            // the settings in use before the update.
                            var loader = new ConfigurationFileLoader();
                            var result = loader.LoadDefaultConfigurationControl(oldConfig: this.Configuration);

                            // Configuration is replaced only when the load succeeds. Task rows
                            // built before this point were handed the earlier Configuration
                            // reference, so only rows created afterwards receive the reloaded one.
                            if (result.IsLoad)
                            {
                                this.Configuration = result.ControlInfo.DeepCopy();
                            }
                        });
            // The callback may be null: ShowSnackBar guards it with a null-conditional call, while
            // RunTaskNow calls the stored delegate directly.
            this.ShowSnackBarAction = showSnackBar;
            this.Icon.Value = iconPath;
            this.Header.Value = header;
            // The inner ObservableCollection is never edited in place here; UpdateTaskDetail swaps
            // in a new collection, so bindings have to follow changes of Value rather than
            // collection events.
            this.WorkingTaskList = new ReactiveProperty<ObservableCollection<TaskDataLogViewModel>>(
                new ObservableCollection<TaskDataLogViewModel>());
            // GetAvailableProperties is handed over as a delegate, so a subclass override decides
            // which properties the completed list can be filtered by; the base version yields an
            // empty list.
            this.CompletedTaskList = new TaskFilterList(new ObservableCollection<TaskDataLogViewModel>(), this.GetAvailableProperties);

            // 完了タスク絞込みドロップダウンリスト作成
            this.StatusList.Add(TaskStatus.All);
            // The order of StatusList is what SelectedStatusIndex points into, and All must sit at
            // index 0 because that is the property's starting value. The list has to be filled
            // before the subscription below, since subscribing delivers the current value 0 at
            // once and the handler indexes StatusList with it.
            this.StatusList.Add(TaskStatus.Completed);
            this.StatusList.Add(TaskStatus.Attention);
            this.StatusList.Add(TaskStatus.Error);
            this.StatusList.Add(TaskStatus.Stop);

            // タブの完了リストで、ドロップダウンが変更されたときのイベント
            this.SelectedStatusIndex.Subscribe(x =>
            {
                // Keeps completed rows whose status equals the chosen entry, or every completed
                // row when the entry is All. Example: index 3 selects Error, so only completed
                // rows in Error state pass. At construction TaskList is still empty, so the first
                // run produces an empty list.
                var tasks = this.TaskList.Where(n =>
                        ((n.TaskStatus.Value == this.StatusList[x]) || (this.StatusList[x] == TaskStatus.All)) &&
                        n.IsCompleted.Value);

                // Sorted newest completion first; the query stays lazy and is only enumerated when
                // ChangeCompletedList hands it to CompletedTaskList on the dispatcher.
                this.ChangeCompletedList(tasks.OrderByDescending(task => task.CompleteTime));
            });
            // The count includes only rows whose IsVisible is Visible. Example: header "Tasks"
            // with three working rows, one of them Collapsed, gives "Tasks (2)"; at construction
            // the list is empty, so it reads "(0)". The same formula is repeated in
            // UpdateTaskTargetNumber and UpdateTaskDetail.
            this.HeaderWithNumber.Value = this.Header.Value + " (" + this.WorkingTaskList.Value!.Count(n => n.IsVisible.Value == System.Windows.Visibility.Visible) + ")";
            // SelectedTask starts as null, so the subscription below first runs with null and
            // collapses the right panel.
            this.SelectedTask = new ReactiveProperty<TaskDataLogViewModel>((TaskDataLogViewModel)null);

            // 指定されたタスクの紐づくボタンを有効化
            this.SelectedTask.Subscribe(x =>
            {
                // The right panel is visible when several rows are selected or one task is
                // selected, and collapsed otherwise; MultipleTaskSelected has to be set before
                // SelectedTask changes for a multi-selection to keep the panel open.
                this.TaskRightPanelVisibility.Value = (this.MultipleTaskSelected.Value || x != null) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Re-evaluates the Activate, Deactivate and RunNow buttons for the new selection;
                // with null the method returns without touching them.
                this.UpdateInactivateAction();
            });

            // 作業中のタスクが選択されたとき、完了したタスクの選択を解除する
            this.SelectedWorkingTaskIndexSubject = this.SelectedWorkingTaskIndex.Where(x => x != -1).Subscribe(x =>
            {
                // Keeps at most one grid selected: choosing a working row resets the completed
                // index to -1. The Where(x != -1) filters stop the reset from echoing back, e.g.
                // working index 2 sets completed to -1, whose handler ignores -1.
                this.SelectedCompletedTaskIndex.Value = -1;
            });

            // 完了したタスクが選択されたとき、作業中のタスクの選択を解除する
            this.SelectedCompletedTaskIndexSubject = this.SelectedCompletedTaskIndex.Where(x => x != -1).Subscribe(x =>
            {
                // Mirror of the rule above: choosing a completed row clears the working-grid
                // index, and the -1 written here is ignored by the other handler.
                this.SelectedWorkingTaskIndex.Value = -1;
            });

            // 選択状態が変更されたとき
            this.IsSelected.Subscribe(async x =>
            {
                // IsSelected was created with only DistinctUntilChanged, without the
                // raise-on-subscribe mode, so this handler does not run at construction and fires
                // only on real changes of the value. The one-time skip applies only to the instant
                // tab and only to a change to true.
                if (x && this._isAutoSelected && this is InstantTaskViewModel)
                {
                    this._isAutoSelected = false;
                    return;
                }

                // The incoming badge is hidden on any change of selection, whether the tab is
                // selected or deselected.
                this.IsNeedShowBudge.Value = false;

                if (x)
                {
                    // On selection, the badge clearing and the error-badge reset wait 100 ms and
                    // resume on the captured UI context; on deselection they run at once.
                    await Task.Delay(millisecondsDelay: 100).ConfigureAwait(continueOnCapturedContext: true);
                }

                // ClearBudge is virtual; the base version asks the platform to clear the status
                // data of one fixed task type.
                this.ClearBudge();
                this.IsErrorBudge.Value = false;
            });

            // 完了したタスクのリストが変更されたとき、全選択チェック状態を更新する
            this.CompletedTaskListSubject =
                this.CompletedTaskList.List.ToCollectionChanged().Subscribe(x => { this.UpdateAllCheckStatus(); });

            // The command's parameter is the DataGrid itself; TaskSelectionChanged ignores
            // anything else.
            this.TaskSelectionChangedCommand.Subscribe(this.TaskSelectionChanged);

            // The delete command can run only while SelectedTask is non-null, but DeleteTask acts
            // on the checked rows of TaskList, not on the selected one.
            this.DeleteTaskCommand = this.SelectedTask.Select(n => n != null).ToReactiveCommand();
            this.DeleteTaskCommand.Subscribe(this.DeleteTask);

            this.ShowTaskDetailPageSubject = showDetailSubject;

            this.ShowTaskSettingsPageSubject = showTaskSettingsSubject;

            // This subject may be null because its constructor parameter defaults to null.
            this.UpdateProfileActiveSubject = updateProfileActiveSubject;

            this.TaskDoubleClickCommand.Subscribe(obj =>
            {
                // A double-click on anything that is not a task row is ignored.
                if (obj is not TaskDataLogViewModel selectedTaskVm)
                {
                    return;
                }

                // The branch depends on the runtime type of this tab. The instant tab always opens
                // the detail page; the auto-configuration, device-master-settings and
                // manage-certificate tabs do so only for completed rows. Example: double-clicking
                // an uncompleted row in the device-master-settings tab fails its when clause and
                // falls through to the last case, which opens settings. The detail page gets
                // SelectedTask.Value, not the clicked object.
                switch (this)
                {
                    case InstantTaskViewModel:
                    case AutoconfigurationTaskViewModel when selectedTaskVm.IsCompleted.Value:
                    case DeviceMasterSettingsTaskViewModel when selectedTaskVm.IsCompleted.Value:
                    case ManageCertificateTaskViewModel when selectedTaskVm.IsCompleted.Value:
                        this.ShowTaskDetailPageSubject.OnNext((this, this.SelectedTask.Value));
                        break;
                    // Matches any remaining case, since this is never null: an uncompleted row
                    // opens the settings page, and a completed row in a tab of another type does
                    // nothing.
                    case { } viewModel:
                        {
                            if (!selectedTaskVm.IsCompleted.Value)
                            {
                                this.ShowTaskSettingsPageSubject.OnNext((this, ActionTypeTaskTab.Setting));
                            }

                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void DisposeIObservable()
        {
            // Null-conditional calls tolerate subscriptions that were never assigned; after ending
            // these, the base Livet ViewModel is disposed.
            this.UpdateApplicationSettingSubject?.Dispose();
            this.SelectedWorkingTaskIndexSubject?.Dispose();
            this.SelectedCompletedTaskIndexSubject?.Dispose();
            this.CompletedTaskListSubject?.Dispose();

            this.Dispose();
        }

        /// <summary>
        /// タブが切り替わったとき
        /// WorkingTaskListの要素の不通の値か、
        /// CompletedTaskListの要素TaskStatusが切り替わったとき、表示する値を反映する
        /// </summary>
        public void UpdateTaskList()
        {
            // UpdateTaskDetail fills CompletedTaskList with completed rows of every status, so
            // ForceNotify reruns the dropdown subscription even though the index has not changed;
            // without it the completed grid would ignore the chosen status until the dropdown
            // moved. The order matters, because the filter must be applied after the rebuild.
            this.UpdateTaskDetail();
            this.SelectedStatusIndex.ForceNotify(); // 完了リストの絞込みを再適用
        }

        /// <summary>
        /// Get Available properties to filter
        /// </summary>
        /// <returns>List of available properties</returns>
        public virtual List<string> GetAvailableProperties()
        {
            // Base tabs offer no filterable properties; CompletedTaskList calls this through the
            // delegate passed in the constructor.
            return new List<string>();
        }

        /// <summary>
        /// Clear Task数バッジ
        /// 直近指定リストの時刻に更新
        /// </summary>
        public virtual async void ClearBudge()
        {
            // Declared async void, so callers cannot await it; the platform call clears status
            // data for the AdministratorImportedList task type.
            await Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.ClearTaskStatusDataAsync(Umbrella.Common.Data.TaskStatus.TaskStatusData.TaskType.AdministratorImportedList).ConfigureAwait(true);
        }

        /// <summary>
        /// Set TaskList ActionButton
        /// </summary>
        protected virtual void SetActionList()
        { // 各TaskViewModel のoverride用
        }

        /// <summary>
        /// Set TaskList ActionButton
        /// </summary>
        public virtual void SetMultipleTaskActionList()
        {
            // Cleared first because this runs on every multi-selection in UpdateRightPanel;
            // without it the Delete button would be added again each time.
            this.MultipleTaskActionList.Clear();
            // The only button offered for several rows is Delete, bound to DeleteTask, which works
            // on the checked rows.
            this.MultipleTaskActionList.Add(new ActionButtonViewModel(this.DeleteTask, ActionTypeTaskTab.Delete, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Delete, System.Windows.Visibility.Visible, DeleteIconPath));
        }

        /// <summary>
        /// Profile アクティブ状態の更新
        /// </summary>
        public virtual void UpdateProfileActive()
        {
        }

        /// <summary>
        /// Update Task Target Devices
        /// </summary>
        /// <param name="allDevices">Master list device</param>
        public virtual void UpdateTaskTargetDevices(IEnumerable<DeviceDataVm> allDevices)
        {
        }

        /// <summary>
        /// Update Task Target Number
        /// </summary>
        public virtual void UpdateTaskTargetNumber()
        {
            // Recomputes the visible-row count after a subclass changes row visibility, e.g. three
            // working rows with one Collapsed give "(2)".
            this.HeaderWithNumber.Value = this.Header.Value + " (" + this.WorkingTaskList.Value!.Count(n => n.IsVisible.Value == System.Windows.Visibility.Visible) + ")";
        }

        /// <summary>
        /// Filter WorkingTaskList
        /// </summary>
        /// <param name="task">filterTask</param>
        /// <returns>フィルター状態</returns>
        public virtual bool FilterWorkingList(TaskDataLogViewModel task)
        {
            // Base rule for the working view: every row that is not completed; subclasses can
            // widen or narrow it, and UpdateTaskDetail applies it to TaskList.
            return (task.IsCompleted.Value == false);
        }

        /// <summary>
        /// 受けた順にリストに追加
        /// </summary>
        /// <param name="task">Add To Task list</param>
        /// <param name="timeFormat">Time format to display</param>
        public virtual void AddToTaskList(TaskLogData task, string timeFormat)
        {
        }

        /// <summary>
        /// Show Detail View
        /// </summary>
        /// <param name="selectedTaskVm">Context of a row</param>
        public virtual void ShowDetail(TaskDataLogViewModel selectedTaskVm)
        {
            // リダイレクトさせるためのsubjectのOnNext
            this.ShowTaskDetailPageSubject.OnNext((this, selectedTaskVm));
        }

        /// <summary>
        /// Stop Task
        /// </summary>
        public virtual void StopTask()
        {
            // Stops every checked row, not only SelectedTask; ToList takes the rows before their
            // status is changed. Then the buttons are refreshed for the selected row and the
            // subclass hook pushes the profile state.
            this.TaskList.Where(n => n.IsChecked.Value).ToList().ForEach(n => n.TaskStatus.Value = TaskStatus.Inactive);
            this.UpdateInactivateAction();
            this.UpdateProfileActive();
        }

        /// <summary>
        /// Run Task
        /// </summary>
        public virtual void RunTask()
        {
            // Starts only the selected task, so SelectedTask must be non-null here; button refresh
            // and the profile hook follow as in StopTask.
            this.SelectedTask.Value.TaskStatus.Value = TaskStatus.Active;
            this.UpdateInactivateAction();
            this.UpdateProfileActive();
        }

        /// <summary>
        /// Run Task Now
        /// </summary>
        public virtual void RunTaskNow()
        {
            // IsWorking is set before anything else so the RunNow button computed on the next line
            // is disabled while the request runs.
            this.SelectedTask.Value.IsWorking = true;
            // A subclass's action list may lack a RunNow button, hence the null checks here and in
            // the background task.
            var runNowAction = this.WorkingActionList.FirstOrDefault(n => n.ActionButtonType == ActionTypeTaskTab.RunNow);
            if (runNowAction != null)
            {
                runNowAction.Enable.Value = !this.SelectedTask.Value.IsWorking;
            }

            // The row is marked Active at once, and a snack bar with the RunDeviceMasterSettings
            // type and no command is shown before the request is sent.
            this.SelectedTask.Value.TaskStatus.Value = TaskStatus.Active;
            this.ShowSnackBarAction(null, CreateTaskType.RunDeviceMasterSettings, null, null);

            // Fire-and-forget; the task started here is captured, so the flag is reset on that
            // task even if the selection changes meanwhile.
            var selectedTask = this.SelectedTask.Value;
            // The request runs on the thread pool and is not awaited, so RunTaskNow returns at
            // once.
            Task.Run(
                async () =>
                {
                    // Only a result other than 1 clears IsWorking; when the call returns 1 the
                    // flag stays set and this method leaves the button disabled.
                    if (await Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.DeviceMasterSettingsAsync(selectedTask.ProfileId).ConfigureAwait(true) != 1)
                    {
                        selectedTask.IsWorking = false;
                        // The button is re-enabled only if the same row is still selected, so
                        // another row's RunNow state is not overwritten by this result.
                        if (runNowAction != null && this.SelectedTask.Value == selectedTask)
                        {
                            runNowAction.Enable.Value = !selectedTask.IsWorking;
                        }
                    }
                });
        }

        /// <summary>
        /// Send Test Mail
        /// </summary>
        protected virtual void SendTestMail()
        {
        }

        /// <summary>
        /// Open Application Log
        /// </summary>
        public void OpenApplicationLog()
        {
            // The log folder is AppInfo.UserFolder followed by "\applilog\"; it is created when
            // missing so Explorer opens an existing folder.
            string applicationLogPath = AppInfo.UserFolder + "\\applilog\\";
            if (!Directory.Exists(applicationLogPath))
            {
                Directory.CreateDirectory(applicationLogPath);
            }

            // Explorer is started with the folder path as its argument, so the folder opens in a
            // new window.
            Process.Start("explorer.exe", applicationLogPath);
        }

        /// <summary>
        /// Show Task Settings
        /// </summary>
        public void ShowTaskSettings()
        {
            // Same navigation a double-click on an uncompleted row triggers, with the Setting tab
            // as target.
            this.ShowTaskSettingsPageSubject.OnNext((this, ActionTypeTaskTab.Setting));
        }

        /// <summary>
        /// Show Send Test Mail Dialog
        /// </summary>
        /// <returns>ダイアログ戻り値 false[×]、true:[保存]</returns>
        protected (bool DialogResult, string Email) ShowSendTestMailDialog()
        {
            // Returns the dialog's tuple unchanged: DialogResult false for close, true for save,
            // along with the entered address.
            return this.MainWindowService.ShowSendTestEmailDialog();
        }

        /// <summary>
        /// ShowSnakeBar
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="taskType">タスクのタイプ</param>
        /// <param name="vm">表示するViewModel</param>
        /// <param name="task">アクションログ</param>
        protected void ShowSnackBar(UmbrellaCommand command = null, CreateTaskType taskType = CreateTaskType.Unknow, CreateTaskCommonViewModel vm = null, TaskLogData task = null)
        {
            // The null-conditional call makes the snack bar a no-op when the tab was built without
            // a callback.
            this.ShowSnackBarAction?.Invoke(command, taskType, vm, task);
        }

        /// <summary>
        /// 非稼働ボタンの表示制御
        /// </summary>
        public void UpdateInactivateAction()
        {
            // Without a selected task the buttons keep their current state.
            if (this.SelectedTask.Value == null)
            {
                return;
            }

            // Buttons are found by type in WorkingActionList, which subclasses fill through
            // SetActionList; if Activate or Deactivate is absent, nothing below changes, including
            // RunNow.
            var activateAction =
                this.WorkingActionList.FirstOrDefault(n => n.ActionButtonType == ActionTypeTaskTab.Activate);
            var inactivateAction =
                this.WorkingActionList.FirstOrDefault(n => n.ActionButtonType == ActionTypeTaskTab.Deactivate);
            var runNowAction =
                this.WorkingActionList.FirstOrDefault(n => n.ActionButtonType == ActionTypeTaskTab.RunNow);
            if (activateAction != null && inactivateAction != null)
            {
                // Exactly one of the pair is visible: an Active row shows Deactivate, and any
                // other status shows Activate.
                if (this.SelectedTask.Value.TaskStatus.Value == TaskStatus.Active)
                {
                    activateAction.IsVisible.Value = System.Windows.Visibility.Collapsed;
                    inactivateAction.IsVisible.Value = System.Windows.Visibility.Visible;
                }
                else
                {
                    activateAction.IsVisible.Value = System.Windows.Visibility.Visible;
                    inactivateAction.IsVisible.Value = System.Windows.Visibility.Collapsed;
                }

                // Both buttons follow the row's IsEnable flag, whatever their visibility.
                activateAction.Enable.Value = this.SelectedTask.Value.IsEnable.Value;
                inactivateAction.Enable.Value = this.SelectedTask.Value.IsEnable.Value;

                if (runNowAction != null)
                {
                    // RunNow needs an Active row with no run in progress. Example: Active with
                    // IsWorking true gives disabled; Inactive gives disabled whatever IsWorking
                    // is.
                    runNowAction.Enable.Value = !this.SelectedTask.Value.IsWorking && this.SelectedTask.Value.TaskStatus.Value == TaskStatus.Active;
                }
            }
        }

        /// <summary>
        /// 対象装置の設定リスト
        /// </summary>
        /// <param name="vm">作業中のタスク</param>
        /// <param name="deviceList">All Devices</param>
        public void UpdateResultList(TaskDataLogViewModel vm, List<DeviceDataVm> deviceList)
        {
            // 結果一覧の初期化(全部作成中で作り直す)
            deviceList.Where(dev => vm.ActionParameter.Value.DeviceId.Contains(dev.MachineId.Value)).ToList().ForEach(dev =>
            {
                // For each device whose MachineId is in the action parameter's DeviceId list, a
                // Processing result is built from the device's current identity, firmware and
                // network values. Results are appended to vm.ResultList; entries already there
                // stay, and vm.ActionParameter.Value must be non-null.
                var result = new DeviceResult()
                {
                    Result = CallbackResult.Processing,
                    MachineInfo = new MachineInfo()
                    {
                        SerialNo = dev.SerialNumber.Value,
                        ModelName = dev.ModelName.Value,
                        Location = dev.Location.Value,
                        Contact = dev.Contact.Value,
                        FirmVersion = new FirmVersion()
                        {
                            FirmVersionMain = dev.MainFirmwareVersion.Value,
                            FirmVersionSub = dev.SubFirmwareVersion.Value,
                        },
                        MachineId = dev.MachineId.Value,
                    },
                    NetworkSettings = new Umbrella.Common.Data.TaskLog.NetworkSettings()
                    {
                        NodeName = dev.NodeName.Value,
                        MacAddress = dev.MacAddress.Value,
                        IpAddress = dev.IpAddress.Value,
                    },
                };
                // Each result row also receives the tab's current Configuration.
                var task = new TaskResultViewModel(result, false, this.Configuration);
                vm.ResultList.Add(task);
            });
        }

        /// <summary>
        /// バーチャルIoT Omniデバイスの設定リスト
        /// </summary>
        /// <param name="vm">作業中のタスク</param>
        /// <param name="clientList">バーチャルIoT Omniデバイスリスト</param>
        public void UpdateResultList(TaskDataLogViewModel vm, List<ClientData> clientList)
        {
            // 結果一覧の初期化(全部作成中で作り直す)
            if (clientList == null)
            {
                // A null client list adds no results.
                return;
            }

            // Clients are matched by ClientPrimaryId against the action parameter's ClientId list,
            // and each match gets a Processing result carrying its id, name and profile name.
            clientList.Where(client => vm.ActionParameter.Value.ClientId.Contains(client.ClientPrimaryId)).ToList().ForEach(x =>
            {
                var result = new AzureClientResult()
                {
                    Result = CallbackResult.Processing,
                    ClientInfo = new ClientInfo()
                    {
                        ClientId = x.ClientPrimaryId,
                        ClientName = x.ClientName,
                        ProfileName = x.ProfileName,
                    },
                };
                // Unlike the device overload, no Configuration is passed to these result rows.
                var task = new TaskResultViewModel(result, null);
                vm.ResultList.Add(task);
            });
        }

        /// <summary>
        /// TaskDetailを直近で取得したデータで更新する
        /// </summary>
        public void UpdateTaskDetail()
        {
            // 完了したタスクを表示状態によらず更新する
            this.ChangeCompletedList(this.TaskList.Where(task => task.IsCompleted.Value)
                .OrderByDescending(task => task.CompleteTime));

            // 作業中のタスクの表示データを更新する
            this.WorkingTaskList.Value = new ObservableCollection<TaskDataLogViewModel>(
                this.TaskList.Where(this.FilterWorkingList));
            // Computed after WorkingTaskList.Value has been replaced, so it counts visible rows of
            // the new view.
            this.HeaderWithNumber.Value = this.Header.Value + " (" + this.WorkingTaskList.Value!.Count(n => n.IsVisible.Value == System.Windows.Visibility.Visible) + ")";
        }

        /// <summary>
        /// Datetime formatを更新する
        /// </summary>
        /// <param name="formatString">Datetime表示するためのフォーマット変更</param>
        public void UpdateDateTimeFormat(string formatString)
        {
            // With no rows there is nothing to reformat.
            if (!this.TaskList.Any())
            {
                return;
            }

            foreach (var task in this.TaskList)
            {
                // Either displayed time may be null, and is then skipped, while the other is still
                // updated.
                task.StartTimeShow.Value?.UpdateDateTimeFormat(formatString);
                task.CompleteTimeShow.Value?.UpdateDateTimeFormat(formatString);
            }
        }

        /// <summary>
        /// チェックされたアイテム数をハンドリング
        /// </summary>
        /// <param name="parameter">DataGridCurrentScopeData</param>
        private void TaskSelectionChanged(object parameter)
        {
            // Only a DataGrid parameter is handled; any other value leaves the selection state
            // alone.
            if (parameter is not System.Windows.Controls.DataGrid dgObj)
            {
                return;
            }

            // チェックが動いたときの処理関数(Grid2つのチェックリストを可視化)
            this.UpdateAllCheckStatus();
            // Only visible rows count, so a selected row that is Collapsed is dropped before the
            // right panel is updated. The check-all flags are refreshed first.
            var selectedItems = dgObj.SelectedItems.OfType<TaskDataLogViewModel>()
                .Where(x => x.IsVisible.Value == System.Windows.Visibility.Visible)
                .ToList();

            // UpdateRightPanel sets SelectedTask, so the code after it sees the new selection.
            this.UpdateRightPanel(selectedItems);
            // For a single auto-configuration row the Activate button follows that row's IsEnable;
            // First throws if the list has no Activate button.
            if (selectedItems.Count == 1 && this is AutoconfigurationTaskViewModel)
            {
                this.WorkingActionList.First(x => x.ActionButtonType == ActionTypeTaskTab.Activate).Enable.Value = this.SelectedTask.Value.IsEnable.Value;
            }
        }

        /// <summary>
        /// Update right panel
        /// </summary>
        /// <param name="selectedItems">選択されている表示データ</param>
        public void UpdateRightPanel(List<TaskDataLogViewModel> selectedItems)
        {
            // Stored even when the method returns early below.
            this.SelectedItems = selectedItems;

            // An empty selection clears SelectedTask only when both grid indexes are -1. Example:
            // working index 2 and an empty list returns here, leaving SelectedTask and the buttons
            // as they were.
            if (selectedItems.Count == 0)
            {
                // リストの選択が解除される時は-1に設定していることを利用して前の選択項目を維持する
                if (this.SelectedCompletedTaskIndex.Value != -1 || this.SelectedWorkingTaskIndex.Value != -1)
                {
                    return;
                }
            }

            // 選択件数が異なっていれば切り取り替える
            this.MultipleTaskSelected.Value = selectedItems.Count > 1;
            // The resource text receives the selected count as its format argument, e.g. 3 for
            // three rows.
            this.MultipleTaskSelectedString.Value = string.Format(Properties.Resources.TaskActionDetailUserControl_TextBlock_TasksSelected, selectedItems.Count);

            // 選択件数が1件の場合はそのタスのViewModelを取得し、DMS設定ファイルを表示する
            if (selectedItems.Count == 1)
            {
                // The working action buttons are rebuilt only for a working-grid selection.
                if (this.SelectedWorkingTaskIndex.Value != -1)
                {
                    this.SetActionList();
                }

                // SelectedTask is set after SetActionList, so its subscription's
                // UpdateInactivateAction finds the freshly built buttons.
                this.SelectedTask.Value = selectedItems.First();
                // A completed-grid selection (working index -1) reads the settings file from
                // DmsActionParam, with null turned into an empty string; a working selection reads
                // SettingsFileName.
                this.SettingFilePath.Value = this.SelectedWorkingTaskIndex.Value == -1
                                                 ? this.SelectedTask.Value.DmsActionParam.SettingsFile.SettingFile ?? string.Empty
                                                 : this.SelectedTask.Value.SettingsFileName.Value;
            }
            else if (selectedItems.Count == 0)
            {
                // With nothing selected and MultipleTaskSelected false, the SelectedTask
                // subscription collapses the right panel.
                this.SelectedTask.Value = null;
            }
            else
            {
                // Show the last recorded task information
                this.SelectedTask.Value = selectedItems.Last();
                // MultipleTaskSelected is already true here, so the panel stays visible and shows
                // only the Delete button built by this call.
                this.SetMultipleTaskActionList();
            }
        }

        /// <summary>
        /// Callback to change the IsCompletedTaskListCheckAll ，IsWorkingTaskListCheckAll
        /// </summary>
        public void UpdateAllCheckStatus()
        {
            // Three-state header checkbox: true when every row is checked, null when only some
            // are, false when none are or the list is empty. The Any() test is needed because All
            // returns true on an empty list. Example: three rows with one checked gives null.
            if (this.CompletedTaskList.List.Any() && this.CompletedTaskList.List.All(n => n.IsChecked.Value))
            {
                this.IsCompletedTaskListCheckAll.Value = true;
            }
            else if (this.CompletedTaskList.List.Any(n => n.IsChecked.Value))
            {
                this.IsCompletedTaskListCheckAll.Value = null;
            }
            else
            {
                this.IsCompletedTaskListCheckAll.Value = false;
            }

            // Same three-state rule for the working grid, read from the view currently held in
            // WorkingTaskList.Value.
            if (this.WorkingTaskList.Value.Any() && this.WorkingTaskList.Value.All(n => n.IsChecked.Value))
            {
                this.IsWorkingTaskListCheckAll.Value = true;
            }
            else if (this.WorkingTaskList.Value.Any(n => n.IsChecked.Value))
            {
                this.IsWorkingTaskListCheckAll.Value = null;
            }
            else
            {
                this.IsWorkingTaskListCheckAll.Value = false;
            }
        }

        /// <summary>
        /// 完了したタスクのオブザーバブルリストを更新する
        /// </summary>
        /// <param name="list">Changed TaskList</param>
        private void ChangeCompletedList(IEnumerable<TaskDataLogViewModel> list)
        {
            // Dispatcher.Invoke runs the change on the UI thread and blocks the caller until it
            // ends; lazy queries passed in are enumerated inside that call.
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        this.CompletedTaskList.ChangeList(list);
                    }));
        }

        /// <summary>
        /// 受けたタスク情報
        /// </summary>
        /// <param name="task">Task log data</param>
        /// <param name="profile">Auto configuration profile</param>
        public void AddTask(TaskLogData task, AutoConfigurationProfile profile = null)
        {
            // すでにリストにあるタスクは追加しない
            if (this.TaskList.Any(n => n.TaskId == task.TaskLogId))
            {
                // A log whose TaskLogId already belongs to a row is skipped.
                return;
            }

            // Adds through the overridable hook without refreshing the views; the batch overload
            // below refreshes once at the end.
            this.AddToTaskList(task, profile);
        }

        /// <summary>
        /// 受けたタスク情報リスト
        /// </summary>
        /// <param name="taskLogs">task log list</param>
        /// <param name="profile">Auto configuration profile</param>
        public void AddTask(IEnumerable<TaskLogData> taskLogs, List<AutoConfigurationProfile> profile = null)
        {
            taskLogs.ToList().ForEach(x =>
            {
                // Hidden action types never reach the list.
                if (IsHiddenTask(x.ActionTypeMainId, x.ActionTypeSubId))
                {
                    return;
                }

                // The profile is the first whose ProfileId equals the log's; a null profile list
                // or no match passes null.
                this.AddTask(x, profile?.FirstOrDefault(t => t.ProfileId == x.ProfileId));
            });
            // One refresh for the whole batch rather than one per log.
            this.UpdateTaskList();
        }

        /// <summary>
        /// 受けた順にリストに追加
        /// </summary>
        /// <param name="task">Add To Task list</param>
        /// <param name="profile">Auto configuration profile</param>
        public virtual void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
        {
        }

        /// <summary>
        /// 受けたタスク情報リスト
        /// </summary>
        /// <param name="instantTaskDataList">即時実行のタスク情報</param>
        /// <returns>Sendfile with editor task added or not</returns>
        public bool IsAddSendfileWithEditorTask(List<DeviceActionScenarioData> instantTaskDataList)
        {
            // Only reports, never adds: returns true when at least one scenario that is neither
            // already in TaskList by ScenarioId nor hidden is of the SendFileWithEditor type.
            // Example: an already-present SendFileWithEditor scenario plus a new Log scenario
            // gives false.
            bool isAddSendfileWithEditorTask = false;
            instantTaskDataList.ForEach(x =>
            {
                if (this.TaskList.Any(n => n.ScenarioId == x.DeviceActionScenarioId) || IsHiddenTask(x.ActionTypeMainId, x.ActionTypeSubId))
                {
                    return;
                }

                if (x.ActionTypeMainId == DeviceActionScenarioData.ActionType.SendFileWithEditor)
                {
                    isAddSendfileWithEditorTask = true;
                }
            });

            return isAddSendfileWithEditorTask;
        }

        /// <summary>
        /// 受けたタスク情報リスト
        /// </summary>
        /// <param name="instantTaskDataList">即時実行のタスク情報</param>
        /// <param name="deviceList">対象装置リスト</param>
        /// <param name="clientList">バーチャルIoT Omniデバイスリスト</param>
        public void AddTask(List<DeviceActionScenarioData> instantTaskDataList, List<DeviceDataVm> deviceList, List<ClientData> clientList)
        {
            instantTaskDataList.ForEach(x =>
            {
                // Scenarios already in TaskList by ScenarioId, and hidden types, are skipped.
                if (this.TaskList.Any(n => n.ScenarioId == x.DeviceActionScenarioId) || IsHiddenTask(x.ActionTypeMainId, x.ActionTypeSubId))
                {
                    return;
                }

                // A row built from a scenario is created visible and gets the tab's current
                // Configuration.
                var task = new TaskDataLogViewModel(
                    x,
                    null,
                    null,
                    null,
                    System.Windows.Visibility.Visible,
                    this.Configuration);

                // Azure client settings take their results from the client list; every other
                // action type uses the device list.
                if (x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ApplyAzureClientSettings)
                {
                    this.UpdateResultList(task, clientList);
                }
                else
                {
                    this.UpdateResultList(task, deviceList);
                }

                // The row is added only after its result rows are in place.
                this.TaskList.Add(task);
            });

            // One refresh after all scenarios.
            this.UpdateTaskList();
        }

        /// <summary>
        /// 自動設定の処理終了したタスク情報リスト
        /// </summary>
        /// <param name="autoConfigurationTaskDataList">自動設定の処理終了したタスク情報</param>
        public void AddTask(List<AutoConfigurationProfile> autoConfigurationTaskDataList)
        {
            autoConfigurationTaskDataList.ForEach(x =>
            {
                // A profile is skipped when a row with its ProfileId is in WorkingTaskList.Value,
                // the view built by the last UpdateTaskDetail.
                if (this.WorkingTaskList.Value.Any(n => n.ProfileId == x.ProfileId))
                {
                    return;
                }

                // The auto-configuration profile goes in as the eighth constructor argument, with
                // the tab's Configuration.
                this.TaskList.Add(new TaskDataLogViewModel(null, null, null, null, System.Windows.Visibility.Visible, this.Configuration, null, x));
            });

            this.UpdateTaskList();
        }

        /// <summary>
        /// Remove Task List
        /// </summary>
        /// <param name="tasks">選択状態の作業中のタスク</param>
        public void RemoveTask(List<TaskDataLogViewModel> tasks)
        {
            // Only rows found in TaskList are disposed and removed; each row's subscriptions are
            // released before it leaves the list.
            tasks.ForEach(x =>
            {
                if (this.TaskList.Contains(x))
                {
                    x.DisposeIObservable();
                    this.TaskList.Remove(x);
                }
            });
            // Refreshes both views and the header count after removal.
            this.UpdateTaskList();
        }

        /// <summary>
        /// Notification　受けたタスク情報リスト
        /// </summary>
        /// <param name="notificationInfoList">更新通知情報、リストと紐づく対象装置リスト</param>
        public void AddTask(List<(ConfigurationSectionDeviceStatusProfile Profile, List<DeviceDataVm> DviceList)> notificationInfoList)
        {
            notificationInfoList.ForEach(x =>
            {
                // A notification row is Collapsed when no device is linked to its profile, which
                // also drops it from the header count.
                var visibility = x.DviceList.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // An existing row for the profile is replaced at the same index, which keeps its
                // position, and then gets the linked devices as targets. Replacement and new rows
                // are built without a Configuration.
                if (this.TaskList.Any(n => n.ProfileId == x.Profile.Id))
                {
                    int index = this.TaskList.IndexOf(this.TaskList.First(n => n.ProfileId == x.Profile.Id));
                    this.TaskList[index] = new TaskDataLogViewModel(null, x.Profile, null, null, visibility, null);
                    x.DviceList.ForEach(this.TaskList[index].TargetDevices.Add);
                }
                else
                {
                    // New profiles are appended at the end without target devices.
                    this.TaskList.Add(new TaskDataLogViewModel(null, x.Profile, null, null, visibility, null));
                }
            });

            this.UpdateTaskList();
        }

        /// <summary>
        /// DeviceLog更新 受けたタスク情報リスト
        /// </summary>
        /// <param name="deviceLogInfoList">DeviceLog更新通知情報、リストと紐づくリストプロファイル</param>
        public void AddTask(List<(ConfigurationSectionDeviceLogProfile Profile, List<DeviceDataVm> DviceList)> deviceLogInfoList)
        {
            deviceLogInfoList.ForEach(x =>
            {
                // Same visibility rule as the notification overload: no linked device gives
                // Collapsed.
                var visibility = x.DviceList.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (this.TaskList.Any(n => n.ProfileId == x.Profile.Id))
                {
                    int index = this.TaskList.IndexOf(this.TaskList.First(n => n.ProfileId == x.Profile.Id));
                    // The device-log profile goes in as the third constructor argument; the
                    // replaced row keeps its index and then receives the linked devices.
                    this.TaskList[index] = new TaskDataLogViewModel(null, null, x.Profile, null, visibility, null);
                    x.DviceList.ForEach(this.TaskList[index].TargetDevices.Add);
                }
                else
                {
                    // New device-log rows are appended without target devices.
                    this.TaskList.Add(new TaskDataLogViewModel(null, null, x.Profile, null, visibility, null));
                }
            });

            this.UpdateTaskList();
        }

        /// <summary>
        /// DMS 受けたタスク情報リスト
        /// </summary>
        /// <param name="dmsInfoList">DeviceMasterSettings更新通知情報、リストと紐づくリストプロファイル</param>
        public void AddTask(List<(DeviceMasterSettingsProfile Profile, List<DeviceDataVm> DviceList)> dmsInfoList)
        {
            dmsInfoList.ForEach(x =>
            {
                // Any() gives the same result as the Count > 0 test in the overloads above.
                var visibility = x.DviceList.Any() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                if (this.TaskList.Any(n => n.ProfileId == x.Profile.ProfileId))
                {
                    int index = this.TaskList.IndexOf(this.TaskList.First(n => n.ProfileId == x.Profile.ProfileId));
                    // The DMS profile goes in as the seventh constructor argument, replacing the
                    // row at the same index; linked devices follow.
                    this.TaskList[index] = new TaskDataLogViewModel(null, null, null, null, visibility, null, x.Profile);
                    x.DviceList.ForEach(this.TaskList[index].TargetDevices.Add);
                }
                else
                {
                    // New DMS rows are appended without target devices.
                    this.TaskList.Add(new TaskDataLogViewModel(null, null, null, null, visibility, null, x.Profile));
                }
            });

            this.UpdateTaskList();
        }

        /// <summary>
        /// MC 受けたタスク情報リスト
        /// </summary>
        /// <param name="mcInfoList">MC更新通知情報、リストと紐づくリストプロファイル</param>
        public void AddTask(List<(ManageCertificateProfile Profile, List<DeviceDataVm> DviceList)> mcInfoList)
        {
            mcInfoList.ForEach(x =>
            {
                var visibility = x.DviceList.Any() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                if (this.TaskList.Any(n => n.ProfileId == x.Profile.ProfileId))
                {
                    int index = this.TaskList.IndexOf(this.TaskList.First(n => n.ProfileId == x.Profile.ProfileId));
                    // The certificate profile goes in as the ninth constructor argument; the row
                    // keeps its index and gets its devices.
                    this.TaskList[index] = new TaskDataLogViewModel(null, null, null, null, visibility, null, null, null, x.Profile);
                    x.DviceList.ForEach(this.TaskList[index].TargetDevices.Add);
                }
                else
                {
                    // New certificate rows are appended without target devices.
                    this.TaskList.Add(new TaskDataLogViewModel(null, null, null, null, visibility, null, null, null, x.Profile));
                }
            });

            this.UpdateTaskList();
        }

        /// <summary>
        /// Notification　受けたタスク情報リスト
        /// </summary>
        /// <param name="deviceList">対象装置リスト</param>
        /// <param name="targetDevices">対象装置リスト</param>
        public void AddTask(List<ConfigurationSectionDeviceListProfile> deviceList, List<DeviceDataVm> targetDevices)
        {
            deviceList.ForEach(x =>
            {
                // Here visibility depends on whether the profile outputs to email or file, not on
                // devices. Example: email off and file on gives Visible.
                var visibility = (x.OutputEmail || x.OutputFile) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (this.TaskList.Any(n => n.ProfileId == x.Id))
                {
                    int index = this.TaskList.IndexOf(this.TaskList.First(n => n.ProfileId == x.Id));
                    // An existing row is replaced at its index, and the same shared targetDevices
                    // list is added to every replaced row.
                    this.TaskList[index] = new TaskDataLogViewModel(null, null, null, x, visibility, null);
                    targetDevices.ForEach(this.TaskList[index].TargetDevices.Add);
                }
                else
                {
                    // New rows receive no target devices.
                    this.TaskList.Add(new TaskDataLogViewModel(null, null, null, x, visibility, null));
                }
            });

            this.UpdateTaskList();
        }

        /// <summary>
        /// タスクリストをすべて削除
        /// </summary>
        public void ClearTask()
        {
            // Every row is disposed before the list is emptied; the refresh then empties both
            // views and shows "(0)" in the header.
            this.TaskList.ForEach(x => { x.DisposeIObservable(); });
            this.TaskList.Clear();
            this.UpdateTaskList();
        }

        /// <summary>
        /// タスク情報をレコードから削除
        /// </summary>
        public virtual async void DeleteTask()
        {
            // A modal warning asks first; only a false answer cancels the deletion.
            var result = MessageUtil.ShowMessage(Application.Current.MainWindow, Properties.Resources.Common_Application_Title, Resources.Message_Info_DeleteTaskLog,
                MessageDialogViewModel.MessageType.Warning, Properties.Resources.Common_Button_Delete);
            if (result == false)
            {
                return;
            }

            // Sends the ids of all checked rows to the platform, with a null TaskId sent as -1.
            await Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.RemoveTaskLogAsync(this.TaskList.Where(n => n.IsChecked.Value).Select(n => n.TaskId ?? -1).ToList()).ConfigureAwait(true);
            // Local rows are removed only after the platform call completes; RemoveTask disposes
            // them and refreshes the views.
            this.RemoveTask(this.TaskList.Where(n => n.IsChecked.Value).ToList());
        }

        /// <summary>
        /// Export a file of actions log
        /// </summary>
        public virtual async void ExportLogToFile()
        {
            string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            // The file name comes from the tab's type, and csv is appended even when the user
            // types another extension.
            CommonSaveFileDialog commonSaveFileDialog = new()
            {
                Title = Resources.SaveFileDlg_Title_Export2,
                DefaultFileName = this.GetExportFileName(),
                DefaultExtension = "csv",
                OverwritePrompt = true,
                AlwaysAppendDefaultExtension = true,
                InitialDirectory = Path.GetDirectoryName(initialDirectory),
            };
            commonSaveFileDialog.Filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_TaskLogFile, " *.csv"));
            // The OK button text is set through CommonFileDialogReflector.
            CommonFileDialogReflector.SetOkButtonText(commonSaveFileDialog, Resources.SaveFileDlg_Button_Export);

            if (commonSaveFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    // A snack bar with only the export task type is shown before the export
                    // starts.
                    this.ShowSnackBar(taskType: CreateTaskType.TaskLogExport);
                    CsvUtil.DelimiterToString(this.Configuration.SectionPreferences.CsvDelimiter);
                    // Awaited inside the try block, so a failure while fetching or writing reaches
                    // the catch below.
                    await this.MakeTaskLogDataResultsExport(commonSaveFileDialog.FileName).ConfigureAwait(true);
                }
                catch (Exception ioEx)
                {
                    // On failure a warning command is built with an empty log list and
                    // TaskLogListCsvResult false, shown as a snack bar, and the exception message
                    // is then shown in an error dialog owned by the main window service's target
                    // window.
                    var commandData = UmbrellaCommand.CreateTaskLogExportScheduledScenarioCommand(new List<TaskLogData>(), string.Empty);
                    commandData.Type = Umbrella.Common.ApplicationCommunication.Command.CommandType.NotificationWarning;
                    commandData.ActionType = DeviceActionScenarioData.ActionType.TaskLogListCsv;
                    commandData.TaskLogListCsvResult = false;
                    this.ShowSnackBar(commandData, taskType: CreateTaskType.TaskLogExport);
                    new MainWindowService().ShowErrorDialog(ioEx.Message, this.MainWindowService.TargetWindow);
                }
            }
        }

        /// <summary>
        /// Get Export FileName
        /// </summary>
        /// <returns>Export Filename</returns>
        protected string GetExportFileName()
        {
            // Picks the default export name from the tab's runtime type; a tab of any other type
            // gets an empty default name.
            return this switch
            {
                InstantTaskViewModel => "TaskLog_InstantTasks",
                DeviceMasterSettingsTaskViewModel => "TaskLog_DeviceMasterSettings",
                ManageCertificateTaskViewModel => "TaskLog_ManageCertificate",
                AutoconfigurationTaskViewModel => "TaskLog_AutoConfiguration",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Export the checked completed task logs to CSV
        /// </summary>
        /// <param name="filePath">Save path</param>
        /// <returns>結果</returns>
        private async Task MakeTaskLogDataResultsExport(string filePath)
        {
            // Exports only rows that are both checked and completed; a null TaskId becomes 0.
            var ids = this.TaskList.Where(x => x.IsChecked.Value && x.IsCompleted.Value).ToList().Select(x => x.TaskId ?? 0).ToList();
            // A null reply from the platform is turned into an empty list, so TaskLogExport always
            // receives a list.
            var taskLogList = await Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.GetTaskLogAsync(ids).ConfigureAwait(true) ?? new List<TaskLogData>();
            // The export call is not awaited; it gets the fetched logs and the path chosen in the
            // dialog.
            Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.TaskLogExport(taskLogList, filePath);
        }

        /// <summary>
        /// タスクの状態変更
        /// </summary>
        /// <param name="scenarioId">シナリオのID</param>
        /// <param name="status">変更するタスクの状態</param>
        public void ChangeTaskStatus(long? scenarioId, TaskStatus status)
        {
            // Changes only the first row with that ScenarioId; no match changes nothing. A null
            // scenarioId matches rows whose ScenarioId is null, because lifted equality treats two
            // nulls as equal.
            if (this.TaskList.Any(n => n.ScenarioId == scenarioId))
            {
                // Setting TaskStatus does not rebuild the views; UpdateTaskList reapplies the
                // status filter to the completed grid.
                this.TaskList.First(n => n.ScenarioId == scenarioId).TaskStatus.Value = status;
            }
        }

        /// <summary>
        /// アクションタイプのタグを取得
        /// </summary>
        /// <param name="actionType">アクションタイプ</param>
        /// <param name="subId">アクションサブタイプ</param>
        /// <returns>アクションタイプのタグ</returns>
        public static string ActionType2String(DeviceActionScenarioData.ActionType actionType, int subId)
        {
            // Maps an action type to its display label. Settings depends on the sub type: Send or
            // SendNoConfigured gives the send-file label, and any other gives backup. SnmpAction
            // and ApplyAzureClientSettings cast subId to their own sub-type enums, e.g. SnmpAction
            // with the Reboot sub type gives the reboot label. An unlisted main or sub type yields
            // "Dummy".
            return actionType switch
            {
                DeviceActionScenarioData.ActionType.Settings => (subId is (int)DeviceActionScenarioData.FileActionSubType.Send or
                    (int)DeviceActionScenarioData.FileActionSubType.SendNoConfigured)
                                                                    ? Resources.Common_Task_SendFile
                                                                    : Resources.Common_Task_Backup,
                DeviceActionScenarioData.ActionType.BackupSettings => Resources.Common_Task_Backup,
                DeviceActionScenarioData.ActionType.SendFileWithEditor => Resources.Common_Task_ApplyEditedSettings,
                DeviceActionScenarioData.ActionType.Log => Resources.Common_Task_Log,
                DeviceActionScenarioData.ActionType.Notification => Resources.Common_Task_Notification,
                DeviceActionScenarioData.ActionType.SendFile or
                    DeviceActionScenarioData.ActionType.SendCustomFile => Resources.Common_Task_SendFile,
                DeviceActionScenarioData.ActionType.FirmWareUpdate => Resources.Common_Task_FirmwareUpdate,
                DeviceActionScenarioData.ActionType.Solution or
                    DeviceActionScenarioData.ActionType.SolutionRedistribution or
                    DeviceActionScenarioData.ActionType.SendFileAndSolution => Resources.Common_Task_Solution,
                DeviceActionScenarioData.ActionType.RemotePanelLock => Resources.Common_Task_RemotePanel,
                DeviceActionScenarioData.ActionType.SnmpAction => (DeviceActionScenarioData.SnmpActionSubType)subId switch
                {
                    DeviceActionScenarioData.SnmpActionSubType.ChangeSetting => Resources.Common_Task_Edit,
                    DeviceActionScenarioData.SnmpActionSubType.SetDeviceUnconfigured => Resources.Common_Task_SetUnConfigured,
                    DeviceActionScenarioData.SnmpActionSubType.Reboot => Resources.Common_Task_Reboot,
                    DeviceActionScenarioData.SnmpActionSubType.Reset => Resources.Common_Task_Reset,
                    DeviceActionScenarioData.SnmpActionSubType.AccessPassword or
                        DeviceActionScenarioData.SnmpActionSubType.ChangeAdminPassword => Resources.Common_Task_PasswordSettings,
                    DeviceActionScenarioData.SnmpActionSubType.DevicePassword => Resources.Common_ACType_DevicePassword,
                    _ => "Dummy"
                },
                DeviceActionScenarioData.ActionType.DMSApply => Resources.Common_Task_MasterSettings,
                DeviceActionScenarioData.ActionType.ManageCertificate => Resources.Common_Task_ManageCertificate,
                DeviceActionScenarioData.ActionType.ApplyAzureClientSettings => (DeviceActionScenarioData.ClientSubType)subId switch
                {
                    DeviceActionScenarioData.ClientSubType.SettingsUploadRegisterNow => Resources.Common_Task_SettingsUpload,
                    DeviceActionScenarioData.ClientSubType.RequestToDiscover => Resources.Common_Task_RequestToDiscover,
                    DeviceActionScenarioData.ClientSubType.UpdateSasKey => Resources.Common_Task_UpdateSasKey,
                    DeviceActionScenarioData.ClientSubType.SettingLock => Resources.Common_Task_ChangeSettingLockPassword,
                    _ => "Dummy"
                },
                _ => "Dummy"
            };
        }

        /// <summary>
        /// 非表示タスクかどうか
        /// </summary>
        /// <param name="mainId">アクションタイプメインID</param>
        /// <param name="subId">アクションタイプサブID</param>
        /// <returns>非表示判定フラグ</returns>
        public static bool IsHiddenTask(DeviceActionScenarioData.ActionType mainId, int subId)
        {
            // A row is hidden only when both conditions hold: the Solution main type and the sub
            // id 5. The AddTask overloads and IsAddSendfileWithEditorTask use it to skip such
            // entries.
            return mainId == DeviceActionScenarioData.ActionType.Solution && subId == 5;
        }
    }
}
