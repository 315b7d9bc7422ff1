/*
 * Reloads the main window's data after platform communication: it reads the default configuration
 * file, fetches profiles, devices, scenarios, task logs, auto-configuration profiles and clients
 * through PlatformAccess, and pushes them into the view models held by drb. Nothing happens unless
 * the callback reports success and a configuration file exists, and the device group list is
 * rebuilt only when the config controller was obtained. A null device, scenario, task log or
 * client list shows the database error dialog and returns without touching later steps. The client
 * tab is refreshed before the dashboard reads its client list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Bralenix.Models.Configurations;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.ViewModels.Dashboard;
using Livet;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// The tuple carries the communication outcome and whether the config controller was
        /// retrieved; being async void, it hands control back to its caller at the first await, so
        /// callers cannot await its completion.
        /// </summary>
        private async void ReloadDataWhenOpening((CallbackResult communicationResult, bool isSucceedGetConfigController) x)
        {
            if (x.communicationResult == CallbackResult.Success)
            {
                (ConfigurationControl configFromPath, bool configExist, _) = new ConfigurationFileLoader()
                    .LoadDefaultConfigurationControl(null, "", drb.Configuration);

                // Both profile lists are fetched before the configuration check and are applied
                // only at the very end.
                var profileList = await PlatformAccess.Instance.GetDeviceMasterSettingsProfileListAsync();
                var profileCertList = await PlatformAccess.Instance.GetManageCertificateProfileListAsync();

                if (configExist)
                {
                    if (x.isSucceedGetConfigController)
                    {
                        List<DeviceData> list = await PlatformAccess.Instance.GetDeviceAsync();
                        if (list == null)
                        {
                            await DbAccessErrorDialogService.ShowErrorAndExit();
                            return;
                        }

                        // LockWriteAndSave runs on a thread-pool thread so the calling thread is
                        // not blocked; the read lock is then held while ExistDeviceList is
                        // enumerated.
                        await Task.Run(DeviceListLock.LockWriteAndSave);
                        using (DeviceListLock.Read())
                        {
                            // Replaces the whole collection with a single "All devices" group
                            // whose members are the MachineId of every existing device.
                            drb.AllDeviceGroupList.Value = new ObservableCollection<AllDeviceGroupVm>()
                            {
                                new AllDeviceGroupVm(Properties.Resources.DeviceGroupsUserControl_ListView_AllDevices,
                                    drb.ExistDeviceList.Select(dev => dev.DeviceDataCopy.MachineId).ToList())
                            };
                        }
                    }

                    // Cleared before the scenarios, logs and clients are fetched and handed to
                    // LoadWorkingTask and LoadTaskLogData.
                    drb.ClearTask();
                    List<DeviceActionScenarioData> scenarioList =
                        await PlatformAccess.Instance.GetDeviceActionScenarioAsync(-1);
                    if (scenarioList == null)
                    {
                        await DbAccessErrorDialogService.ShowErrorAndExit();
                        return;
                    }
                    List<TaskLogData> logList = await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync();

                    if (logList == null)
                    {
                        await DbAccessErrorDialogService.ShowErrorAndExit();
                        return;
                    }

                    List<AutoConfigurationProfile> acProfileList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync();
                    List<ClientData> clientList = await PlatformAccess.Instance.GetClientDataAsync();

                    if (clientList == null)
                    {
                        await DbAccessErrorDialogService.ShowErrorAndExit();
                        return;
                    }

                    // Runs only after all three null checks pass.
                    drb.LoadWorkingTask(scenarioList, acProfileList, clientList);
                    drb.LoadTaskLogData(logList, acProfileList);

                    await drb.UpdateBudge();

                    Bralenix.ViewModels.Dashboard.DashboardTabViewModel.UpdateAcProgressPanel(logList, acProfileList, configFromPath);

                    // True when ConfigurationControlComparer.Compare returns false for the current
                    // and file dashboard sections; in that case RefreshScreenDataAsync gets true
                    // and UpdateDashboardAfterImport is skipped.
                    bool skipDisplayAlreadyLoaded =
                        !ConfigurationControlComparer.Compare(drb.Configuration.SectionDashBoard,
                            configFromPath.SectionDashBoard);

                    await drb.RefreshScreenDataAsync(configFromPath, skipDisplayAlreadyLoaded);

                    if (!skipDisplayAlreadyLoaded)
                    {
                        drb.UpdateDashboardAfterImport(true);
                    }

                    // Must finish before the next two statements, which both read AllClients.
                    await drb.ClientTabViewModel.Value.Update(drb.Configuration, drb.AllAzureDeviceList);

                    drb.DashboardTabViewModel.Value.ClientSummary.Value.ClientMaintenanceInfoViewModel.Value
                        .UpdateData(drb.ClientTabViewModel.Value.AllClients);

                    // Dashboard visibility depends on the configuration and the number of clients
                    // just loaded.
                    drb.DashboardTabViewModel.Value.UpdateVisibility(
                        drb.Configuration,
                        drb.ClientTabViewModel.Value.AllClients.Count);

                    drb.UpdateDeviceMasterSettings(profileList);
                    drb.UpdateManageCertificate(profileCertList);
                }
            }
        }
    }
}
