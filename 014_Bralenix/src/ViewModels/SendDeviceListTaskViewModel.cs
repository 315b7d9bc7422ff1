/*
 * Drives the device-list sending task list, building on TaskViewModel. The constructor builds the
 * action buttons, and SetActionList shows the test-mail button only when the selected working
 * task's profile is found in SectionDeviceListProfile with OutputEmail set. SendTestMail asks for
 * a report address through a dialog, shows a start snackbar and awaits ExportDeviceListTestAsync
 * for the selected working profile. AddToTaskList keeps only SendDeviceList and
 * ConnectionErrorList log entries, giving each a display name and scenario id. The remaining
 * overrides publish profile state and clear the badge.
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
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// タスク一覧用View Model
    /// </summary>
    public sealed class SendDeviceListTaskViewModel : TaskViewModel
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
        public SendDeviceListTaskViewModel(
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
            Resources.TasksTabUserControl_TabItem_List,
            "/Bradmin;component/Resources/Image/DeviceList.png")
        {
            // Builds the action lists, including the test-mail visibility computed from the
            // current selection.
            SetActionList();
        }

        #endregion

        #region 処理
        /// <summary>
        /// 右ペインのアクション一覧
        /// </summary>
        protected override void SetActionList()
        {
            // メール送信ボタンの表示
            // Email 出力がオフの時はボタンの表示をオフにする
            var sendTestMailButtonVisible = SendTestMailButtonVisible(Configuration);

            // Clearing first keeps repeated calls from duplicating buttons.
            WorkingActionList.Clear();
            CompletedActionList.Clear();

            WorkingActionList.Add(new ActionButtonViewModel(
                ShowTaskSettings, ActionTypeTaskTab.Setting, Resources.TaskActionDetailUserControl_ListViewItem_Setting,
                Visibility.Visible,
                TaskSettingIconPath));
            // Visibility is fixed when the list is built and is only recomputed when SetActionList
            // runs again.
            WorkingActionList.Add(new ActionButtonViewModel(
                SendTestMail, ActionTypeTaskTab.SendMail, Resources.TaskActionDetailUserControl_ListViewItem_SendMail,
                sendTestMailButtonVisible, SendMailSettingIconPath));
            WorkingActionList.Add(new ActionButtonViewModel(
                StopTask, ActionTypeTaskTab.Deactivate,
                Resources.TaskActionDetailUserControl_ListViewItem_Deactive, Visibility.Visible, DeactivateIconPath
            ));
            // Activate starts hidden while Deactivate is shown; this class never changes it.
            WorkingActionList.Add(new ActionButtonViewModel(
                RunTask, ActionTypeTaskTab.Activate,
                Resources.TaskActionDetailUserControl_ListViewItem_Active, Visibility.Collapsed, ActivateIconPath
            ));

            // Completed tasks get only a Delete action.
            CompletedActionList.Add(new ActionButtonViewModel(
                DeleteTask, ActionTypeTaskTab.Delete,
                Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath
            ));
        }

        /// <summary>
        /// SendTestmailのボタンVisible設定
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>Visibility</returns>
        private Visibility SendTestMailButtonVisible(
            ConfigurationControl configuration
        )
        {
            // With no list or no selection (index -1) there is no profile to check, so the button
            // is hidden.
            if (WorkingTaskList == null || SelectedWorkingTaskIndex.Value == -1)
            {
                return Visibility.Collapsed;
            }

            // Assumes the selected index is within WorkingTaskList.Value.
            var profileId = WorkingTaskList.Value[SelectedWorkingTaskIndex.Value].ProfileId;
            var selectedProfile = configuration.SectionDeviceListProfile
                .FirstOrDefault(x => x.Id == profileId);

            // The button is Visible only when the profile is found and OutputEmail is true; a
            // missing profile or email output turned off gives Collapsed.
            if (selectedProfile != null)
            {
                if (!selectedProfile.OutputEmail)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// プロファイル状態を更新
        /// </summary>
        public override void UpdateProfileActive()
        {
            // Same tuple as the other task types, tagged with SendDeviceList.
            UpdateProfileActiveSubject.OnNext((SelectedTask.Value.ProfileId,
                SelectedTask.Value.TaskStatus.Value == Bralenix.ViewModels.ContentVMs.TaskStatus.Active, CreateTaskType.SendDeviceList));
        }

        #endregion

        #region メール送信(テスト)
        /// <summary>
        /// テストメールを送信
        /// </summary>
        protected override async void SendTestMail()
        {
            // The dialog returns a confirm flag and the address to send to; cancelling stops
            // before anything is sent.
            var (result, reportAddress) = ShowSendTestMailDialog();
            if (!result)
            {
                return;
            }

            // The start snackbar appears before the export call is awaited.
            ShowSnackBar(null, CreateTaskType.SendTestMailStart, null, null);
            // Uses the same selected working row as the visibility check to pick the profile.
            var profileId = WorkingTaskList.Value[SelectedWorkingTaskIndex.Value].ProfileId;
            await PlatformAccess.Instance.ExportDeviceListTestAsync(profileId, reportAddress).ConfigureAwait(true);
        }

        #endregion

        /// <summary>
        /// タスク一覧に追加
        /// </summary>
        /// <param name="task">追加するタスク</param>
        /// <param name="profile">プロファイル</param>
        public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
        {
            // Log entries of any other action type are ignored and add nothing.
            if (task.ActionTypeMainId == DeviceActionScenarioData.ActionType.SendDeviceList)
            {
                var taskDataLog = new TaskDataLogViewModel(task, Configuration);

                // The test-export subtype gets a suffix, so a profile named "Weekly" shows as
                // "Weekly [Test Email]".
                taskDataLog.TaskName.Value =
                    task.ActionTypeSubId == DeviceActionScenarioData.ActionTypeSubOutputListManagement.ExportTest
                        ? task.ProfileName + " [Test Email]"
                        : task.ProfileName;
                // The scenario id from the log entry is stored on the row.
                taskDataLog.ScenarioId = task.DeviceActionScenarioId;
                TaskList.Add(taskDataLog);
            }

            // 接続状態確認エラーリストの場合(*This error will not occur,just in case)
            else if (task.ActionTypeMainId == DeviceActionScenarioData.ActionType.ConnectionErrorList)
            {
                var taskDataLog = new TaskDataLogViewModel(task, Configuration);

                // This kind of entry gets a fixed name instead of the profile name.
                taskDataLog.TaskName.Value = "Connection Error Devices";
                taskDataLog.ScenarioId = task.DeviceActionScenarioId;
                TaskList.Add(taskDataLog);
            }
        }

        /// <summary>
        /// バッジを削除
        /// </summary>
        public override async void ClearBudge()
        {
            // Clears the stored status data for the SendDeviceList task type.
            await PlatformAccess.Instance.ClearTaskStatusDataAsync(TaskStatusData.TaskType.SendDeviceList).ConfigureAwait(true);
        }

        /// <summary>
        /// 使用可能なプロパティ一覧を取得
        /// </summary>
        /// <returns>使用可能なプロパティ一覧</returns>
        public override List<string> GetAvailableProperties()
        {
            // タスク一覧で利用可能なプロパティ
            return ["TaskName", "TaskStatus", "StartTimeShow"];
        }
    }
}
