/*
 * Async handlers of the main window view model that forward user actions to the PlatformAccess
 * singleton and refresh view state from the results. Discovery and device-adding calls treat a
 * return of -1 as a background-service failure and show an error dialog; any other value shows a
 * snackbar for the matching task type. Toggling a profile's Active flag edits either a
 * configuration section, an in-memory list or a freshly fetched platform list, then either pushes
 * the settings or saves the configuration file. Every await uses ConfigureAwait(true), so
 * continuations that touch view model properties and open dialogs resume on the captured context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions; it fires the
        /// dashboard's progress update from the autoconfiguration view model.
        /// </summary>
        private async void UpdateAutoConfigProgress()
        {
            await DashboardTabViewModel.Value.AutoConfigProgress.Value
                .UpdateAsync(TasksTabViewModel.AutoconfigurationViewModel.Value).ConfigureAwait(true);
        }

        private async void AddTaskOfType(CreateTaskType type)
        {
            await AddTask(type, null, null, false).ConfigureAwait(true);
        }

        private async void ShowTaskDetail((TaskViewModel task, TaskDataLogViewModel log) x)
        {
            await ShowTaskDetailPage(x.task, x.log).ConfigureAwait(true);
        }

        private async Task SubscribeDiscovery()
        {
            // Runs when the device tab is selected, or when the dashboard is selected while
            // _startUpFlag is set. Example: device tab off, dashboard on, _startUpFlag false, so
            // it returns without searching.
            if (!DeviceTabSelected.Value && (!DashboardTabViewModel.Value.IsSelected.Value || !_startUpFlag))
                return;
            IsSearching.Value = true;
            // The error dialog comes from a new MainWindowService but is owned by the existing
            // service's target window.
            if (await PlatformAccess.Instance.DiscoverAsync().ConfigureAwait(true) == -1)
                new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                    _mainWindowService.TargetWindow);
            else
                ShowSnackBar(null, CreateTaskType.Discovery);
        }

        private async Task SubscribeAddDevice()
        {
            if (!DeviceTabSelected.Value)
                return;
            // Azure is offered only when at least one Azure profile is active. Cancelling returns
            // before IsSearching is set.
            var (result, address, usb, azure, model) = _mainWindowService.ShowAddDeviceDialog(IsMasterMode.Value,
                Configuration.SectionAzureProfile.Any(p => p.Active));
            if (!result)
                return;
            IsSearching.Value = true;
            // USB wins over Azure, and Azure wins over the address and model path, so only one add
            // call is made.
            if (usb)
            {
                if (await PlatformAccess.Instance.AddDeviceUsbAsync().ConfigureAwait(true) == -1)
                {
                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                        _mainWindowService.TargetWindow);
                    // Returning here skips the snackbar, so no task notice appears after a
                    // failure.
                    return;
                }
            }
            else if (azure)
            {
                if (await PlatformAccess.Instance.AddDeviceAzureAsync().ConfigureAwait(true) == -1)
                {
                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                        _mainWindowService.TargetWindow);
                    return;
                }
            }
            else
            {
                if (await PlatformAccess.Instance.AddDeviceAsync(address, model).ConfigureAwait(true) == -1)
                {
                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                        _mainWindowService.TargetWindow);
                    return;
                }
            }
            // タスク追加
            ShowSnackBar(null, CreateTaskType.AddDevice);
        }

        /// <summary>
        /// Each type is tested in turn. The DeviceMasterSettings, ManageCertificate and
        /// Autoconfiguration branches return early and never reach the file save at the end. Log,
        /// status, list and any other type fall through to it, even when no profile name matched.
        /// </summary>
        private async void SetTaskProfileActive((string name, bool active, CreateTaskType type) x)
        {
            if (x.type == CreateTaskType.SendDeviceLog)
            {
                var logProfile = Configuration.SectionDeviceLogProfile.FirstOrDefault(p => p.Name == x.name);
                if (logProfile != null)
                    logProfile.Active = x.active;
            }

            if (x.type == CreateTaskType.SendDeviceStatus)
            {
                var statusProfile = Configuration.SectionDeviceStatusProfile.FirstOrDefault(p => p.Name == x.name);
                if (statusProfile != null)
                    statusProfile.Active = x.active;
            }

            if (x.type == CreateTaskType.DeviceMasterSettings)
            {
                var dmsProfile = DmsProfileList.FirstOrDefault(p => p.Name == x.name);
                if (dmsProfile != null)
                    dmsProfile.Active = x.active;
                // The settings update runs even when no profile with that name was found.
                await UpdateDmsSettings().ConfigureAwait(true);
                return;
            }

            if (x.type == CreateTaskType.ManageCertificate)
            {
                var mcProfile = McProfileList.FirstOrDefault(p => p.Name == x.name);
                if (mcProfile != null)
                    mcProfile.Active = x.active;
                await UpdateMcSettings().ConfigureAwait(true);
                return;
            }

            if (x.type == CreateTaskType.SendDeviceList)
            {
                var listProfile = Configuration.SectionDeviceListProfile.FirstOrDefault(p => p.Name == x.name);
                if (listProfile != null)
                    listProfile.Active = x.active;
            }

            if (x.type == CreateTaskType.Autoconfiguration)
            {
                // The profile is looked up in a list fetched fresh from the platform, not in
                // Configuration, and is sent back alone in a one-element list.
                var list = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(null).ConfigureAwait(true);
                var autoProfile = list.FirstOrDefault(p => p.Name == x.name);
                // An unknown name leaves without saving or refreshing anything.
                if (autoProfile == null)
                    return;
                autoProfile.Active = x.active;
                if (!await PlatformAccess.Instance
                        .AddAutoConfigurationProfileAsync(new List<AutoConfigurationProfile> { autoProfile })
                        .ConfigureAwait(true))
                {
                    // Marshals the dialog through the application dispatcher and owns it by the
                    // application's main window.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService,
                            Application.Current.MainWindow)));
                }
                else
                {
                    // On success the refresh reuses the list fetched above, which already carries
                    // the changed Active flag.
                    PlatformAccess.Instance.UpdateAutoConfigurationProfile(false);
                    UpdateAutoconfigurationList(list);
                }
                return;
            }

            new ConfigurationFileSaver().SaveDefaultConfigurationControl(Configuration, "", true);
        }

        private async void UpdateSmartGroups(ObservableCollection<SmartGroupVm> x)
        {
            // Smart groups are written to the configuration before the startup check, so this
            // happens at startup too.
            SetSectionSmartGroupToConfigFile(x);
            if (_startUpFlag)
                return; // 起動時にキャンセル
            var list = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(null).ConfigureAwait(true);
            UpdateAutoconfigurationList(list);
            // The null-conditional skips the dashboard refresh when its view model is not set.
            DashboardTabViewModel.Value?.UpdateDashboard(x, ExistDeviceList, Configuration);
        }
    }
}
