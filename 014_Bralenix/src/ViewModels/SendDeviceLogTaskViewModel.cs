/*
 * Backs the device-log sending tab. It builds the row actions for profile-based tasks and keeps
 * each running task's target devices in step with device profile membership. It also forwards
 * profile activation changes and test-mail requests to the platform. Task rows are named after
 * their profile, with test-email runs marked in the name. The Send Mail button shows only when the
 * selected task's profile outputs email.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Services;
using Bralenix.Properties;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Log;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Bralenix.Models;
using Bralenix.ViewModels.ContentVMs;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;

namespace Bralenix.ViewModels
{
    public sealed class SendDeviceLogTaskViewModel : TaskViewModel
    {
        public SendDeviceLogTaskViewModel(MainWindowService service,
            ConfigurationControl configuration,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar,
            Subject<(TaskViewModel task, TaskDataLogViewModel selectedTask)> showTaskDetailSubject,
            Subject<(TaskViewModel task, ActionTypeTaskTab action)> showTaskSettingsSubject,
            Subject<(string profileId, bool isProfileActive, CreateTaskType type)> updateProfileActiveSubject)
            : base(service, configuration, allDeviceList, showSnackBar, showTaskDetailSubject,
                showTaskSettingsSubject, updateProfileActiveSubject,
                Resources.TasksTabUserControl_TabItem_Log, "/Bralenix;component/Resources/Image/DeviceLog.png")
        {
            // The base constructor receives no action list, so the buttons are built here once the
            // configuration is available.
            SetActionList();
        }

        /// <summary>
        /// Set action buttons
        /// </summary>
        protected override void SetActionList()
        {
            WorkingActionList.Clear();
            CompletedActionList.Clear();
            // Visibility is worked out once, when the buttons are built, from whichever working
            // task is selected at that moment. A later change of selection does not update it
            // unless this method runs again.
            var emailVisible = SendTestMailButtonVisible(Configuration);

            WorkingActionList.Add(new ActionButtonViewModel(
                ShowTaskSettings,
                ActionTypeTaskTab.Setting,
                Resources.TaskActionDetailUserControl_ListViewItem_Setting,
                isVisible: Visibility.Visible,
                Source: TaskSettingIconPath));

            WorkingActionList.Add(new ActionButtonViewModel(
                SendTestMail,
                ActionTypeTaskTab.SendMail,
                Resources.TaskActionDetailUserControl_ListViewItem_SendMail,
                isVisible: emailVisible,
                Source: SendMailSettingIconPath));
            
            WorkingActionList.Add(new ActionButtonViewModel(
                StopTask,
                ActionTypeTaskTab.Deactivate,
                Resources.TaskActionDetailUserControl_ListViewItem_Deactive,
                isVisible: Visibility.Visible,
                Source: DeactivateIconPath));
            
            // Activate starts collapsed while Deactivate is visible, so a new row begins as if its
            // task were active.
            WorkingActionList.Add(new ActionButtonViewModel(
                RunTask,
                ActionTypeTaskTab.Activate,
                Resources.TaskActionDetailUserControl_ListViewItem_Active,
                isVisible: Visibility.Collapsed,
                Source: ActivateIconPath));
           
            
            CompletedActionList.Add(new ActionButtonViewModel(
                OpenApplicationLog,
                ActionTypeTaskTab.OpenLog,
                Resources.TaskActionDetailUserControl_ListViewItem_OpenLog,
                isVisible: Visibility.Visible,
                Source: OpenApplicationLogIconPath));
            
            CompletedActionList.Add(new ActionButtonViewModel(
                DeleteTask,
                ActionTypeTaskTab.Delete,
                Resources.TaskActionDetailUserControl_ListViewItem_Delete,
                isVisible: Visibility.Visible,
                Source: DeleteIconPath));
        }
        
        private Visibility SendTestMailButtonVisible(ConfigurationControl configuration)
        {
            // Returns Collapsed when there is no list or no selection (index -1), when no
            // device-log profile matches the row's profile id, or when that profile has email
            // output off.
            if (WorkingTaskList is null || SelectedWorkingTaskIndex.Value == -1)
                return Visibility.Collapsed;

            var selectedTaskProfileId = WorkingTaskList.Value[SelectedWorkingTaskIndex.Value].ProfileId;

            var deviceLogProfile = configuration.SectionDeviceLogProfile
                    .FirstOrDefault(x => x.Id == selectedTaskProfileId);

            if (deviceLogProfile != null)
            {
                if (!deviceLogProfile.OutputEmail)
                {
                    return Visibility.Collapsed;
                }
                
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public override void UpdateProfileActive()
        {
            // Sends the profile id, whether the selected task is currently Active, and this tab's
            // task type. Subscribers receive the task's current state, not a toggled one.
            UpdateProfileActiveSubject.OnNext((SelectedTask.Value.ProfileId, SelectedTask.Value.TaskStatus.Value == Bralenix.ViewModels.ContentVMs.TaskStatus.Active, CreateTaskType.SendDeviceLog));
        }

        public override void UpdateTaskTargetDevices(IEnumerable<DeviceDataVm> allDevices)
        {
            // Completed tasks keep their recorded targets; only running ones are rebuilt. Example:
            // if devices A and B list profile P and C does not, a running task for P ends with
            // targets A and B only.
            TaskList
                .Where(n => !n.IsCompleted.Value).ToList()
                .ForEach(task =>
                {
                    // Clearing before re-adding drops devices that have left the profile and
                    // avoids duplicates.
                    task.TargetDevices.Clear();
                    allDevices
                        .Where(dev => dev.DeviceLogProfiles.Contains(task.ProfileId)).ToList()
                        .ForEach(dev =>
                        {
                            task.TargetDevices.Add(dev);
                        });
                });
        }

        protected override async void SendTestMail()
        {
            (bool result, string deviceLogId) = ShowSendTestMailDialog();
            // A cancelled dialog returns without notifying the user or calling the platform.
            if (!result)
            {
                return;
            }
            
            // send test mail, progress now
            ShowSnackBar(null, CreateTaskType.SendTestMailStart, null, null);

            // The profile id comes from the currently selected working row.
            var deviceLogProfileId = WorkingTaskList.Value[SelectedWorkingTaskIndex.Value].ProfileId;

            // ConfigureAwait(true) resumes on the UI context, because this is an async void
            // handler running on the dispatcher.
            await PlatformAccess.Instance.DeviceLogTestAsync(deviceLogProfileId, deviceLogId).ConfigureAwait(true);
        }
        
        public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
        {
            var taskViewModel = new TaskDataLogViewModel(task, Configuration);

            // Test-email runs get " [Test Email]" after the profile name, so they can be told
            // apart from regular runs of the same profile.
            taskViewModel.TaskName.Value = task.ActionTypeSubId == (int) DeviceLogTaskType.TestEmail ? task.ProfileName + " [Test Email]" : task.ProfileName;
            taskViewModel.ScenarioId = task.DeviceActionScenarioId;
            // Rows are appended without checking for an existing row with the same scenario id.
            TaskList.Add(taskViewModel);
        }

        public override async void ClearBudge()
        {
            // Asks the platform to clear stored task-status data for the send-device-log task type
            // only.
            await PlatformAccess.Instance.ClearTaskStatusDataAsync(TaskStatusData.TaskType.SendDeviceLog).ConfigureAwait(true);
        }

        public override List<string> GetAvailableProperties()
        {
            return new List<string> { "TaskName", "TaskStatus", "StartTimeShow", "Target" };
        }
    }
}
