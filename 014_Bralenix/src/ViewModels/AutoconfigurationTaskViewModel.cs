/*
 * Drives the auto-configuration task list, building on TaskViewModel. The constructor fills the
 * right-pane action buttons, allows extended row selection and creates a discovery-page command
 * that is enabled while there are fewer than 255 working tasks. RunTaskNow disables the RunNow
 * button, marks the selected task Active and awaits PlatformAccess.AutoConfigurationAsync, then
 * re-enables the button for every result except 1. DeleteTask hands completed tasks to the base
 * class; otherwise it confirms with the user and removes the checked profiles and their task logs,
 * then refreshes the list. The remaining overrides publish profile state, wrap log entries into
 * TaskList, build the multi-select actions and clear the badge.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.ViewModels.Dashboard;
using Bralenix.Views;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Log;
using TaskStatus = Bralenix.ViewModels.ContentVMs.TaskStatus;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// 自動構成タスク用View Model
    /// </summary>
    public sealed class AutoconfigurationTaskViewModel : TaskViewModel
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="service">MainWindowService</param>
        /// <param name="configuration">設定</param>
        /// <param name="allDeviceList">デバイスリスト</param>
        /// <param name="showSnackBar">SnackBarを表示</param>
        /// <param name="showTaskDetailSubject">TaskDetail表示</param>
        /// <param name="showTaskSettingsSubject">Settings表示</param>
        /// <param name="updateProfileActiveSubject">プロファイルの状態を更新</param>
        public AutoconfigurationTaskViewModel(
            MainWindowService service,
            ConfigurationControl configuration,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar,
            Subject<(TaskViewModel, TaskDataLogViewModel)> showTaskDetailSubject,
            Subject<(TaskViewModel, ActionTypeTaskTab)> showTaskSettingsSubject,
            Subject<(string, bool, CreateTaskType)> updateProfileActiveSubject) : base(
            service,
            configuration,
            allDeviceList,
            showSnackBar,
            showTaskDetailSubject,
            showTaskSettingsSubject,
            updateProfileActiveSubject,
            Resources.Common_Task_AutoConfiguration,
            "/Bradmin;component/Resources/Image/DiscoveryAutomation.png")
        {
            // Fills both action lists before the view binds to them.
            SetActionList();
            WorkingTaskListSelectionMode.Value = System.Windows.Controls.DataGridSelectionMode.Extended;
            // CanExecute follows the working-task count, so 254 tasks keep the command enabled and
            // 255 disable it; the true argument makes it executable until the first count arrives.
            ShowDiscoveryPageCommand = WorkingTaskList.Select(x => x.Count < 255).ToReactiveCommand(true);
        }

        #endregion

        #region 処理
        /// <summary>
        /// 右ペインのアクション一覧
        /// </summary>
        protected override void SetActionList()
        {
            // Clearing first keeps repeated calls from adding the buttons twice.
            WorkingActionList.Clear();
            CompletedActionList.Clear();

            WorkingActionList.Add(new ActionButtonViewModel(
                ShowTaskSettings, ActionTypeTaskTab.Setting, Resources.TaskActionDetailUserControl_ListViewItem_Setting,
                Visibility.Visible,
                TaskSettingIconPath));
            WorkingActionList.Add(new ActionButtonViewModel(
                StopTask, ActionTypeTaskTab.Deactivate,
                Resources.TaskActionDetailUserControl_ListViewItem_Deactive, Visibility.Visible,
                DeactivateIconPath));
            // Activate is added hidden while Deactivate is shown; nothing in this class changes
            // that visibility.
            WorkingActionList.Add(new ActionButtonViewModel(
                RunTask, ActionTypeTaskTab.Activate,
                Resources.TaskActionDetailUserControl_ListViewItem_Active, Visibility.Collapsed, ActivateIconPath));
            WorkingActionList.Add(new ActionButtonViewModel(
                DeleteTask, ActionTypeTaskTab.Delete,
                Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath));
            WorkingActionList.Add(new ActionButtonViewModel(
                RunTaskNow, ActionTypeTaskTab.RunNow,
                Resources.Common_Action_RunNow, Visibility.Visible, RunNowIconPath));

            // The lambda reads SelectedTask.Value when the button is clicked, not when the list is
            // built.
            CompletedActionList.Add(new ActionButtonViewModel(
                () => ShowDetail(SelectedTask.Value), ActionTypeTaskTab.Detail,
                Resources.Common_Action_Details, Visibility.Visible, ShowDetailIconPath)
            );
            CompletedActionList.Add(new ActionButtonViewModel(
                DeleteTask, ActionTypeTaskTab.Delete,
                Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath
            ));
            CompletedActionList.Add(new ActionButtonViewModel(
                ExportLogToFile, ActionTypeTaskTab.Export,
                Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, Visibility.Visible, ExportIconPath
            ));
        }

        /// <summary>
        /// プロファイル状態を更新
        /// </summary>
        public override void UpdateProfileActive()
        {
            // Publishes a tuple of profile id, whether the selected task is Active, and the
            // Autoconfiguration type to whoever subscribes to the subject.
            UpdateProfileActiveSubject.OnNext((SelectedTask.Value.ProfileId,
                SelectedTask.Value.TaskStatus.Value == TaskStatus.Active, CreateTaskType.Autoconfiguration));
        }

        #endregion

        #region 停止・再開
        /// <summary>
        /// タスクを実行
        /// </summary>
        public override async void RunTaskNow()
        {
            // Setting IsWorking before the await lets the RunNow button be disabled for the whole
            // platform call.
            SelectedTask.Value.IsWorking = true;
            var runNowAction = WorkingActionList.FirstOrDefault(n => n.ActionButtonType == ActionTypeTaskTab.RunNow);
            if (runNowAction != null)
            {
                // Enable is the inverse of IsWorking, so the button is disabled here.
                runNowAction.Enable.Value = !SelectedTask.Value.IsWorking;
            }

            SelectedTask.Value.TaskStatus.Value = TaskStatus.Active;
            // The snackbar is shown with the Autoconfiguration type only; the other arguments are
            // null.
            ShowSnackBarAction(null, CreateTaskType.Autoconfiguration, null, null);

            // Captures the task because the selection can change while the call is awaited; the
            // result is applied to this captured task.
            var runningTask = SelectedTask.Value;
            // ConfigureAwait(true) resumes on the captured context, so the button and task updates
            // below run back on the UI thread.
            var result = await PlatformAccess.Instance.AutoConfigurationAsync(runningTask.ProfileId)
                .ConfigureAwait(true);
            // A result of -1 is logged and shown as an error dialog, then falls through so the
            // task is still marked as no longer working.
            if (result == -1)
            {
                Logger.Debug(LogCategory.UserOperation, $"AutoConfigurationAsync failed. Result:{result}");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                        Application.Current.MainWindow);
                });
            }
            else if (result == 1)
            {
                // A result of 1 returns early, so IsWorking stays true and the RunNow button stays
                // disabled.
                return;
            }

            runningTask.IsWorking = false;
            // The button belongs to the currently selected task, so it is only re-enabled if the
            // selection is still the task that ran.
            if (runNowAction != null && SelectedTask.Value == runningTask)
            {
                runNowAction.Enable.Value = !runningTask.IsWorking;
            }
        }

        #endregion

        #region 削除
        /// <summary>
        /// タスク削除
        /// </summary>
        public override async void DeleteTask()
        {
            // Completed tasks are deleted through the base class without the confirmation dialog.
            if (SelectedTask.Value.IsCompleted.Value)
            {
                base.DeleteTask();
            }
            else
            {
                // 未実行の場合は確認
                var result = MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title,
                    Resources.Message_Info_DeleteTask,
                    MessageDialogViewModel.MessageType.Warning, Resources.Common_Button_Delete);

                if (result == false)
                {
                    return;
                }

                // Removes the profiles of every checked task, not only the selected one.
                await PlatformAccess.Instance.RemoveAutoConfigurationProfileListAsync(TaskList
                    .Where(n => n.IsChecked.Value).Select(n => n.ProfileId).ToList()).ConfigureAwait(true);

                // The same checked ids are reused for the log removal and for RemoveTask, so both
                // act on one set.
                var targetProfileIds = TaskList.Where(n => n.IsChecked.Value).Select(n => n.ProfileId).ToList();
                await PlatformAccess.Instance.RemoveTaskLogAsync(
                    DeviceActionScenarioData.ActionType.AutoConfiguration,
                    targetProfileIds).ConfigureAwait(true);

                // 削除したプロファイルのタスクログを削除する
                RemoveTask(
                    TaskList.Where(n => targetProfileIds.Contains(n.ProfileId)).ToList());

                // Called after both removals and before the list is rebuilt.
                PlatformAccess.Instance.UpdateAutoConfigurationProfile(false);

                UpdateTaskList();
            }

            // The dashboard progress panel is refreshed after either branch, but not when the user
            // cancels the confirmation.
            DashboardTabViewModel.UpdateAcProgressPanel();
        }

        #endregion

        #region タスク一覧
        /// <summary>
        /// タスク一覧に追加
        /// </summary>
        /// <param name="task">追加するタスク</param>
        /// <param name="profile">プロファイル</param>
        public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
        {
            // The profile argument may be left null; ProfileId is copied so that run, delete and
            // profile-state updates can find the profile from the row.
            var taskDataLog = new TaskDataLogViewModel(
                task, Configuration, profile)
            {
                TaskName = { Value = task.ProfileName },
                ProfileId = task.ProfileId
            };
            TaskList.Add(taskDataLog);
        }

        /// <summary>
        /// 複数選択時のタスク用アクションを設定
        /// </summary>
        public override void SetMultipleTaskActionList()
        {
            MultipleTaskActionList.Clear();

            MultipleTaskActionList.Add(new ActionButtonViewModel(
                DeleteTask, ActionTypeTaskTab.Delete,
                Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath
            ));

            // Export is offered only if at least one checked task is completed, while Delete is
            // always offered.
            if (TaskList.Where(n => n.IsChecked.Value).Any(n => n.IsCompleted.Value))
            {
                MultipleTaskActionList.Add(new ActionButtonViewModel(
                ExportLogToFile, ActionTypeTaskTab.Export,
                Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, Visibility.Visible, ExportIconPath
            ));
            }

        }

        #endregion


        /// <summary>
        /// バッジを削除
        /// </summary>
        public override async void ClearBudge()
        {
            // Clears the stored status data for the Autoconfiguration task type.
            await PlatformAccess.Instance.ClearTaskStatusDataAsync(TaskStatusData.TaskType.Autoconfiguration).ConfigureAwait(true);
        }

        /// <summary>
        /// 使用可能なプロパティ一覧を取得
        /// </summary>
        /// <returns>使用可能なプロパティ一覧</returns>
        public override List<string> GetAvailableProperties()
        {
            // タスク一覧で利用可能なプロパティ
            return ["TaskName", "TaskStatus", "StartTimeShow", "DiscoveredDeviceCount"];
        }
    }
}
