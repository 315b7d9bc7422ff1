/*
 * Refreshes a list of devices, stores the results in the local database and returns the stored
 * rows for the devices that were refreshed. The entry method picks one of two paths from the
 * configured Azure connect mode. Both paths refresh local devices through Refresh, drop LabelMedia
 * models when that product is not supported, and record print volume. Both then ask the
 * LightSolution scenario to check devices whose solution switch changed or whose activated
 * functions were not updated, merge firmware update info, save the devices and update supply URLs.
 * The client path also brackets the work with Azure start and end times and uploads the devices,
 * while the master path can also refresh Azure and WakeUp devices.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BackgroundService.DeviceActionScenario.LightSolution;
using Umbrella.BackgroundService.DeviceActionScenario.Sub.SupplyUrl;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.DataService.AzureProfileStatusManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.PrintVolumeDataManager;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.BusinessLogic.LoadFirmware;
using log = Umbrella.Common.Log.Logger;

namespace Umbrella.BackgroundService.DeviceActionScenario.Discovery
{
    /// <summary>
    /// Refresh Scenario DeviceAction
    /// </summary>
    internal class RefreshScenario
    {
        /// <summary>
        /// Refresh device workflow
        /// </summary>
        /// <param name="config">config</param>
        /// <param name="devList">devList</param>
        /// <param name="dbPath">dbPath</param>
        /// <param name="cancelToken">operation canceled</param>
        /// <param name="target">target: wire/wireless</param>
        /// <returns>refreshed devices</returns>
        public async Task<List<DeviceData>> RefreshScenarioAsync(ConfigurationControl config, List<DeviceData> devList, string dbPath, CancellationToken cancelToken = default, CommunicationTarget target = CommunicationTarget.Both)
        {
            // The stopwatch spans both paths, so the logged execution time covers the whole
            // refresh, including database writes.
            var sw = new Stopwatch();
            sw.Start();
            List<DeviceData> result = null;
            //Change the mode to Client: Update refresh for Device that registered with LS server
            if (config.SectionAzureConnect.Mode == ModeFilter.Master)
            {
                // The mode value Master selects the client-mode refresh; every other mode value,
                // None included, goes to the master-mode refresh.
                result = await RefreshClientModeAsync(config, devList, dbPath, cancelToken, target);
            }
            else
            {
                //Change the mode to Master: Update refresh for Local device and Device that registered with LS server
                result = await RefreshMasterModeAsync(config, devList, dbPath, cancelToken, target);
            }
            sw.Stop();
            log.Debug(LogCategory.DeviceAction, $"End (Execution time:{sw.Elapsed})");
            return result;
        }

        /// <summary>
        /// Filter devices follow target type
        /// </summary>
        /// <param name="devList">list device</param>
        /// <param name="target">target</param>
        /// <returns>device list</returns>
        private static List<DeviceData> FilterDevicesByCommunicationTarget(List<DeviceData> devList, CommunicationTarget target)
        {
            // Network and Usb keep only devices with the matching communication type, and Both
            // keeps every device. Any other target value yields an empty list, so nothing is
            // refreshed locally for it.
            switch (target)
            {
                case CommunicationTarget.Network:
                    return devList.Where(x => x.CommunicationType == CommunicationType.Network).ToList();
                case CommunicationTarget.Usb:
                    return devList.Where(x => x.CommunicationType == CommunicationType.Usb).ToList();
                case CommunicationTarget.Both:
                    return devList.ToList();
                default:
                    return new List<DeviceData>();
            }
        }

        /// <summary>
        /// Separate the device list
        /// </summary>
        /// <param name="devList">device list</param>
        /// <param name="target">target: wire/wireless</param>
        /// <returns>(local device list,azure device list)</returns>
        private static (List<DeviceData> listLocal, List<DeviceData> listAzure) SeparateDevicesForMaster(List<DeviceData> devList, CommunicationTarget target)
        {
            var listLocal = new List<DeviceData>();
            var listAzure = new List<DeviceData>();
            devList.ForEach(x =>
            {
                // Azure and WakeUp devices go to the Azure list whatever the target is; only the
                // remaining devices are filtered by communication target.
                if (x.ConnectionType == ConnectionType.Azure || x.ConnectionType == ConnectionType.WakeUp)
                {
                    listAzure.Add(x);
                }
                else
                {
                    // Filtering a one-element list keeps the device only if it matches the target.
                    // For example, with target Usb a Network device is dropped, and the input
                    // order of the kept devices is preserved.
                    var filtered = FilterDevicesByCommunicationTarget(new List<DeviceData>() { x }, target);
                    listLocal.AddRange(filtered);
                }
            });
            return (listLocal, listAzure);
        }

        /// <summary>
        /// Refresh device in client mode
        /// </summary>
        /// <param name="config">config</param>
        /// <param name="devList">devList</param>
        /// <param name="dbPath">dbPath</param>
        /// <param name="cancelToken">operation canceled</param>
        /// <param name="target">target: wire/wireless</param>
        /// <returns>refreshed device</returns>
        public async Task<List<DeviceData>> RefreshClientModeAsync(ConfigurationControl config, List<DeviceData> devList, string dbPath, CancellationToken cancelToken, CommunicationTarget target = CommunicationTarget.Both)
        {
            // Only the first configured profile is considered. It is valid only when it exists, is
            // active and has a non-empty TableUri, and this flag gates both the Azure time stamps
            // and the upload.
            var profile = config.SectionAzureProfile.FirstOrDefault();
            var isValidProfile = profile != null && profile.Active && !string.IsNullOrEmpty(profile.TableUri);
            if (isValidProfile)
            {
                await AzureCommon.UpdateStartTimeAsync(profile, config.SectionProxy, true);
            }
            // The original devList, not devTarget, is later used as the old state for the
            // LightSolution check. Devices filtered out here are absent from local, so they are
            // never selected there.
            List<DeviceData> devTarget = FilterDevicesByCommunicationTarget(devList, target);
            var local = await RefreshLocalDeviceAsync(config, devTarget, dbPath, cancelToken, target);
            var newDeviceForLightSolution = LsServerCommunicationNeedCheck(devList, local);
            if (newDeviceForLightSolution.Any())
            {
                var lightSolutionScenario = new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath));
                await lightSolutionScenario.GetActivatedFunctionScenarioAsync(config, newDeviceForLightSolution);
            }
            if (local.Any())
            {
                // The firmware info result replaces local only when the call reports success;
                // otherwise the refreshed list is saved without it.
                var (result, devList1) = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(local, config, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename, config.SectionPreferences.ConnectionMax);
                if (result)
                {
                    local = devList1;
                }
            }
            using (var mng = new DeviceManager(dbPath))
            {
                mng.UpdateDevice(local, new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" });
                if (isValidProfile)
                {
                    if (local.Any())
                    {
                        // The upload receives a deep copy, so nothing it does to the list reaches
                        // local. Its success is stored as the client-connected flag, which is left
                        // unchanged when there were no local devices.
                        var isSuccess = await AzureCommon.UpdateDateAndUploadDevicesAsync(profile, config.SectionProxy, (List<DeviceData>)DeepCopyUtil.DeepCopy(local));
                        using (var plMng = new PlatformDataManager(dbPath))
                        {
                            plMng.SetIsClientAzureConnected(isSuccess);
                        }
                    }
                    // The end time is written whenever the profile is valid, even if no devices
                    // were uploaded, pairing with the start time written before the refresh.
                    await AzureCommon.UpdateEndTimeAsync(profile, config.SectionProxy, true);
                }

                await SupplyUrl.UpdateSupplyUrlInfo(config, dbPath);
                // The result is re-read from the database by MachineId, so callers get the stored
                // state rather than the in-memory objects.
                return mng.GetDeviceList(local.Select(x => x.MachineId).ToList());
            }
        }

        /// <summary>
        /// Refresh device in master mode
        /// </summary>
        /// <param name="config">config</param>
        /// <param name="devList">devList</param>
        /// <param name="dbPath">dbPath</param>
        /// <param name="cancelToken">operation canceled</param>
        /// <param name="target">target: wire/wireless</param>
        /// <returns>refreshed device</returns>
        public async Task<List<DeviceData>> RefreshMasterModeAsync(ConfigurationControl config, List<DeviceData> devList, string dbPath, CancellationToken cancelToken, CommunicationTarget target = CommunicationTarget.Both)
        {
            var (listLocal, listAzure) = SeparateDevicesForMaster(devList, target);
            // localAzure starts as a copy of the local results and then collects the Azure
            // results, so firmware info, saving and the return value cover both groups.
            var local = await RefreshLocalDeviceAsync(config, listLocal, dbPath, cancelToken, target);
            var localAzure = new List<DeviceData>();
            localAzure.AddRange(local);
            // The using declaration keeps this manager open until the method returns. It serves
            // the read of stored Azure devices, the save at the end and the final re-read.
            using var mng = new DeviceManager(dbPath);
            // Azure devices are refreshed only when the mode is None and some were requested. For
            // any other non-Master mode they are left out of the result and are not saved here.
            var isRefreshAzureDevice = config.SectionAzureConnect.Mode == ModeFilter.None && listAzure.Any();
            if (isRefreshAzureDevice)
            {
                if (config.SectionAzureProfile.Any(x => x.Active))
                {
                    // Every Azure device stored in the database is passed as the previous state,
                    // alongside the requested Azure devices.
                    var refreshed = await RefreshAzureDeviceAsync(mng.GetDeviceList().Where(d => d.IsAzureDevice()).ToList(), config, listAzure, dbPath, cancelToken, target);
                    localAzure.AddRange(refreshed);
                }
                else
                {
                    // Without an active profile the Azure devices cannot be refreshed, so they are
                    // marked disconnected and still saved with the rest.
                    listAzure.ForEach(d => d.Connected = false);
                    localAzure.AddRange(listAzure);
                }
            }
            var newDeviceForLightSolution = LsServerCommunicationNeedCheck(devList, localAzure);
            if (newDeviceForLightSolution.Any())
            {
                var lightSolutionScenario = new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath));
                await lightSolutionScenario.GetActivatedFunctionScenarioAsync(config, newDeviceForLightSolution);
            }
            if (localAzure.Any())
            {
                var (result, devList1) = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(localAzure, config, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename, config.SectionPreferences.ConnectionMax);
                if (result)
                {
                    localAzure = devList1;
                }
            }
            // Saving happens before the supply URL update and client discovery, which read from
            // the same database path.
            DiscoveryScenario.UpdateDeviceDataForMaster(localAzure, mng);
            await SupplyUrl.UpdateSupplyUrlInfo(config, dbPath);
            if (isRefreshAzureDevice)
            {
                // Client discovery runs only after an Azure refresh was attempted in this call.
                await DiscoveryScenario.DiscoverClientAsync(config, dbPath);
            }
            return mng.GetDeviceList(localAzure.Select(x => x.MachineId).ToList());
        }

        /// <summary>
        /// Refresh azure device
        /// </summary>
        /// <param name="oldAzureDevice">old azure device</param>
        /// <param name="config">config</param>
        /// <param name="devList">devList</param>
        /// <param name="dbPath">dbPath</param>
        /// <param name="cancelToken">operation canceled</param>
        /// <param name="target">target: wire/wireless</param>
        /// <returns>refreshed device</returns>
        public async Task<List<DeviceData>> RefreshAzureDeviceAsync(List<DeviceData> oldAzureDevice, ConfigurationControl config, List<DeviceData> devList, string dbPath, CancellationToken cancelToken, CommunicationTarget target = CommunicationTarget.Both)
        {
            var refresh = new Refresh();
            // The result carries a per-profile success list and the refreshed device list; each
            // profile's status is written to the database before the device list is used.
            var azureRefresh = await refresh.RefreshAzureDevices(oldAzureDevice, config, devList, cancelToken, target, config.SectionPreferences.ConnectionMax);
            azureRefresh.azureInfo.ForEach(x =>
            {
                // A separate status manager is opened and disposed for each profile entry.
                using (var mgr = new AzureProfileStatusManager(dbPath))
                {
                    mgr.UpdateAzureProfileStatus(x.profile, x.isSucceed);
                }
            });
            var azure = azureRefresh.azureDeviceRefreshedDataList;
            if (azure.Any())
            {
                // LabelMedia models are removed unless that product is supported, so they are
                // neither recorded for print volume nor returned.
                azure = DiscoveryScenario.IsLmProductSupport() ? azure : azure.Where(x => x.ModelType != ModelType.LabelMedia).ToList();
            }
            else
            {
                // An empty refresh result returns at once and records no print volume.
                return azure;
            }

            using (var mng = new PrintVolumeDataManager(dbPath))
            {
                // Print volume is recorded only for the devices kept after the LabelMedia filter.
                mng.AddPrintVolume(azure);
            }
            return azure;
        }

        /// <summary>
        /// Refrest local device
        /// </summary>
        /// <param name="config">config</param>
        /// <param name="devList">devList</param>
        /// <param name="dbPath">dbPath</param>
        /// <param name="cancelToken">operation canceled</param>
        /// <param name="target">target: wire/wireless</param>
        /// <returns>refreshed device</returns>
        public async Task<List<DeviceData>> RefreshLocalDeviceAsync(ConfigurationControl config, List<DeviceData> devList, string dbPath, CancellationToken cancelToken, CommunicationTarget target = CommunicationTarget.Both)
        {
            var refresh = new Refresh();
            var local = await refresh.RefreshLocalDevices(config, devList, cancelToken, target, config.SectionPreferences.ConnectionMax);
            if (local.Any())
            {
                // The same LabelMedia rule as for Azure devices applies here, before print volume
                // is recorded.
                local = DiscoveryScenario.IsLmProductSupport() ? local : local.Where(x => x.ModelType != ModelType.LabelMedia).ToList();
            }
            else
            {
                // An empty result skips the print volume write, and callers then see no local
                // devices.
                return local;
            }

            using (var mng = new PrintVolumeDataManager(dbPath))
            {
                mng.AddPrintVolume(local);
            }
            return local;
        }

        /// <summary>
        /// LightSolution Server Communication Check
        /// </summary>
        /// <param name="oldDevs">Old device list</param>
        /// <param name="newDevs">New device list</param>
        /// <returns>List of device need check</returns>
        private List<DeviceData> LsServerCommunicationNeedCheck(List<DeviceData> oldDevs, List<DeviceData> newDevs)
        {
            var list = new List<DeviceData>();
            // newDevs must hold unique MachineIds, since ToDictionary throws on a duplicate key.
            var nLookup = newDevs.ToDictionary(x => x.MachineId, x => x);
            foreach (var o in oldDevs)
            {
                // Only devices present in both lists are considered. A device that exists only in
                // the new list, or that dropped out of the refresh, is not checked.
                if (nLookup.TryGetValue(o.MachineId, out var n))
                {
                    // Example: an old switch string X and a new one Y selects the device. Equal
                    // strings still select it if the old record's ActivatedFunctionsUpdated is
                    // false.
                    if (n.SolutionSwitchHexString != o.SolutionSwitchHexString || !o.ActivatedFunctionsUpdated)
                    {
                        // The refreshed object is added rather than the old one, so the
                        // LightSolution call works on current device data.
                        list.Add(n);
                    }
                }
            }
            return list;
        }
    }
}
