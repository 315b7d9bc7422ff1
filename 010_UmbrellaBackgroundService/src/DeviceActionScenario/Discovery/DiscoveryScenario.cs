/*
 * Discovers printers locally and, in master mode, through Azure Table profiles, then merges the
 * results with the device rows already stored and writes them back. DiscoveryScenarioAsync picks
 * the client-mode or master-mode path. Both paths read the stored devices first, run discovery,
 * refresh firmware update info, copy stored fields onto rediscovered devices with
 * UpdateDeviceData, run the light-solution step, persist, refresh supply URLs and return how many
 * MachineIds were not stored before. Master mode runs Azure and local discovery concurrently, then
 * refreshes client records and missing model images from Azure. DiscoverCallbackAsync adds devices
 * straight from a discovery callback, without the merge step.
 */
using Umbrella.BackgroundService.DeviceActionScenario.LightSolution;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;
using Umbrella.DataService.ClientDataManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PrintVolumeDataManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.BusinessLogic.LoadFirmware;
using Umbrella.PF.Control.Discovery;
using System.Configuration;
using Umbrella.BackgroundService.DeviceActionScenario.Sub.SupplyUrl;

namespace Umbrella.BackgroundService.DeviceActionScenario.Discovery
{
    /// <summary>
    /// Discovery Scenario
    /// </summary>
    internal class DiscoveryScenario
    {
        /// <summary>
        /// Discovery Scenario
        /// </summary>
        /// <param name="config">Configuration aggregate rule</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="getModelPictures">Flag to get picture model from fleet or not</param>
        /// <param name="isRequestToDiscover">Whether the discovery was requested by Middleware</param>
        /// <returns>Newly discovered device amount</returns>
        public async Task<int> DiscoveryScenarioAsync(ConfigurationControl config, string dbPath, CancellationToken cancelToken, bool getModelPictures, bool isRequestToDiscover = false)
        {
            // The stopwatch times the whole scenario, including the database writes and Azure
            // uploads inside either path, and is only logged at the end.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            int discoveryResult = 0;
            // Any mode other than Client takes the master path. Only the client path receives
            // isRequestToDiscover, so a middleware request has no effect in master mode.
            if (config.SectionAzureConnect.Mode == ModeFilter.Client)
            {
                discoveryResult = await this.DiscoverClientModeAsync(config, dbPath, cancelToken, getModelPictures, isRequestToDiscover);
            }
            else
            {
                discoveryResult = await this.DiscoverMasterModeAsync(config, dbPath, cancelToken, getModelPictures);
            }

            sw.Stop();
            Logger.Debug(LogCategory.ServiceDoActionScenario, $"End (Execution time:{sw.Elapsed})");

            return discoveryResult;
        }

        /// <summary>
        /// discovery for client only mode
        /// </summary>
        /// <param name="config"></param>
        /// <param name="dbPath"></param>
        /// <param name="cancelToken"></param>
        /// <param name="getModelPictures"></param>
        /// <returns></returns>
        public async Task<int> DiscoverClientModeAsync(ConfigurationControl config, string dbPath, CancellationToken cancelToken, bool getModelPictures, bool isRequestToDiscovery)
        {
            // Client mode only looks at the first configured Azure profile. It counts as usable
            // only when it is active and has a non-empty TableUri, and the same flag gates the
            // start-time, upload and end-time calls below.
            var profile = config.SectionAzureProfile.FirstOrDefault();
            var isValidProfile = profile != null && profile.Active && !string.IsNullOrEmpty(profile.TableUri);
            if (isValidProfile)
            {
                // The start time is sent before discovery begins, and the matching end time is
                // sent only after the devices are uploaded, so the pair brackets the whole run.
                await AzureCommon.UpdateStartTimeAsync(profile, config.SectionProxy, false);
            }

            var localDevice = await this.DiscoverLocalDeviceAsync(config, dbPath, cancelToken, getModelPictures, isRequestToDiscovery);

            if (localDevice.Any())
            {
                // Firmware update info is refreshed only when something was found. The returned
                // list replaces the discovered one only when isUpdated is true; otherwise the
                // original objects are kept.
                var (isUpdated, newDevs) = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(
                    localDevice,
                    config,
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                    config.SectionPreferences.ConnectionMax);

                if (isUpdated)
                {
                    localDevice = newDevs;
                }
            }

            using (var mng = new DeviceManager(dbPath))
            {
                // The stored list is read before anything is written. It supplies the old values
                // for UpdateDeviceData and the baseline for the count of new devices returned at
                // the end.
                var beforeDevices = mng.GetDeviceList();
                var update = UpdateDeviceData(localDevice, beforeDevices);

                // The light-solution step runs on the merged list before UpdateDevice, so any
                // values it sets on these objects are part of what gets written.
                var lightSolutionScenario = new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath));
                await lightSolutionScenario.GetActivatedFunctionScenarioAsync(config, update);

                // The same five property names are passed here and in UpdateDeviceDataForMaster,
                // so both modes update stored devices the same way.
                mng.UpdateDevice(update, new List<string>
                {
                    "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString",
                    "DeviceMasterSettingsProfileId", "ManageCertificateProfileId",
                }, true);

                if (isValidProfile)
                {
                    // Devices are read back from the database by the MachineIds just discovered,
                    // so the upload carries the stored rows, including fields that discovery
                    // itself does not fill.
                    var devs = mng.GetDeviceList(localDevice.Select(x => x.MachineId).Distinct().ToList());
                    if (devs.Any())
                    {
                        await AzureCommon.UpdateDateAndUploadDevicesAsync(profile, config.SectionProxy, devs);
                        await AzureCommon.UpdateTableDeviceImageAsync(profile, config.SectionProxy, devs.Select(d => d.ModelName).ToList());
                    }

                    await AzureCommon.UpdateEndTimeAsync(profile, config.SectionProxy, false);
                }

                await SupplyUrl.UpdateSupplyUrlInfo(config, dbPath);

                // Counts the distinct discovered MachineIds that were not stored before the run.
                // Example: discovered A, B, B, C with A already stored gives 2.
                return localDevice.Select(m => m.MachineId).Distinct().Count(x => !beforeDevices.Select(y => y.MachineId).Contains(x));
            }
        }

        /// <summary>
        /// discover for client and master mode
        /// </summary>
        /// <param name="config"></param>
        /// <param name="dbPath"></param>
        /// <param name="cancelToken"></param>
        /// <param name="getModelPictures"></param>
        /// <returns></returns>
        public async Task<int> DiscoverMasterModeAsync(ConfigurationControl config, string dbPath, CancellationToken cancelToken, bool getModelPictures)
        {
            using (var mng = new DeviceManager(dbPath))
            {
                // The stored list serves two purposes here: the Azure devices taken from it seed
                // Azure discovery, and it is the baseline for the merge and for the new-device
                // count.
                var beforeDevices = mng.GetDeviceList();
                var tasks = new List<Task<List<DeviceData>>>();

                // Azure discovery runs only when some profile is active and the mode is exactly
                // Master. The same condition gates client and image discovery after the write.
                if (config.SectionAzureProfile.Any(x => x.Active) && config.SectionAzureConnect.Mode == ModeFilter.Master)
                {
                    var oldAzureDevice = beforeDevices.Where(d => DeviceDataHelper.IsAzureDevice(d)).ToList();
                    tasks.Add(this.DiscoverAzureDeviceAsync(oldAzureDevice, config, dbPath, cancelToken));
                }

                tasks.Add(this.DiscoverLocalDeviceAsync(config, dbPath, cancelToken, getModelPictures));

                // The infinite delay finishes only when the token is cancelled. The await
                // therefore ends either when both discoveries are done or on cancellation,
                // whichever comes first.
                await Task.WhenAny(Task.WhenAll(tasks.ToArray()), Task.Delay(-1, cancelToken));
                if (cancelToken.IsCancellationRequested)
                {
                    // Returning here keeps task.Result from being read on tasks that may still be
                    // running. Nothing is written to the database in this case.
                    return 0;
                }

                var merged = new List<DeviceData>();
                foreach (var task in tasks)
                {
                    // Union drops items that DeviceData's equality treats as duplicates, and keeps
                    // the Azure results ahead of the local ones when both ran. If either task
                    // faulted, Result rethrows its error wrapped in an AggregateException.
                    merged = merged.Union(task.Result).ToList();
                }

                if (merged.Any())
                {
                    var (isUpdated, newDevs) = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(
                        merged,
                        config,
                        config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                        config.SectionPreferences.ConnectionMax);

                    if (isUpdated)
                    {
                        merged = newDevs;
                    }
                }

                // UpdateDeviceData changes the merged objects in place, so update and merged refer
                // to the same devices.
                var update = UpdateDeviceData(merged, beforeDevices);

                var lightSolutionScenario = new LightSolutionScenario(AppInfo.GetProductName(AppInfo.Pro4RegistryPath), AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath));
                // Devices with a ClientCloud connection type are left out of the light-solution
                // step, but they are still written by UpdateDeviceDataForMaster.
                await lightSolutionScenario.GetActivatedFunctionScenarioAsync(config, update.Where(x => x.ConnectionType != ConnectionType.ClientCloud).ToList());

                UpdateDeviceDataForMaster(update, mng);

                await SupplyUrl.UpdateSupplyUrlInfo(config, dbPath);

                if (config.SectionAzureProfile.Any(x => x.Active) && config.SectionAzureConnect.Mode == ModeFilter.Master)
                {
                    // Client and image discovery run only after the devices are persisted, because
                    // DiscoverClientAsync reloads the Azure devices from the database.
                    await DiscoverClientAsync(config, dbPath);
                    DiscoverAzureDeviceImage(update, config);
                }

                // Counts new MachineIds the same way the client path does, but over the merged
                // Azure and local results.
                return merged.Select(m => m.MachineId).Distinct().Count(x => !beforeDevices.Select(y => y.MachineId).Contains(x));
            }
        }

        /// <summary>
        /// Gets whether LM products are supported.
        /// </summary>
        /// <returns>Whether Support</returns>
        public static bool IsLmProductSupport()
        {
            // The setting is compared after ToUpper. Example: "no" or "No" turns support off,
            // while a missing, empty or other value leaves it on.
            var result = true;

            var discoverLmProduct = ConfigurationManager.AppSettings["DiscoverLmProduct"];
            if (string.IsNullOrEmpty(discoverLmProduct) == false && discoverLmProduct.ToUpper() == "NO")
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Discovery
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="getModelPictures">Flag to get picture model from fleet or not</param>
        /// <returns>Discovered device information</returns>
        public async Task<List<DeviceData>> DiscoverLocalDeviceAsync(
            ConfigurationControl config,
            string dbPath,
            CancellationToken cancelToken,
            bool getModelPictures,
            bool isRequestToDiscovery = false)
        {
            var discovery = new Umbrella.PF.BusinessLogic.Discovery.Discovery();

            Logger.Debug(LogCategory.ServiceDoActionScenario, "DiscoverLocalDeviceStart");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Discover devices
            var localDevice = await discovery.DiscoverLocalDevice(config, cancelToken);

            Logger.Debug(LogCategory.ServiceDoActionScenario, $"DiscoverDevicesEnd:{sw.Elapsed}");
            // Pictures are fetched before the early return below, so a middleware-requested
            // discovery still gets them.
            if (getModelPictures)
            {
               await DevicePicture.GetModelPictures(localDevice, config, cancelToken);
                Logger.Debug(LogCategory.ServiceDoActionScenario, $"GetModelPictures:{sw.Elapsed}");
            }
            // Whether device discovery by request from Middleware is activated
            if (isRequestToDiscovery)
            {
               // A middleware request returns the raw results. It skips the LM-product filter, the
               // USB location defaults and print-volume recording.
               sw.Stop();
               var successLogMsg = $"DiscoverLocalDeviceEnd(RequestToDiscovery){sw.Elapsed}, Found {localDevice.Count}";
               Logger.Debug(LogCategory.ServiceDoActionScenario, successLogMsg);

               return localDevice;
            }

            if (localDevice.Any())
            {
                // When LM products are unsupported, devices whose ModelType is Product are
                // removed.
                localDevice = IsLmProductSupport() ? localDevice : localDevice.Where(x => x.ModelType != ModelType.Product).ToList();

                localDevice.ForEach(device =>
                {
                    // Configured USB location and contact act as defaults for USB devices. For USB
                    // devices already stored, UpdateDeviceData later overwrites them with the
                    // stored values when the connection is Direct.
                    if (device.CommunicationType == CommunicationType.USB)
                    {
                        device.Location = config.SectionInstallation.UsbLocation;
                        device.Contact = config.SectionInstallation.UsbContact;
                    }
                });
            }

            // Print volumes are recorded even when the list is empty. The Azure path below skips
            // that call when nothing was found.
            using (PrintVolumeDataManager printVolDateMng = new PrintVolumeDataManager(dbPath))
            {
                printVolDateMng.AddPrintVolume(localDevice);
            }

            sw.Stop();
            var discoverLocalDeviceLogMsg = $"DiscoverLocalDeviceEnd{sw.Elapsed}, Found {localDevice.Count}";
            Logger.Debug(LogCategory.ServiceDoActionScenario, discoverLocalDeviceLogMsg);

            return localDevice;
        }

        /// <summary>
        /// Azure Device Discovery
        /// </summary>
        /// <param name="oldAzureDevice">Database registered information</param>
        /// <param name="config">Config </param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>Discovered device information</returns>
        public async Task<List<DeviceData>> DiscoverAzureDeviceAsync(
            List<DeviceData> oldAzureDevice,
            ConfigurationControl config,
            string dbPath,
            CancellationToken cancelToken)
        {
            var discovery = new Umbrella.PF.BusinessLogic.Discovery.Discovery();

            Logger.Debug(LogCategory.ServiceDoActionScenario, "DiscoverAzureDeviceStart");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Discover devices
            var azureDevice = await discovery.DiscoverAzureDevice(oldAzureDevice, config, cancelToken);

            Logger.Debug(LogCategory.ServiceDoActionScenario, $"DiscoverDevicesEnd:{sw.Elapsed}");

            if (azureDevice.Any())
            {
                // Applies the same LM-product filter as local discovery. The filter can empty the
                // list, which is why the emptiness check is repeated.
                azureDevice = IsLmProductSupport() ? azureDevice : azureDevice.Where(x => x.ModelType != ModelType.Product).ToList();
            }

            if (azureDevice.Any())
            {
                using (var printVolDateMng = new PrintVolumeDataManager(dbPath))
                {
                    printVolDateMng.AddPrintVolume(azureDevice);
                }
            }

            sw.Stop();
            var discoverAzureDeviceLogMsg = $"DiscoverAzureDeviceEnd{sw.Elapsed}, Found {azureDevice.Count}";
            Logger.Debug(LogCategory.ServiceDoActionScenario, discoverAzureDeviceLogMsg);

            return azureDevice;
        }

        /// <summary>
        /// Discover client
        /// After getting a profile from Azure Table, get the client contained in that profile
        /// </summary>
        /// <param name="config">Configuration aggregate rule</param>
        public static async Task DiscoverClientAsync(ConfigurationControl config, string dbPath, List<string> profileIdList = null)
        {
            using (var devmng = new DeviceManager(dbPath))
            {
                // The stored Azure devices are loaded once and shared by every profile query, for
                // building ClientData.
                var azureDeviceList = devmng.GetDeviceList()
                .Where(d => DeviceDataHelper.IsAzureDevice(d))
                .ToList();

                var clientDataList = new List<ClientData>();

                List<ConfigurationSectionAzureProfile> availableProfileList;
                // A null profileIdList means all active profiles. A list restricts the query to
                // active profiles whose ProfileId is in it, and an empty list selects none.
                if (profileIdList != null)
                {
                    availableProfileList = config.SectionAzureProfile.Where(p => p.Active && profileIdList.Contains(p.ProfileId)).ToList();
                }
                else
                {
                    availableProfileList = config.SectionAzureProfile.Where(p => p.Active).ToList();
                }

                List<string> successProfileIds = new List<string>();
                var listLock = new object();

                // Each profile is queried concurrently. Both shared lists are touched only under
                // listLock because the continuations of these lambdas can run at the same time.
                var tasks = availableProfileList.Select(async p =>
                {
                    var dic = await DiscoverAzure.SearchClientFromTable(p, config.SectionProxy);
                    // A null result marks a failed query. The profile is then not recorded as
                    // successful, so its stored clients are neither refreshed nor deleted below.
                    if (dic == null) return;

                    lock (listLock) { successProfileIds.Add(p.ProfileId); }

                    dic.ForEach(c =>
                    {
                        var clientData = ClientData.Generate(c.Key, c.Value, p, azureDeviceList);
                        lock (listLock) { clientDataList.Add(clientData); }
                        Logger.Debug(LogCategory.AzureDiscovery, "DiscoverClientAsync(): find client data: clientId=" + clientData.ClientPrimaryId + ".");
                    });
                });

                // This Delay has no token and never finishes, so the await simply waits until
                // every profile query is done.
                await Task.WhenAny(Task.WhenAll(tasks.ToArray()), Task.Delay(-1)).ConfigureAwait(false);

                using (ClientDataManager clientDataManager = new ClientDataManager(dbPath))
                {
                    // Deletes only stored clients from profiles that answered but did not list
                    // them this time. Example: profile P stored c1 and c2 and returned only c1, so
                    // c2 is removed.
                    var clientDeleteTargetIds = clientDataManager
                        .GetClientDataRange()
                        .Where(x => successProfileIds.Contains(x.ProfileId))
                        .ToList()
                        .Select(x => x.ClientPrimaryId)
                        .Except(clientDataList.Select(y => y.ClientPrimaryId)).ToList();

                    // New and refreshed clients are added before the stale ones are removed, and
                    // the removal list was built before this write.
                    clientDataManager.AddClientDataRange(clientDataList);
                    clientDataManager.RemoveClientData(clientDeleteTargetIds);

                    Logger.Debug(LogCategory.AzureDiscovery, "DiscoverClientAsync(): update db finished.");
                }
            }
        }

        /// <summary>
        /// Discover azure device images
        /// </summary>
        /// <param name="deviceList">Target devices</param>
        /// <param name="config">Config</param>
        public static void DiscoverAzureDeviceImage(List<DeviceData> deviceList, ConfigurationControl config)
        {
            // Groups Azure devices that have no saved model image by ModelName. Each model maps to
            // the active profiles listed in the AzureProfiles of any device of that model; the
            // profile query is lazy and runs inside each task.
            var targetsByModelName = deviceList
                .Where(d => DeviceDataHelper.IsAzureDevice(d) && !DevicePictureUtil.IsDeviceImageExists(d.ModelName))
                .GroupBy(d => d.ModelName)
                .ToDictionary(
                    targetDevs => targetDevs.Key,
                    targetDevs => config.SectionAzureProfile
                        .Where(p => p.Active && targetDevs.SelectMany(t => t.AzureProfiles).Contains(p.ProfileId)));

            if (!targetsByModelName.Any())
            {
                return;
            }

            // Each model name is handled in its own task. A model whose devices list no active
            // profile is skipped.
            var tasks = targetsByModelName.Select(async item =>
            {
                // search images from defined azure profiles
                if (!item.Value.Any())
                {
                    return;
                }

                foreach (var azureProfile in item.Value)
                {
                    // Profiles are tried in order, one model name per query. Only the first
                    // returned image is used, and the loop stops at the first successful save; a
                    // failed save moves on to the next profile.
                    var targetImages = await DiscoverAzure.SearchDeviceImageFromTable(
                        new List<string> { item.Key }, azureProfile, config.SectionProxy);

                    if (targetImages.Any())
                    {
                        var image = targetImages.FirstOrDefault();
                        if (DevicePictureUtil.SaveDevicePictureFromBinary(image.Key, image.Value))
                        {
                            Logger.Debug(LogCategory.AzureDiscovery, "Save new azure device image " + image.Key + ".");
                            break;
                        }
                    }
                }
            });

            Task.WhenAny(Task.WhenAll(tasks.ToArray()), Task.Delay(-1)).ConfigureAwait(false);

            Logger.Debug(LogCategory.AzureDiscovery, "DiscoverAzureDeviceImageAsync(): discover and save device image finished.");
        }

        // Callback discover printer
        public async Task DiscoverCallbackAsync(ConfigurationControl config, string dbPath, CancellationToken cancelToken, bool getModelPictures = false)
        {
            var discovery = new Umbrella.PF.BusinessLogic.Discovery.Discovery();
            using (DeviceManager mng = new DeviceManager(dbPath))
            {
                // Devices are collected through the callback as discovery reports them. The lock
                // serializes the adds to the list.
                var list = new List<DeviceData>();
                object listLock = new object();
               await discovery.DiscoverDeviceAsync(dev => { lock (listLock) list.Add(dev); }, config, cancelToken);
            if (getModelPictures)
            {
               await DevicePicture.GetModelPictures(list, config, cancelToken);
                   
            }
// This path adds the collected devices directly. It skips the merge with stored data, the firmware
// refresh and the light-solution step used by the other paths.
mng.AddDevice(list);
            }
        }
    

        /// <summary>
        /// create device information
        /// </summary>
        /// <param name="listDiscovered">Information to discover</param>
        /// <param name="beforeDevices">Information before discovery</param>
        /// <returns>New discovery information</returns>
        public static List<DeviceData> UpdateDeviceData(List<DeviceData> listDiscovered, List<DeviceData> beforeDevices)
        {
            // The indexer assignment means a duplicate MachineId among the stored devices does not
            // throw; the last one wins.
            var oldListDevice = new Dictionary<string, DeviceData>();
            beforeDevices.ForEach(x => oldListDevice[x.MachineId] = x);
            // The discovered objects are changed in place and the same list is returned. New
            // devices are only logged and left as discovered.
            foreach (var dev in listDiscovered)
            {
                if (!oldListDevice.ContainsKey(dev.MachineId))
                {
                    Logger.Inform(LogCategory.ServiceDoActionScenario, $"Found new device : {dev.Ip}, {dev.NodeName}, {dev.ModelName}");

                    continue;
                }

                var oldDevice = oldListDevice[dev.MachineId];
                // These fields are taken from the stored record, so rediscovery does not replace
                // them with freshly discovered values.
                dev.InitialDiscoveryDate = oldDevice.InitialDiscoveryDate;
                dev.SupplyUrlExits = oldDevice.SupplyUrlExits;
                dev.PcRegionLanguage = oldDevice.PcRegionLanguage;
                dev.NeedUpdateCertificateFlag = oldDevice.NeedUpdateCertificateFlag;
                dev.CertificateUpdatesList = oldDevice.CertificateUpdatesList;

                // set input Location and Contact for Local USB Printer
                if (dev.CommunicationType == CommunicationType.USB && oldDevice.CommunicationType == CommunicationType.USB && dev.ConnectionType == ConnectionType.Direct)
                {
                    dev.Location = oldDevice.Location;
                    dev.LocationHex = oldDevice.LocationHex;
                    dev.Contact = oldDevice.Contact;
                    dev.ContactHex = oldDevice.ContactHex;
                }
            }

            return listDiscovered;
        }

        /// <summary>
        /// In Master Mode, delete the client device is not discovered
        /// </summary>
        /// <param name="devList"></param>
        /// <param name="deviceMng"></param>
        public static void UpdateDeviceDataForMaster(List<DeviceData> devList, DeviceManager deviceMng)
        {
            List<DeviceData> clientCloudDeleteDevices = new List<DeviceData>();
            List<DeviceData> otherDevices = new List<DeviceData>();
            devList.ForEach(d =>
            {
                // Each device goes into exactly one of the two lists, depending on whether the
                // helper flags it as a ClientCloud device to delete.
                if (DeviceDataHelper.IsClientCloudConnectionDeleteDevice(d))
                {
                    clientCloudDeleteDevices.Add(d);
                }
                else
                {
                    otherDevices.Add(d);
                }
            });

            if (clientCloudDeleteDevices.Any())
            {
                // Devices flagged for deletion are updated with an empty property-name list. The
                // rest get the same five names the client-mode path uses.
                deviceMng.UpdateDevice(clientCloudDeleteDevices, new List<string>(), true);
            }

            // updated other discovery devices
            if (otherDevices.Any())
            {
                deviceMng.UpdateDevice(otherDevices, new List<string>
                {
                    "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString",
                    "DeviceMasterSettingsProfileId", "ManageCertificateProfileId",
                }, true);
            }
        }
    }
}
