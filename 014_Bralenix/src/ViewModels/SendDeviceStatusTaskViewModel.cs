/*
 * Provides the task tab for notification profiles on the shared TaskViewModel base. The
 * constructor builds the working and completed button lists. The working list adds a test-mail
 * button and has no Run Now, and the completed list has no detail or export. Log entries are added
 * to TaskList, and a test send gets a suffix on its name. Working rows take their target devices
 * from every device whose notification profile collection contains the row's profile ID. Sending
 * test mail asks for an address, shows a start message, then calls PlatformAccess with the
 * selected working row's profile ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;
using TaskStatus = Bralenix.ViewModels.ContentVMs.TaskStatus;

namespace Bralenix.ViewModels;
/// <summary>
/// Operation notification service task
/// </summary>
public sealed class SendDeviceStatusTaskViewModel : TaskViewModel
{
    public SendDeviceStatusTaskViewModel(MainWindowService service, ConfigurationControl configuration, ObservableCollection<DeviceDataVm> allDeviceList, Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar, Subject<(TaskViewModel, TaskDataLogViewModel)> showTaskDetailSubject, Subject<(TaskViewModel, ActionTypeTaskTab)> showTaskSettingsSubject, Subject<(string, bool, CreateTaskType)> updateProfileActiveSubject) : base(service, configuration, allDeviceList, showSnackBar, showTaskDetailSubject, showTaskSettingsSubject, updateProfileActiveSubject, Properties.Resources.TasksTabUserControl_TabItem_Notification, "/Bradmin;component/Resources/Image/DeviceStatus.png")
    {
        // Builds the button lists; unlike the other task types, no task-type flag is set
        // afterwards.
        SetActionList();
    }

    /// <summary>
    /// アクションボタン一覧を設定する
    /// </summary>
    protected override void SetActionList()
    {
        // Clearing both lists first makes a repeated call rebuild them rather than duplicate the
        // buttons.
        WorkingActionList.Clear();
        CompletedActionList.Clear();
        WorkingActionList.Add(new(ShowTaskSettings, ActionTypeTaskTab.Setting, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Setting, Visibility.Visible, TaskSettingIconPath));
        // Test mail is offered only from the working list.
        WorkingActionList.Add(new(SendTestMail, ActionTypeTaskTab.SendMail, Properties.Resources.TaskActionDetailUserControl_ListViewItem_SendMail, Visibility.Visible, SendMailSettingIconPath));
        WorkingActionList.Add(new(StopTask, ActionTypeTaskTab.Deactivate, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Deactive, Visibility.Visible, DeactivateIconPath));
        // Activate starts collapsed while Deactivate is visible, matching a task shown as active.
        WorkingActionList.Add(new(RunTask, ActionTypeTaskTab.Activate, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Active, Visibility.Collapsed, ActivateIconPath));
        // Completed rows offer only log and delete actions for this task type.
        CompletedActionList.Add(new(OpenApplicationLog, ActionTypeTaskTab.OpenLog, Properties.Resources.TaskActionDetailUserControl_ListViewItem_OpenLog, Visibility.Visible, OpenApplicationLogIconPath));
        CompletedActionList.Add(new(DeleteTask, ActionTypeTaskTab.Delete, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath));
    }

    /// <summary>
    /// Update task activation/invalidation with viewmodel
    /// </summary>
    public override void UpdateProfileActive()
    {
        // Publishes the selected row's profile ID, its Active state and the task type; a null
        // SelectedTask.Value makes this throw.
        UpdateProfileActiveSubject.OnNext((SelectedTask.Value.ProfileId, SelectedTask.Value.TaskStatus.Value == TaskStatus.Active, CreateTaskType.SendDeviceStatus));
    }

    /// <summary>
    /// Update task execution target device
    /// </summary>
    /// <param name="allDevices">All device list</param>
    public override void UpdateTaskTargetDevices(IEnumerable<DeviceDataVm> allDevices)
    {
        // Only rows that are not completed are refreshed, from a snapshot taken by ToList.
        TaskList.Where(n => !n.IsCompleted.Value).ToList().ForEach(task =>
        {
            task.TargetDevices.Clear();
            // A device can hold several notification profiles, so membership is tested with
            // Contains rather than a single-ID comparison. One device can therefore appear under
            // several rows: a device holding "A" and "B" lands in both.
            allDevices.Where(dev => dev.NotificationProfiles.Contains(task.ProfileId)).ToList().ForEach(dev => task.TargetDevices.Add(dev));
        });
    }

    /// <summary>
    /// Send test mail
    /// </summary>
    protected override async void SendTestMail()
    {
        // Confirmation message output and input dialog display
        var (result, email) = ShowSendTestMailDialog();
        // When the dialog reports false, nothing is sent and no message is shown.
        if (!result) return;
        // The start message appears before the API call is awaited, not after it completes.
        ShowSnackBar(null, CreateTaskType.SendTestMailStart, null, null);
        // Operation notification service Profile ID
        string profileId = WorkingTaskList.Value[SelectedWorkingTaskIndex.Value].ProfileId;
        // Send test mail with API
        await PlatformAccess.Instance.DeviceNotificationTestAsync(profileId, email).ConfigureAwait(true);
    }

    /// <summary>
    /// Add task to list
    /// </summary>
    /// <param name="task">task</param>
    /// <param name="profile">Auto Configuration Profile : not used</param>
    public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
    {
        // Unlike the master-settings version, no ProfileId initializer is given here.
        TaskDataLogViewModel tempTaskDataLogVm = new(task, Configuration);
        // When ActionTypeSubId is 2, the suffix is appended: a profile named Daily becomes "Daily
        // [Test Email]". Any other value keeps the profile name unchanged.
        tempTaskDataLogVm.TaskName.Value = task.ActionTypeSubId == 2 ? task.ProfileName + " [Test Email]" : task.ProfileName;
        // The row keeps the log's device action scenario ID.
        tempTaskDataLogVm.ScenarioId = task.DeviceActionScenarioId;
        TaskList.Add(tempTaskDataLogVm);
    }

    /// <summary>
    /// Clear task data badge
    /// </summary>
    public override async void ClearBudge()
    {
        // Clean badge of device notification task history asynchronously
        await PlatformAccess.Instance.ClearTaskStatusDataAsync(TaskStatusData.TaskType.DeviceStatus).ConfigureAwait(true);
    }

    /// <summary>
    /// Get available properties by task type
    /// </summary>
    /// <returns>Properties list</returns>
    public override List<string> GetAvailableProperties()
    {
        // Three columns only; this task type has no modified-device count or target column.
        return ["TaskName", "TaskStatus", "StartTimeShow"];
    }
}
