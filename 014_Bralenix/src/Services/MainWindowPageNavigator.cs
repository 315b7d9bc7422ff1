/*
 * Moves the main window between task pages. For a task, it builds the view model and page,
 * navigates the shared page navigation service to the page, and returns either the view model or
 * an observable from it. Creating a task uses a switch on the task type. Showing details and
 * editing settings use chains of checks on the task. BackToMainPage returns to the main tab page.
 * The callbacks passed in carry changed application, device-master and certificate settings back
 * to the caller. Each view model that takes them has them set before its page is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Models.Filtering;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Timers;
using System.Reactive.Linq;
using Observable = System.Reactive.Linq.Observable;

namespace Bralenix.Services;

/// <summary>
/// Holds only the page navigation service, and every page change here goes through it.
/// </summary>
public class MainWindowPageNavigator : IMainWindowPageNavigator
{
    public MainWindowPageNavigator(Views.Pages.PageNavigations.IPageNavigationService pageNavigationService)
    {
        PageNavigationService = pageNavigationService;
    }

    /// <summary>
    /// Each case builds the view model, wraps it in its page, navigates there and returns the view
    /// model so the caller can follow the new task. Task types that share a case share one view
    /// model class, which receives createTaskType.
    /// </summary>
    public CreateTaskCommonViewModel ShowTaskPageObservable(
        MainWindowService mainWindowService, DeviceFilterList checkedDeviceList,
        ObservableCollection<DeviceDataVm> allDeviceList, CreateTaskType createTaskType,
        Func<ConfigurationControl?, Task> settingChangedAction,
        Action<List<DeviceMasterSettingsProfile?>> dmsSettingChangedAction,
        Action<List<ManageCertificateProfile?>> mcSettingChangedAction,
        ConfigurationControl? config = null,
        List<ClientItemViewModel>? clientList = null)
    {
        switch (createTaskType)
        {
            case CreateTaskType.PasswordSettings:
                {
                    var vm = new PasswordSettingsTaskPageViewModel(PageNavigationService, checkedDeviceList, config);
                    var page = new Views.Pages.PasswordSettingsPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.SendFiles:
                {
                    // Only the send-files, auto-configuration and scheduled-task view models
                    // receive the change callbacks. The send-files one gets them in assignments
                    // after construction, the others in an object initializer.
                    SendFilesTaskPageViewModel vm =
                        new(mainWindowService, PageNavigationService, checkedDeviceList, allDeviceList, config, false);
                    {
                        vm.SettingChangedAction = settingChangedAction;
                        vm.DmsSettingChangedAction = dmsSettingChangedAction;
                        vm.McSettingChangedAction = mcSettingChangedAction;
                    }
                    var page = new Views.Pages.SendFilesPage(PageNavigationService, vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.EditDeviceSettings:
                {
                    var vm = new EditDeviceSettingsPageViewModel(PageNavigationService, checkedDeviceList, config);
                    var page = new Views.Pages.EditDeviceSettingsPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.EditSettingsWithEditor:
                {
                    var vm = new EditSettingsWithEditorPageViewModel(PageNavigationService, checkedDeviceList, config);
                    var page = new Views.Pages.EditSettingsWithEditorPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.BackupDeviceSetting:
                {
                    var vm = new BackupDeviceSettingsPageViewModel(PageNavigationService, checkedDeviceList, config);
                    var page = new Views.Pages.BackupDeviceSettingsPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.FirmwareUpdate:
                {
                    var vm = new FirmwareUpdatePageViewModel(PageNavigationService, checkedDeviceList, config);
                    var page = new Views.Pages.FirmwareUpdatePage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.Autoconfiguration:
                {
                    // The profile argument is null here, whereas ShowTaskSettingsPageObservable
                    // passes a profile it fetched. No certificate callback is set on this view
                    // model.
                    var vm = new AutoConfigurationPageViewModel(mainWindowService, PageNavigationService, checkedDeviceList,
                        allDeviceList, config, null)
                    {
                        SettingChangedAction = settingChangedAction,
                        DmsSettingChangedAction = dmsSettingChangedAction
                    };
                    var page = new Views.Pages.AutoConfigurationPage(PageNavigationService, vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.SendDeviceLog:
            case CreateTaskType.SendDeviceStatus:
            case CreateTaskType.DeviceMasterSettings:
            case CreateTaskType.ManageCertificate:
                {
                    // Device log, device status, device-master and certificate tasks all use the
                    // scheduled-task page, and the view model receives the task type to keep them
                    // apart.
                    var vm = new ScheduledTaskViewModel(
                        mainWindowService,
                        PageNavigationService,
                        checkedDeviceList,
                        allDeviceList,
                        config,
                        createTaskType)
                    {
                        SettingChangedAction = settingChangedAction,
                        DmsSettingChangedAction = dmsSettingChangedAction,
                        McSettingChangedAction = mcSettingChangedAction
                    };
                    var page = new Views.Pages.ScheduledTaskPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.ResetNetworkSettings:
                {
                    var vm = new ResetNetworkSettingsPageViewModel(
                        PageNavigationService,
                        checkedDeviceList,
                        config);
                    var page = new Views.Pages.ResetNetworkSettingsPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.RebootDevice:
                {
                    var vm = new RebootDevicePageViewModel(
                        PageNavigationService,
                        checkedDeviceList,
                        config);
                    var page = new Views.Pages.RebootDevicePage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.RemotePanel:
                {
                    var vm = new RemotePanelPageViewModel(
                        PageNavigationService,
                        checkedDeviceList,
                        config);
                    var page = new Views.Pages.RemotePanelPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.ManageSolutions:
                {
                    var vm = new ManageSolutionsPageViewModel(
                        PageNavigationService,
                        checkedDeviceList,
                        config);
                    var page = new Views.Pages.ManageSolutionsPage(
                        PageNavigationService,
                        vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            case CreateTaskType.RequestToDiscover:
            case CreateTaskType.UpdateSasKey:
            case CreateTaskType.ChangeSettingLockPassword:
                {
                    // Client tasks use clientList instead of the checked devices. clientList is
                    // still null when the caller omitted it.
                    var vm = new ViewModels.Azure.ClientTaskPageViewModel(createTaskType, PageNavigationService, clientList, config);
                    var page = new Views.Pages.ClientTaskPage(vm);
                    PageNavigationService.NavigateTo(page);
                    return vm;
                }
            default:
                // Any other task type gets a send-files view model with no navigation, so the
                // current page stays shown.
                return new SendFilesTaskPageViewModel(mainWindowService, PageNavigationService, checkedDeviceList, allDeviceList, config, false);
        }
    }

    /// <summary>
    /// Chooses the detail page by checking the task in a fixed order: instant task first, then
    /// device-master settings, then certificate management. A task that matches none of these gets
    /// the auto-configuration detail page. Each branch returns the chosen view model's
    /// ResultObservable.
    /// </summary>
    public IObservable<bool> ShowDetailPageObservable(
        TaskViewModel taskVm,
        CreateTaskCommonViewModel subVm,
        TaskDataLogViewModel? selectedTaskVm,
        Action<CreateTaskType, DeviceFilterList, List<ClientItemViewModel>?> addTask = null,
        bool isClientMode = false)
    {
        {
            // Checked first, so an instant task gets an instant or client detail page even if one
            // of the later flags is also set.
            if (taskVm.IsInstantTask)
            {
                using var vm = new InstantTaskDetailViewModel(PageNavigationService, taskVm, subVm, selectedTaskVm, addTask, isClientMode);
                if (vm.ClientTaskPageSubVm.Value != null)
                {
                    var page = new Views.Pages.ClientTaskDetailPage(vm);
                    PageNavigationService.NavigateTo(page);
                }
                else
                {
                    var page = new Views.Pages.InstantTaskDetailPage(PageNavigationService, vm);
                    PageNavigationService.NavigateTo(page);
                }
                return vm.ResultObservable;
            }

            if (taskVm.IsDeviceMasterSettings)
            {
                using var vm = new DeviceMasterSettingsDetailViewModel(PageNavigationService, taskVm, selectedTaskVm);
                var page = new Views.Pages.DeviceMasterSettingsDetailPage(PageNavigationService, vm);
                PageNavigationService.NavigateTo(page);
                vm.DisposeIObservable();
                return vm.ResultObservable;
            }
            if (taskVm.IsManageCertificate)
            {
                using var vm = new ManageCertificateDetailViewModel(PageNavigationService, taskVm, selectedTaskVm);
                var page = new Views.Pages.ManageCertificateDetailPage(PageNavigationService, vm);
                PageNavigationService.NavigateTo(page);
                vm.DisposeIObservable();
                return vm.ResultObservable;
            }

            // Fallback for every task not matched above. It is given the selected task entry and
            // the sub view model, not taskVm.
            using var vm2 = new AutoconfigurationDetailViewModel(PageNavigationService, selectedTaskVm, subVm);
            var page2 = new Views.Pages.AutoconfigurationDetailPage(PageNavigationService, vm2);
            PageNavigationService.NavigateTo(page2);
            return vm2.ResultObservable;
        }
    }

    /// <summary>
    /// Opens the settings of an existing task along one of three paths chosen by the task's runtime
    /// type. A device-list task edits application settings in a dialog. An auto-configuration task
    /// reloads its profile and opens the auto-configuration page. Every other task opens the
    /// generic task settings page. The first path finishes only after the dialog closes and, if
    /// accepted, the callbacks have run. The others finish once their page has been navigated to.
    /// </summary>
    public async Task<IObservable<bool>> ShowTaskSettingsPageObservable(MainWindowService service, ObservableCollection<DeviceDataVm> allDeviceList,
        Func<ConfigurationControl?, Task> settingChangedAction,
        Action<List<DeviceMasterSettingsProfile?>> dmsSettingChangedAction,
        Action<List<ManageCertificateProfile?>> mcSettingChangedAction,
        ConfigurationControl? config,
        TaskViewModel taskVm,
        ActionTypeTaskTab actionType)
    {
        if (taskVm is SendDeviceListTaskViewModel)
        {
            // The dialog works on DeepCopyHelper.DeepCopy(config) and on the global device-master
            // and certificate profile lists. The returned tuple holds the accept flag in Item1,
            // then the new config, device-master list and certificate list in Item2 to Item4.
            var result = service.ShowApplicationSettings(
                Models.DeepCopyHelper.DeepCopy(config),
                MainWindowViewModel.GlobalDmsProfileList,
                MainWindowViewModel.GlobalMcProfileList,
                ApplicationSettingType.SendDeviceList, allDeviceList, false);
            if (result.Item1)
            {
                var closeSubj = new Subject<bool>();
                var isDone = false;
                // The waiting dialog is started without being awaited, so it is shown on the
                // dispatcher while the settings are applied. It is not shown once they are done.
                _ = Task.Run(() => Application.Current.Dispatcher.Invoke(() => { if (!isDone) service.ShowWaitingDialog(closeSubj, true); }));

                // The callbacks run in order: the awaited application-settings change first, then
                // the device-master and certificate lists. ConfigureAwait(true) resumes on the
                // calling context before the synchronous callbacks run.
                await settingChangedAction(result.Item2).ConfigureAwait(true);
                dmsSettingChangedAction(result.Item3);
                mcSettingChangedAction(result.Item4);

                // isDone is set before closeSubj fires. A waiting dialog the dispatcher has not
                // yet started is therefore skipped, and one already shown receives the OnNext.
                isDone = true;
                closeSubj.OnNext(true);
            }
            // Observable.Return yields the accept flag once and completes, whether the dialog was
            // accepted or not.
            return Observable.Return(result.Item1);
        }
        if (taskVm is AutoconfigurationTaskViewModel)
        {
            // The profile list is fetched on the thread pool for the task's ProfileId. A missing
            // selected task sends a null id, and FirstOrDefault gives null when nothing comes
            // back.
            var profile =
                (await Task.Run(async () => await Umbrella.Common.ApplicationCommunication.PlatformAccess.PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(new() { taskVm.SelectedTask.Value?.ProfileId })
                        .ConfigureAwait(true))
                    .ConfigureAwait(true)).FirstOrDefault();
            using DeviceFilterList allDeviceListFilter = new(new List<DeviceDataVm>(), null);
            // The filter list is built empty, so this page opens with no checked devices, while
            // allDeviceList still supplies every device.
            using var vm = new AutoConfigurationPageViewModel(service, PageNavigationService, allDeviceListFilter, allDeviceList, config, profile)
            {
                SettingChangedAction = settingChangedAction,
                DmsSettingChangedAction = dmsSettingChangedAction
            };
            var page = new Views.Pages.AutoConfigurationPage(PageNavigationService, vm);
            PageNavigationService.NavigateTo(page);
            return vm.ResultObservable;
        }

        // Every other task type ends here. This view model takes all three callbacks and the tab's
        // action type in its constructor.
        using var vm2 = new TaskSettingViewModel(service, allDeviceList, PageNavigationService, settingChangedAction, dmsSettingChangedAction, mcSettingChangedAction, config, taskVm, actionType);
        var page2 = new Views.Pages.TaskSettingPage(PageNavigationService, vm2);
        PageNavigationService.NavigateTo(page2);
        vm2.DisposeIObservable();
        return vm2.ResultObservable;
    }

    public void BackToMainPage()
    {
        // Navigates to the page held by MainTabPage.Current instead of creating a new page.
        PageNavigationService.NavigateTo(Views.Pages.MainTabPage.Current);
    }

    public Views.Pages.PageNavigations.IPageNavigationService PageNavigationService { get; }
}
