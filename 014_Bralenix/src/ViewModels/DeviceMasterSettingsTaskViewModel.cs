/*
 * Provides the task tab for device master settings profiles, building on the shared TaskViewModel
 * base. The constructor fills the working and completed button lists and wires in the base-class
 * handlers as delegates: settings, stop, activate, run now, detail, log, delete and export. Each
 * task log entry becomes a TaskDataLogViewModel row in TaskList. Rows that are not yet completed
 * get their target devices recomputed by matching each device's master-settings profile ID to the
 * row's ProfileId. Activation changes go out through a shared Subject, and badge clearing goes
 * through PlatformAccess.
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
/// Distribution setting task
/// </summary>
public sealed class DeviceMasterSettingsTaskViewModel : TaskViewModel
{
    public DeviceMasterSettingsTaskViewModel(MainWindowService service, ConfigurationControl configuration, ObservableCollection<DeviceDataVm> allDeviceList, Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar, Subject<(TaskViewModel, TaskDataLogViewModel)> showTaskDetailSubject, Subject<(TaskViewModel, ActionTypeTaskTab)> showTaskSettingsSubject, Subject<(string, bool, CreateTaskType)> updateProfileActiveSubject) : base(service, configuration, allDeviceList, showSnackBar, showTaskDetailSubject, showTaskSettingsSubject, updateProfileActiveSubject, Properties.Resources.Common_Task_MasterSettings, "/Bradmin;component/Resources/Image/DeviceMasterSettings.png")
    {
        // Builds this task type's button lists before the IsDeviceMasterSettings flag is set.
        SetActionList();
        IsDeviceMasterSettings = true;
    }

    /// <summary>
    /// アクションボタン一覧を設定する
    /// </summary>
    protected override void SetActionList()
    {
        // Clear task list and complete task list
        WorkingActionList.Clear();
        // Clearing both lists first means a repeated call rebuilds the buttons instead of
        // appending a second set.
        CompletedActionList.Clear();

        // Task working list
        WorkingActionList.Add(new(ShowTaskSettings, ActionTypeTaskTab.Setting, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Setting, Visibility.Visible, TaskSettingIconPath));
        WorkingActionList.Add(new(StopTask, ActionTypeTaskTab.Deactivate, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Deactive, Visibility.Visible, DeactivateIconPath));
        // Activate starts collapsed while Deactivate is visible, so a freshly built list presents
        // the task as active.
        WorkingActionList.Add(new(RunTask, ActionTypeTaskTab.Activate, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Active, Visibility.Collapsed, ActivateIconPath));
        WorkingActionList.Add(new(RunTaskNow, ActionTypeTaskTab.RunNow, Properties.Resources.Common_Action_RunNow, Visibility.Visible, RunNowIconPath));

        // Task complete list
        CompletedActionList.Add(new(() => ShowDetail(SelectedTask.Value), ActionTypeTaskTab.Detail, Properties.Resources.Common_Action_Details, Visibility.Visible, ShowDetailIconPath));
        CompletedActionList.Add(new(OpenApplicationLog, ActionTypeTaskTab.OpenLog, Properties.Resources.TaskActionDetailUserControl_ListViewItem_OpenLog, Visibility.Visible, OpenApplicationLogIconPath));
        CompletedActionList.Add(new(DeleteTask, ActionTypeTaskTab.Delete, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath));
        CompletedActionList.Add(new(ExportLogToFile, ActionTypeTaskTab.Export, Properties.Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile, Visibility.Visible, ExportIconPath));
    }

    /// <summary>
    /// Update task activation/invalidation with viewmodel
    /// </summary>
    public override void UpdateProfileActive()
    {
        // Publishes the selected row's profile ID, whether its status is now Active, and the task
        // type for subscribers to act on. SelectedTask.Value must be set, or the member access
        // throws.
        UpdateProfileActiveSubject.OnNext((SelectedTask.Value.ProfileId, SelectedTask.Value.TaskStatus.Value == TaskStatus.Active, CreateTaskType.DeviceMasterSettings));
    }

    /// <summary>
    /// Show Dms task detail
    /// </summary>
    private void ShowDmsTaskDetail()
    {
        // Show task detail
        ShowTaskSettingsPageSubject.OnNext((this, ActionTypeTaskTab.Detail));
    }

    /// <summary>
    /// Update task execution target device
    /// </summary>
    /// <param name="allDevices">All device list</param>
    public override void UpdateTaskTargetDevices(IEnumerable<DeviceDataVm> allDevices)
    {
        // Only rows that are not completed are refreshed, and completed rows keep the devices they
        // already had. ToList takes a snapshot of the filtered rows before the loop runs. For a
        // row with ProfileId "A", every device whose DeviceMasterSettingsProfileId is "A" is
        // added, and devices with any other ID are skipped.
        TaskList.Where(n => !n.IsCompleted.Value).ToList().ForEach(task =>
        {
            // Clearing first lets a device that moved to another profile drop out of this row
            // instead of staying beside the new matches.
            task.TargetDevices.Clear();
            allDevices.Where(dev => dev.DeviceMasterSettingsProfileId.Value == task.ProfileId).ToList().ForEach(dev => task.TargetDevices.Add(dev));
        });
    }

    /// <summary>
    /// Add task to list
    /// </summary>
    /// <param name="task">task</param>
    /// <param name="profile">Auto Configuration Profile : not used</param>
    public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
    {
        // ProfileId is copied onto the row so that UpdateTaskTargetDevices and UpdateProfileActive
        // can match on it later.
        TaskDataLogViewModel tempTaskDataLogVm = new(task, Configuration) { ProfileId = task.ProfileId };
        tempTaskDataLogVm.TaskName.Value = task.ProfileName;
        // The settings file name is looked up in the global profile list by ProfileId. When no
        // profile matches, FirstOrDefault yields null, the ?. short-circuits, and the name is left
        // null.
        tempTaskDataLogVm.SettingsFileName.Value = MainWindowViewModel.GlobalDmsProfileList.FirstOrDefault(p => p.ProfileId == task.ProfileId)?.SettingsFile.SettingFile;
        TaskList.Add(tempTaskDataLogVm);
    }

    /// <summary>
    /// Set multiple task action list
    /// </summary>
    public override void SetMultipleTaskActionList()
    {
        // Delete is offered for any set of checked rows. Export is added only when at least one
        // checked row is completed: two checked working rows give Delete alone, while one working
        // and one completed row give both.
        MultipleTaskActionList.Clear();
        MultipleTaskActionList.Add(new(DeleteTask, ActionTypeTaskTab.Delete, Properties.Resources.TaskActionDetailUserControl_ListViewItem_Delete, Visibility.Visible, DeleteIconPath));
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
        // Clean badge of distributed settings task history asynchronously
        await PlatformAccess.Instance.ClearTaskStatusDataAsync(TaskStatusData.TaskType.DeviceMasterSettings).ConfigureAwait(true);
    }

    /// <summary>
    /// Get available properties by task type
    /// </summary>
    /// <returns>Properties list</returns>
    public override List<string> GetAvailableProperties()
    {
        // Five columns. Unlike the notification task, this list includes ModifiedDeviceCount and
        // Target.
        return ["TaskName", "TaskStatus", "StartTimeShow", "ModifiedDeviceCount", "Target"];
    }
}
