using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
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
/// Certificate management task
/// </summary>
public sealed class ManageCertificateTaskViewModel : TaskViewModel
{
    public ManageCertificateTaskViewModel(MainWindowService service, ConfigurationControl configuration, ObservableCollection<DeviceDataVm> allDeviceList, Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar, Subject<(TaskViewModel, TaskDataLogViewModel)> showTaskDetailSubject, Subject<(TaskViewModel, ActionTypeTaskTab)> showTaskSettingsSubject, Subject<(string, bool, CreateTaskType)> updateProfileActiveSubject) : base(service, configuration, allDeviceList, showSnackBar, showTaskDetailSubject, showTaskSettingsSubject, updateProfileActiveSubject, Properties.Resources.Common_Task_ManageCertificate, "/Bradmin;component/Resources/Image/ManageCertificate.png")
    {
        SetActionList();
        // Set after SetActionList, so the action list is built before this flag is true.
        IsManageCertificate = true;
    }

    /// <summary>
    /// アクションボタン一覧を設定する
    /// </summary>
    protected override void SetActionList()
    {
        // Clear task list and complete task list
        WorkingActionList.Clear();
        CompletedActionList.Clear();

        // Task working list
        WorkingActionList.Add(new(ShowTaskSettings, ActionTypeTaskTab.Setting, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Setting, Visibility.Visible, TaskSettingIconPath));
        // Deactivate is shown and Activate collapsed at start; only one of the pair is meant to be
        // visible at a time.
        WorkingActionList.Add(new(StopTask, ActionTypeTaskTab.Deactivate, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Deactive, Visibility.Visible, DeactivateIconPath));
        WorkingActionList.Add(new(RunTask, ActionTypeTaskTab.Activate, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Active, Visibility.Collapsed, ActivateIconPath));
        WorkingActionList.Add(new(RunTaskNow, ActionTypeTaskTab.RunNow, Properties.Resources.Common_Action_RunNow, Visibility.Visible, RunNowIconPath));

        // Task complete list
        CompletedActionList.Add(new(() => ShowDetail(SelectedTask.Value), ActionTypeTaskTab.Detail, Properties.Resources.Common_Action_Details, Visibility.Visible, ShowDetailIconPath));
        CompletedActionList.Add(new(OpenApplicationLog, ActionTypeTaskTab.OpenLog, Properties.Resources.TaskActionDetailUserControl_ListViewItem_OpenLog, Visibility.Visible, OpenApplicationLogIconPath));
        CompletedActionList.Add(new(DeleteTask, ActionTypeTaskTab.Delete, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath));
        CompletedActionList.Add(new(ExportLogToFile, ActionTypeTaskTab.Export, Properties.Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, Visibility.Visible, ExportIconPath));

    }

    /// <summary>
    /// Run task manual execution button
    /// </summary>
    public override void RunTaskNow()
    {
        // Set working state in the task in ViewModel
        SelectedTask.Value.IsWorking = true;
        // The Run Now button may be absent from the list, so every use of it is null-checked.
        ActionButtonViewModel runNowAction = WorkingActionList.FirstOrDefault(n => n.ActionButtonType == ActionTypeTaskTab.RunNow);
        // Disables Run Now while the request is in flight, preventing a second manual run of the
        // same task.
        if (runNowAction != null) runNowAction.Enable.Value = !SelectedTask.Value.IsWorking;
        // Marks the task active locally before the server answers, so the panel reflects the
        // request right away.
        SelectedTask.Value.TaskStatus.Value = TaskStatus.Active;

        // Display of "Task execution request issue" message after sending API request without waiting for return.
        ShowSnackBarAction(null, CreateTaskType.RunManageCertificate, null, null);

        // API call
        var runningTask = SelectedTask.Value;
        _ = Task.Run(async () =>
        {
            // Runs on a thread-pool thread and uses the task captured when the request was issued,
            // so a later change of selection does not decide which task is reset.
            var result = await PlatformAccess.Instance.ManageCertificateAsync(runningTask.ProfileId)
                .ConfigureAwait(true);

            // A result of 1 leaves the task marked as working and Run Now disabled; the log entry
            // that follows takes over the state.
            if (result == 1)
            {
                // Log will be listed after request is issued
                return;
            }

            // Release Run Now
            runningTask.IsWorking = false;
            // For any other result the working flag is cleared and Run Now is enabled again so the
            // user can retry.
            if (runNowAction != null && SelectedTask.Value == runningTask) runNowAction.Enable.Value = !runningTask.IsWorking;
        });
    }

    /// <summary>
    /// Update task activation/invalidation with viewmodel
    /// </summary>
    public override void UpdateProfileActive()
    {
        UpdateProfileActiveSubject.OnNext((SelectedTask.Value.ProfileId, SelectedTask.Value.TaskStatus.Value == TaskStatus.Active, CreateTaskType.ManageCertificate));
    }

    /// <summary>
    /// Update task execution target device
    /// </summary>
    /// <param name="allDevices">All device list</param>
    public override void UpdateTaskTargetDevices(IEnumerable<DeviceDataVm> allDevices)
    {
        TaskList.Where(n => !n.IsCompleted.Value).ToList().ForEach(task =>
        {
            task.TargetDevices.Clear();
            // A device has a single certificate profile id, so it is a target of at most one
            // working task in this panel.
            allDevices.Where(dev => dev.ManageCertificateProfileId.Value == task.ProfileId).ToList().ForEach(dev => task.TargetDevices.Add(dev));
        });
    }

    /// <summary>
    /// Add task to list
    /// </summary>
    /// <param name="task">task</param>
    /// <param name="profile">Auto Configuration Profile : not used</param>
    public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
    {
        // ProfileId is copied from the log data so target-device matching, activation updates and
        // Run Now can use it.
        TaskDataLogViewModel tempTaskDataLogVm = new(task, Configuration) { ProfileId = task.ProfileId };
        tempTaskDataLogVm.TaskName.Value = task.ProfileName;
        TaskList.Add(tempTaskDataLogVm);
    }

    /// <summary>
    /// Set multiple task action list
    /// </summary>
    public override void SetMultipleTaskActionList()
    {
        MultipleTaskActionList.Clear();
        MultipleTaskActionList.Add(new(DeleteTask, ActionTypeTaskTab.Delete, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath));
        // Export is offered only when at least one checked task is completed; Delete is always
        // offered.
        if (TaskList.Where(n => n.IsChecked.Value).Any(n => n.IsCompleted.Value))
        {
            MultipleTaskActionList.Add(new(ExportLogToFile, ActionTypeTaskTab.Export, Properties.Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, Visibility.Visible, ExportIconPath));
        }
    }

    /// <summary>
    /// Clear task data badge
    /// </summary>
    public override async void ClearBudge()
    {
        // Clean badge of certificate management task history asynchronously
        await PlatformAccess.Instance.ClearTaskStatusDataAsync(TaskStatusData.TaskType.ManageCertificate).ConfigureAwait(true);
    }

    /// <summary>
    /// Get available properties by task type
    /// </summary>
    /// <returns>Properties list</returns>
    public override List<string> GetAvailableProperties()
    {
        return ["TaskName", "TaskStatus", "StartTimeShow", "ModifiedDeviceCount", "Target"];
    }
}
