/*
 * Backs the instant-task tab: it builds the row action buttons, keeps running tasks apart from
 * completed ones, and cancels scenarios on request. The constructor subscribes to two streams and
 * marshals both onto the WPF dispatcher so handlers may touch bound collections. Task-detail
 * results update the Status of matching result rows inside the task that owns the scenario id.
 * Remote-panel results open a browser for the first successful connection. DisposeIObservable must
 * run when the tab goes away so these subscriptions stop firing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using Bralenix.Services;
using Bralenix.Properties;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using System.Collections.ObjectModel;
using System.Windows;
using System.Diagnostics;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Models;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    public sealed class InstantTaskViewModel : TaskViewModel
    {
        public IObservable<(long? id, List<UmbrellaCallbackResult> results)> UpdateTaskDetailObservable { get; set; }

        private IDisposable UpdateTaskDetailSubject { get; }

        public IObservable<List<CloudConnectionResult>> RemotePanelObservable { get; set; }

        private IDisposable RemotePanelSubject { get; }

        public InstantTaskViewModel(MainWindowService service,
            ConfigurationControl configuration,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar,
            Subject<(TaskViewModel task, TaskDataLogViewModel selectedTask)> showTaskDetailSubject,
            Subject<(TaskViewModel task, ActionTypeTaskTab action)> showTaskSettingsSubject)
            : base(service, configuration, allDeviceList, showSnackBar, showTaskDetailSubject, showTaskSettingsSubject, null,
                Resources.TasksTabUserControl_TabItem_Instant, "/Bralenix;component/Resources/Image/InstantTask.png")
        {
            // Extended mode lets the user select several running tasks, which the Stop action then
            // cancels together.
            WorkingTaskListSelectionMode.Value = DataGridSelectionMode.Extended;

            IsInstantTask = true;
            
            SetActionList();
            
            UpdateTaskDetailObservable = DbModule.Current.UpdateTaskDetailSubject;
            // Each message carries a scenario id plus per-device results. When no task has that
            // id, task is null, the null-conditional chain yields null and every result is
            // skipped.
            UpdateTaskDetailSubject = UpdateTaskDetailObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(res =>
            {
                var (id, results) = res;
                var task = TaskList.FirstOrDefault(n => n.ScenarioId == id);
                results.ForEach(r =>
                {
                    // Power-on results are matched by client id, because their rows are keyed that
                    // way. Any other action type is matched by a machine id built from the row's
                    // serial number and model name.
                    var returnResult = task?.ActionTypeMainId.Value == ConfigurationSectionTaskArrangement.InstantTaskType.PowerOn ?
                        task.ResultList.FirstOrDefault(n => n.ClientId.Value == r.ClientId) :
                        task?.ResultList.FirstOrDefault(n => DeviceDataUtil.MakeMachineId(n.SerialNumber.Value, n.ModelName.Value) == r.MachineId);

                    if (returnResult == null)
                        return;

                    // Only the status changes here. The row is found again for each result, so
                    // several results for one device overwrite each other and the last one wins.
                    returnResult.Status.Value = r.Result;
                });
            });

            RemotePanelObservable = DbModule.Current.RemotePanelSubject;
            RemotePanelSubject = RemotePanelObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(res =>
            {
                // Only the first successful connection is opened. An empty list or one with no
                // success does nothing.
                var result = res.FirstOrDefault(x => x.Result == CallbackResult.Success);

                try
                {
                    if (result != null)
                        Process.Start("https://" + result.ExtendedParam);
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.TaskExecutionUnit, e.Message);
                }
            });
        }

        public override void DisposeIObservable()
        {
            // The two subscriptions made in this class are released first, then the inherited
            // ones, and finally the base dispose.
            UpdateTaskDetailSubject?.Dispose();
            RemotePanelSubject?.Dispose();
            UpdateApplicationSettingSubject?.Dispose();
            SelectedWorkingTaskIndexSubject?.Dispose();
            SelectedCompletedTaskIndexSubject?.Dispose();
            CompletedTaskListSubject?.Dispose();

            base.Dispose();
        }

        protected override void SetActionList()
        {
            // Clearing first makes repeated calls rebuild the buttons instead of appending
            // duplicates.
            WorkingActionList.Clear();
            CompletedActionList.Clear();

            WorkingActionList.Add(new ActionButtonViewModel(
                () => ShowDetail(SelectedTask.Value),
                ActionTypeTaskTab.Detail,
                Resources.Common_Action_Details,
                isVisible: Visibility.Visible,
                Source: ShowDetailIconPath));
           
            // StopAll acts on the checked rows of the working list, not only the selected one.
            WorkingActionList.Add(new ActionButtonViewModel(
                StopAll,
                ActionTypeTaskTab.Stop,
                Resources.TaskActionDetailUserControl_ListViewItem_Stop,
                isVisible: Visibility.Visible,
                Source: StopIconPath));

            CompletedActionList.Add(new ActionButtonViewModel(
                () => ShowDetail(SelectedTask.Value),
                ActionTypeTaskTab.Detail,
                Resources.Common_Action_Details,
                isVisible: Visibility.Visible,
                Source: ShowDetailIconPath));

            CompletedActionList.Add(new ActionButtonViewModel(
                DeleteTask,
                ActionTypeTaskTab.Delete,
                Resources.TaskActionDetailUserControl_ListViewItem_Delete,
                isVisible: Visibility.Visible,
                Source: DeleteIconPath));
            
            CompletedActionList.Add(new ActionButtonViewModel(
                ExportLogToFile,
                ActionTypeTaskTab.Export,
                Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile,
                isVisible: Visibility.Visible,
                Source: ExportIconPath));
        }

        public override bool FilterWorkingList(TaskDataLogViewModel task)
        {
            // A task counts as working only while it is not completed, no completed entry shares
            // its scenario id, and it carries instant-task parameters. The completed-list check
            // keeps a task from showing in both lists while its own flag lags behind.
            return !task.IsCompleted.Value &&
                   CompletedTaskList.List.All(n => n.ScenarioId != task.ScenarioId) &&
                   task.ActionParameter.Value.InstantTask != null;
        }

        public override void ShowDetail(TaskDataLogViewModel selectedTaskVm)
        {
            // Interim results are requested before the detail view opens. The scenario id is
            // narrowed to int, and a missing id is sent as -1.
            PlatformAccess.Instance.RequestInstantTaskInterimResults((int)(selectedTaskVm.ScenarioId ?? -1));

            base.ShowDetail(selectedTaskVm);
        }

        public override void AddToTaskList(TaskLogData task, AutoConfigurationProfile profile = null)
        {
            try
            {
                // Id 0 is excluded, so tasks without a real scenario id are never replaced.
                // Example: if a row with scenario 5 exists and task 5 arrives again, the old row
                // is removed and a fresh row is appended at the end.
                var existedTask = TaskList.FirstOrDefault(n => n.ScenarioId != 0 && n.ScenarioId == task.DeviceActionScenarioId);
                if (TaskList.Contains(existedTask))
                {
                    TaskList.Remove(existedTask);
                }

                TaskList.Add(new TaskDataLogViewModel(task, Configuration));
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, leaving the list as it stood at that point.
                Logger.Error(LogCategory.TaskArrangementUnit, $"{e}");
            }
        }

        public override void SetMultipleTaskActionList()
        {
            MultipleTaskActionList.Clear();
            // If even one checked task is completed, the bulk actions become Delete and Export.
            // Otherwise only Stop is offered.
            if (TaskList.Where(n => n.IsChecked.Value).Any(n => n.IsCompleted.Value))
            {
                MultipleTaskActionList.Add(new ActionButtonViewModel(
                    DeleteTask,
                    ActionTypeTaskTab.Delete,
                    Resources.TaskActionDetailUserControl_ListViewItem_Delete,
                    isVisible: Visibility.Visible,
                    Source: DeleteIconPath));

                MultipleTaskActionList.Add(new ActionButtonViewModel(
                    ExportLogToFile,
                    ActionTypeTaskTab.Export,
                    Resources.TaskActionDetailUserControl_ListViewItem_ExportLogToFile,
                    isVisible: Visibility.Visible,
                    Source: ExportIconPath));
            }
            else
            {
                MultipleTaskActionList.Add(new ActionButtonViewModel(
                   StopAll,
                   ActionTypeTaskTab.Stop,
                   Resources.TaskActionDetailUserControl_ListViewItem_Stop,
                   isVisible: Visibility.Visible,
                   Source: StopIconPath));
            }
        }

        public void StopAll()
        {
            var result = MessageUtil.ShowMessage(Application.Current.MainWindow, Resources.Common_Application_Title,
                Resources.Message_Info_StopAllTask, MessageDialogViewModel.MessageType.Warning);
            // A false answer from the warning dialog aborts before anything is cancelled.
            if (false == result)
            {
                return;
            }

            // ToList snapshots the checked rows before any cancel calls are made. Rows that are
            // already completed are skipped.
            WorkingTaskList.Value.Where(x => x.IsChecked.Value).ToList().ForEach(x =>
            {
                if (x.IsCompleted.Value)
                    return;

                PlatformAccess.Instance.CancelScenario(x.ScenarioId);
            });
        }

        public override void StopTask()
        {
            // With no selection, or a selection without a scenario id, nothing is cancelled.
            long? scenarioId = SelectedTask.Value?.ScenarioId;

            if (scenarioId != null)
            {
                PlatformAccess.Instance.CancelScenario(scenarioId);
            }
        }

        public override List<string> GetAvailableProperties()
        {
            // Target is listed here and TaskName is not, the reverse of what the device-log tab
            // exposes.
            return new List<string> { "TaskType", "TaskStatus", "StartTimeShow", "CompleteTimeShow", "Target" };
        }
    }
}
