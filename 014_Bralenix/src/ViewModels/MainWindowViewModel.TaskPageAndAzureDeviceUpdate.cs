/*
 * Opens task pages and then refreshes the main window, and runs device-table updates that finish
 * when a DbModule subject emits. The task flows open a page through MainWindowPageNavigator and
 * wait for its first emission. They then refresh the autoconfiguration list, the dashboard
 * progress panel and the action buttons for the kind of task. Each update helper issues a
 * PlatformAccess request and then awaits the first value from the matching DbModule.Current
 * subject, so that value is what marks the request as done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.ViewModels.Dashboard;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;


using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.TaskLog;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        #region Commands, Properties

        /// <summary>
        /// Shows the detail page for a selected task log, preferring a freshly loaded copy of the
        /// log when the task has an id.
        /// </summary>
        private async Task OnSelectionChangedAsync(TaskDataLogViewModel selectedTaskVm, TaskViewModel vm)
        {
            if (selectedTaskVm.TaskId != null)
            {
                var logList = (await PlatformAccess.Instance.GetTaskLogAsync(new List<long>() { selectedTaskVm.TaskId.Value }).ConfigureAwait(true)) ?? new List<TaskLogData>();
                // Only the first returned log is used; with no id or an empty result, the view
                // model passed in is kept.
                selectedTaskVm = logList.Any() ? new TaskDataLogViewModel(logList.First(), Configuration) : selectedTaskVm;
            }
            var subPageVm = GetSubPageVm(vm, selectedTaskVm);
            // The last argument is true only when the Azure connect mode is Cloud1018.
            await MainWindowPageNavigator.ShowDetailPageObservable(vm, subPageVm, selectedTaskVm, OnSubmitDetailPage, Configuration.SectionAzureConnect.Mode == ModeFilter.Cloud1018).FirstAsync();
            // Autoconfiguration tasks reload their data after the page closes. A null task log
            // list counts as a database failure, which shows the error and exits before any
            // refresh.
            if (vm is AutoconfigurationTaskViewModel)
            {
                var taskLogList = await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync().ConfigureAwait(true);
                if (taskLogList == null)
                {
                    await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                    return;
                }
                var acList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync().ConfigureAwait(true);

                UpdateAutoconfigurationList(acList);
                Bralenix.ViewModels.Dashboard.DashboardTabViewModel.UpdateAcProgressPanel(taskLogList, acList, Configuration);
            }
        }

        private async Task ChangeActionAndShowListAsync(TaskViewModel vm, ActionTypeTaskTab actionType)
        {
            // The outer await yields the observable and the inner one takes its first boolean.
            // False means the settings were not submitted, so nothing is refreshed.
            if (await (await MainWindowPageNavigator.ShowTaskSettingsPageObservable(_mainWindowService,
                    ExistDeviceList,
                    UpdateApplicationSettingAsync,
                    UpdateDeviceMasterSettings,
                    UpdateManageCertificate,
                    Configuration,
                    vm,
                    actionType).ConfigureAwait(true)).FirstAsync())
            {
                if (vm is AutoconfigurationTaskViewModel)
                {
                    // The profile list is fetched before the null log check, but nothing is
                    // refreshed if the log list is null.
                    var acList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync().ConfigureAwait(true);
                    var taskLogList = await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync().ConfigureAwait(true);

                    if (taskLogList == null)
                    {
                        await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                        return;
                    }

                    UpdateAutoconfigurationList(acList);
                    Bralenix.ViewModels.Dashboard.DashboardTabViewModel.UpdateAcProgressPanel(taskLogList, acList, Configuration);
                }
                // One button refresh is chosen per task type. Any type that is not
                // DeviceMasterSettings, ManageCertificate or InstantTaskViewModel gets the
                // scheduled-task refresh.
                if (vm is DeviceMasterSettingsTaskViewModel)
                {
                    UpdateDmsTaskActionButton();
                }
                else if (vm is ManageCertificateTaskViewModel)
                {
                    UpdateManageCertificateTaskActionButton();
                }
                else if (!(vm is InstantTaskViewModel))
                {
                    UpdateScheduledTaskActionButton();
                }
            }
        }

        /// <summary>
        /// Sends a register status for the given devices and returns an overall result together
        /// with the devices whose send succeeded. An empty list returns Succeed at once without
        /// contacting the platform.
        /// </summary>
        private async Task<ValueTuple<UpdateAzureDeviceResult, List<DeviceDataVm>>> AzureUpdateProcessDeviceListAsync(List<DeviceDataVm> deviceDataVmList, RegisterStatus registerStatus)
        {
            if (!deviceDataVmList.Any())
            {
                return new ValueTuple<UpdateAzureDeviceResult, List<DeviceDataVm>>(UpdateAzureDeviceResult.Succeed, deviceDataVmList);
            }

            // Every device must have a MachineId, because `.Value` throws on null.
            PlatformAccess.Instance.UpdateTableDeviceProgress(
                deviceDataVmList.Select(d => d.MachineId.Value).ToList(),
                registerStatus);
            var setResult = await DbModule.Current.UpdateTableDeviceProgressSubject.FirstAsync();
            // Returns Failed with an empty list when no send succeeded, and also when the result
            // dictionary is empty.
            if (setResult.All(r => !r.Value.sendResult))
            {
                return new ValueTuple<UpdateAzureDeviceResult, List<DeviceDataVm>>(UpdateAzureDeviceResult.Failed, new List<DeviceDataVm>());
            }
            var succeedDeviceList = new List<DeviceDataVm>();
            deviceDataVmList.ForEach(d =>
                {
                // Each device's MachineId must be a key in the result, or the indexer throws. The
                // status is stored on every device, even on a failed send.
                var result = setResult[d.MachineId.Value];
                d.UpdateStatus = result.status;
                if (result.sendResult) succeedDeviceList.Add(d);
                }
            );

            // For example, 3 devices with 2 successful sends give PartiallyFailed along with those
            // 2 devices.
            return new ValueTuple<UpdateAzureDeviceResult, List<DeviceDataVm>>(
                succeedDeviceList.Count == deviceDataVmList.Count
                    ? UpdateAzureDeviceResult.Succeed
                    : UpdateAzureDeviceResult.PartiallyFailed,
                succeedDeviceList);
        }

        /// <summary>
        /// Starts the client-setting table update and waits for its finished signal.
        /// </summary>
        private static async Task UpdateTableClientSettingAsync()
        {
            PlatformAccess.Instance.UpdateTableClientSetting();
            await DbModule.Current.UpdateTableClientHasBeenFinishedSubject.FirstAsync();
        }

        /// <summary>
        /// Runs in sequence: the image update is requested only after the registration result has
        /// arrived. Both emitted results are discarded.
        /// </summary>
        private static async Task UpdateAzureDeviceRegistrationAndImageAsync(
            ConfigurationSectionAzureProfile profile,
            ConfigurationSectionProxy proxy,
            List<string> devIds,
            List<string> modelNameList)
        {
            PlatformAccess.Instance.UpdateTableDeviceRegistration(
                profile,
                proxy,
                devIds);
            await DbModule.Current.UpdateTableDeviceRegistrationResultSubject.FirstAsync();

            PlatformAccess.Instance.UpdateTableDeviceImage(
                profile,
                proxy,
                modelNameList);
            await DbModule.Current.UpdateTableDeviceImageResultSubject.FirstAsync();
        }
        #endregion Commands, Properties
    }
}
