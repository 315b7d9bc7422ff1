/*
 * Builds one view model per task kind (instant, send device log, send device status, device master
 * settings, manage certificate, send device list and autoconfiguration). Each is given the same
 * service, configuration, device list, snackbar callback and navigation subjects. The subjects let
 * a single subscriber of this class receive page requests from any of the tabs. Each child's badge
 * and error flags are OR-ed into the tab-level badge properties, and those badges are cleared on
 * the shown task when the tab is deselected. Update, load and clear calls are passed on to the
 * children. DisposeIObservable ends this class's subscriptions, then each child's, and finally the
 * base view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.TaskLog;

namespace Bralenix.ViewModels {
  /// <summary>
  /// Every child is created in the constructor and never replaced, so the Value of each child
  /// property can be read directly afterwards.
  /// </summary>
  public class TasksTabViewModel : ViewModel {
    /// <summary>
    /// True while at least one child task view reports that it needs a badge.
    /// </summary>
    public ReactiveProperty<bool> IsShowTaskTabBudge { get; } = new ReactiveProperty<bool>(false);
    public IObservable<bool> UpdateBudgeObservable { get; set; }
    /// <summary>
    /// Kept so DisposeIObservable can end the badge subscription.
    /// </summary>
    private IDisposable UpdateBudgeSubjectSubject { get; }

    /// <summary>
    /// True while at least one child reports an error badge, and forced back to false whenever no
    /// child needs a badge.
    /// </summary>
    public ReactiveProperty<bool> IsErrorBudge { get; } = new ReactiveProperty<bool>();
    public IObservable<bool> UpdateIsErrorBudgeObservable { get; set; }
    private IDisposable UpdateIsErrorBudgeSubject { get; }

    private IDisposable AutoConfigurationShowDiscoveryPageCommandSubject { get; }


    /// <summary>
    /// Within this class, the only emission is Autoconfiguration, sent when the autoconfiguration
    /// view raises its discovery-page command.
    /// </summary>
    public Subject<CreateTaskType> ShowTaskPageSubject = new Subject<CreateTaskType>();
    /// <summary>
    /// This subject and the next are passed to all seven children, so a detail or settings request
    /// from any tab reaches the same subscribers.
    /// </summary>
    public Subject<(TaskViewModel, TaskDataLogViewModel)> ShowTaskDetailPageSubject = new Subject<(TaskViewModel, TaskDataLogViewModel)>();
    public Subject<(TaskViewModel, ActionTypeTaskTab)> ShowTaskSettingsPageSubject = new Subject<(TaskViewModel, ActionTypeTaskTab)>();
    /// <summary>
    /// Passed to every child except the instant task view.
    /// </summary>
    public Subject<(string, bool, CreateTaskType)> UpdateProfileActiveSubject = new Subject<(string, bool, CreateTaskType)>();

    public ReactiveProperty<InstantTaskViewModel> InstantTaskViewModel { get; }
    public ReactiveProperty<SendDeviceLogTaskViewModel> SendLogDeviceViewModel { get; }
    public ReactiveProperty<SendDeviceStatusTaskViewModel> SendDeviceStatusViewModel { get; }
    public ReactiveProperty<DeviceMasterSettingsTaskViewModel> DeviceMasterSettingsViewModel { get; }
    public ReactiveProperty<ManageCertificateTaskViewModel> ManageCertificateViewModel { get; }
    public ReactiveProperty<SendDeviceListTaskViewModel> SendDeviceListViewModel { get; }
    public ReactiveProperty<AutoconfigurationTaskViewModel> AutoconfigurationViewModel { get; }
    private IDisposable IsSelectedSubject { get; }
    public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();
    public ReactiveProperty<object> SelectedItem { get; } = new ReactiveProperty<object>();

    public TasksTabViewModel(MainWindowService service,
      ConfigurationControl configuration, Action<UmbrellaCommand, CreateTaskType, CreateTaskCommonViewModel, TaskLogData> showSnackBar,
      ObservableCollection<DeviceDataVm> allDeviceList) {
      // Unlike the other children, the instant task view is built without
      // UpdateProfileActiveSubject.
      InstantTaskViewModel = new ReactiveProperty<InstantTaskViewModel>(
        new InstantTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject)
      );
      SendLogDeviceViewModel = new ReactiveProperty<SendDeviceLogTaskViewModel>(
        new SendDeviceLogTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject, UpdateProfileActiveSubject)
      );
      SendDeviceStatusViewModel = new ReactiveProperty<SendDeviceStatusTaskViewModel>(
        new SendDeviceStatusTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject, UpdateProfileActiveSubject)
      );
      DeviceMasterSettingsViewModel = new ReactiveProperty<DeviceMasterSettingsTaskViewModel>(
        new DeviceMasterSettingsTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject, UpdateProfileActiveSubject)
      );
      ManageCertificateViewModel = new ReactiveProperty<ManageCertificateTaskViewModel>(
        new ManageCertificateTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject, UpdateProfileActiveSubject)
      );
      SendDeviceListViewModel = new ReactiveProperty<SendDeviceListTaskViewModel>(
        new SendDeviceListTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject, UpdateProfileActiveSubject)
      );
      AutoconfigurationViewModel = new ReactiveProperty<AutoconfigurationTaskViewModel>(
        new AutoconfigurationTaskViewModel(service, configuration, allDeviceList, showSnackBar, ShowTaskDetailPageSubject, ShowTaskSettingsPageSubject, UpdateProfileActiveSubject)
      );
      // Forwards the autoconfiguration discovery command as a request to open the
      // autoconfiguration task page.
      AutoConfigurationShowDiscoveryPageCommandSubject = AutoconfigurationViewModel.Value.ShowDiscoveryPageCommand.Subscribe(_ => {
        ShowTaskPageSubject.OnNext(CreateTaskType.Autoconfiguration);
      });

      // CombineLatest emits nothing until each of the seven sources has produced a value at least
      // once. After that, every change recomputes the OR. For example, if only the certificate
      // view is true, the result is true, and once it turns false with all others false, the
      // result is false.
      UpdateBudgeObservable = Observable.CombineLatest(
          InstantTaskViewModel.Value.IsNeedShowBudge,
          SendLogDeviceViewModel.Value.IsNeedShowBudge,
          SendDeviceListViewModel.Value.IsNeedShowBudge,
          SendDeviceStatusViewModel.Value.IsNeedShowBudge,
          DeviceMasterSettingsViewModel.Value.IsNeedShowBudge,
          ManageCertificateViewModel.Value.IsNeedShowBudge,
          AutoconfigurationViewModel.Value.IsNeedShowBudge,
           (a, b, c, d, e, f, g) => {
             return a || b || c || d || e || f || g;
           });
      UpdateBudgeSubjectSubject = UpdateBudgeObservable.Subscribe(x => {
        IsShowTaskTabBudge.Value = x;
        // Clearing the tab badge also clears the error flag. The flag stays false until one of the
        // error sources emits again, because only the error subscription below sets it back to
        // true.
        if (!x) {
          IsErrorBudge.Value = false;
        }
      });

      // This uses the same seven-way OR as the badge observable, but over the children's error
      // flags.
      UpdateIsErrorBudgeObservable = Observable.CombineLatest(
          InstantTaskViewModel.Value.IsErrorBudge,
          SendLogDeviceViewModel.Value.IsErrorBudge,
          SendDeviceListViewModel.Value.IsErrorBudge,
          SendDeviceStatusViewModel.Value.IsErrorBudge,
          DeviceMasterSettingsViewModel.Value.IsErrorBudge,
          ManageCertificateViewModel.Value.IsErrorBudge,
          AutoconfigurationViewModel.Value.IsErrorBudge,
          (a, b, c, d, e, f, g) => {
            return a || b || c || d || e || f || g;
          });
      UpdateIsErrorBudgeSubject = UpdateIsErrorBudgeObservable.Subscribe(x => {
        IsErrorBudge.Value = x;
      });

      // Runs only when the tab becomes unselected. The inner selection must be a TabItem whose
      // DataContext is a TaskViewModel; any other selected item is ignored. That task's badge,
      // badge data and error flag are all cleared.
      IsSelectedSubject = IsSelected.Where(x => x == false).Subscribe(x => {
        if (SelectedItem.Value != null) {
          if (SelectedItem.Value is TabItem ti && ti.DataContext is TaskViewModel taskViewModel) {
            taskViewModel.IsNeedShowBudge.Value = false;
            taskViewModel.ClearBudge();
            taskViewModel.IsErrorBudge.Value = false;
          }
        }
      });
    }

    /// <summary>
    /// The subscriptions held by this class are ended before the children are torn down, and the
    /// base Dispose runs last. Each subscription may be null, hence the null-conditional calls.
    /// </summary>
    public void DisposeIObservable() {
      UpdateBudgeSubjectSubject?.Dispose();
      UpdateIsErrorBudgeSubject?.Dispose();
      AutoConfigurationShowDiscoveryPageCommandSubject?.Dispose();
      IsSelectedSubject?.Dispose();

      InstantTaskViewModel.Value.DisposeIObservable();
      SendLogDeviceViewModel.Value.DisposeIObservable();
      SendDeviceStatusViewModel.Value.DisposeIObservable();
      DeviceMasterSettingsViewModel.Value.DisposeIObservable();
      ManageCertificateViewModel.Value.DisposeIObservable();
      SendDeviceListViewModel.Value.DisposeIObservable();
      AutoconfigurationViewModel.Value.DisposeIObservable();
      Dispose();
    }

    /// <summary>
    /// The new format is applied to all seven task views.
    /// </summary>
    public void UpdateDateTimeFormat(string formatString) {
      InstantTaskViewModel.Value.UpdateDateTimeFormat(formatString);
      SendLogDeviceViewModel.Value.UpdateDateTimeFormat(formatString);
      SendDeviceListViewModel.Value.UpdateDateTimeFormat(formatString);
      SendDeviceStatusViewModel.Value.UpdateDateTimeFormat(formatString);
      DeviceMasterSettingsViewModel.Value.UpdateDateTimeFormat(formatString);
      ManageCertificateViewModel.Value.UpdateDateTimeFormat(formatString);
      AutoconfigurationViewModel.Value.UpdateDateTimeFormat(formatString);
    }

    /// <summary>
    /// Only the four scheduled kinds are recounted; the instant, device list and autoconfiguration
    /// views are left unchanged.
    /// </summary>
    public void UpdateScheduleTaskTargetNumber() {
      SendLogDeviceViewModel.Value.UpdateTaskTargetNumber();
      SendDeviceStatusViewModel.Value.UpdateTaskTargetNumber();
      DeviceMasterSettingsViewModel.Value.UpdateTaskTargetNumber();
      ManageCertificateViewModel.Value.UpdateTaskTargetNumber();
    }

    /// <summary>
    /// Passes the same device list to the same four scheduled views.
    /// </summary>
    public void UpdateScheduleTaskTargetDevice(List<DeviceDataVm> allDevices) {
      SendLogDeviceViewModel.Value.UpdateTaskTargetDevices(allDevices);
      SendDeviceStatusViewModel.Value.UpdateTaskTargetDevices(allDevices);
      DeviceMasterSettingsViewModel.Value.UpdateTaskTargetDevices(allDevices);
      ManageCertificateViewModel.Value.UpdateTaskTargetDevices(allDevices);
    }

    /// <summary>
    /// The platform is asked to update scheduled tasks only when a send-log or send-status task
    /// that is not completed has no target devices left. The device master settings scenario is
    /// updated on every call.
    /// </summary>
    public void UpdateScheduleTaskNotifyService() {
      if (SendLogDeviceViewModel.Value.TaskList.Where(n => !n.IsCompleted.Value).Where(x => x.TargetDevices.Count == 0).Any() ||
      SendDeviceStatusViewModel.Value.TaskList.Where(n => !n.IsCompleted.Value).Where(x => x.TargetDevices.Count == 0).Any()) {
        PlatformAccess.Instance.UpdateScheduledTask();
      }
      PlatformAccess.Instance.UpdateDeviceMasterSettingsScenario();
    }

    /// <summary>The running tasks, which the instant task tab lists.</summary>
    public ReactiveProperty<ObservableCollection<TaskDataLogViewModel>> WorkingTaskList => InstantTaskViewModel.Value.WorkingTaskList;

    /// <summary>
    /// A new array is built on each read, holding the seven views in a fixed order.
    /// </summary>
    private IEnumerable<TaskViewModel> AllTasks => new TaskViewModel[] {
      InstantTaskViewModel.Value, SendLogDeviceViewModel.Value, SendDeviceStatusViewModel.Value, DeviceMasterSettingsViewModel.Value,
      ManageCertificateViewModel.Value, SendDeviceListViewModel.Value, AutoconfigurationViewModel.Value };

    /// <summary>The tab a task of this kind is listed in: the scheduled kinds have their own, the rest are instant tasks.</summary>
    private TaskViewModel TaskOf(Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType type) {
      // For example, DeviceLog maps to the send-log view, and any type not listed here falls to
      // the instant task view.
      switch (type) {
        case Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.DeviceLog: return SendLogDeviceViewModel.Value;
        case Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.Notification: return SendDeviceStatusViewModel.Value;
        case Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.ExportDeviceList: return SendDeviceListViewModel.Value;
        case Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.DeviceMasterSettings: return DeviceMasterSettingsViewModel.Value;
        case Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.ManageCertificate: return ManageCertificateViewModel.Value;
        case Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.AutoConfiguration: return AutoconfigurationViewModel.Value;
        default: return InstantTaskViewModel.Value;
      }
    }

    /// <summary>
    /// Calls ClearTask on each of the seven views in turn.
    /// </summary>
    public void ClearTask() {
      foreach (var t in AllTasks) t.ClearTask();
    }

    /// <summary>The running instant tasks from the service's scenarios, and the autoconfiguration profiles.</summary>
    public void LoadWorkingTask(List<Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData> scenarios, List<Umbrella.Common.Data.AutoProvisioning.AutoConfigurationProfile> acProfiles,
      List<Umbrella.Common.Data.Azure.ClientConfigureSettings.ClientData> clients, List<DeviceDataVm> devices) {
      // Only scenarios whose main action type counts as instant are passed on. A null client list
      // is replaced with an empty one before the call.
      InstantTaskViewModel.Value.AddTask(scenarios.Where(x => Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.IsInstantTask(x.ActionTypeMainId)).ToList(), devices, clients ?? new List<Umbrella.Common.Data.Azure.ClientConfigureSettings.ClientData>());
      // A null profile list leaves the autoconfiguration view unchanged.
      if (acProfiles != null) AutoconfigurationViewModel.Value.AddTask(acProfiles);
    }

    /// <summary>The task history, each log in the tab of its kind.</summary>
    public void LoadTaskLogData(List<TaskLogData> logs, List<Umbrella.Common.Data.AutoProvisioning.AutoConfigurationProfile> acProfiles) {
      // Logs are grouped by the view they belong to, and each view receives its group in one call
      // together with the profiles. For example, three DeviceLog logs and one log of an unlisted
      // type make two calls: one to the send-log view with three logs and one to the instant view
      // with one log. An empty list makes no calls.
      foreach (var g in logs.GroupBy(x => TaskOf(x.ActionTypeMainId))) g.Key.AddTask(g, acProfiles);
    }
  }
}
