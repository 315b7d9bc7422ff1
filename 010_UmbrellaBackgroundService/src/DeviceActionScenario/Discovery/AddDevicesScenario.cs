/*
 * Adds printers to the local device database by three routes (a given address list, USB, and
 * devices reached through Azure) and returns how many rows the database gained. Each route first
 * takes a snapshot of the stored device list and then runs discovery. It passes the results
 * through DiscoveryScenario.UpdateDeviceData against that snapshot, attaches firmware-update
 * information, drops LargeFormat models when IsLmProductSupport is false, and writes what remains.
 * The address and USB routes also run the light-solution check and, for an active Azure client
 * profile, stamp start and end times and upload the stored rows. Every route that gets past its
 * early return then refreshes supply URL information.
 */
using System.Collections.Generic;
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
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PrintVolumeDataManager;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.BusinessLogic.LoadFirmware;

namespace Umbrella.BackgroundService.DeviceActionScenario.Discovery
{
    public class AddDevicesScenario
    {
        /// <summary>
        /// Discovers the addresses in addList and saves what was found. The return value is the
        /// change in stored device count, so a device that was already stored and is only updated
        /// adds nothing. One DeviceManager instance stays open from the first read to the final
        /// count.
        /// </summary>
        public static async Task<int> AddDeviceAsync(List<string> addList,
                    ConfigurationControl config, string dbPath, CancellationToken cancelToken, bool getModelPictures)
        {


            ConfigurationSectionAzureProfile profile = config.SectionAzureProfile.FirstOrDefault();
            // True only in Client mode with a first profile that is active and has a non-empty
            // TableUri. For example, an active profile whose TableUri is empty gives false, and
            // every Azure call below is skipped.
            bool isValidClientProfile =
                                config.SectionAzureConnect.Mode == ModeFilter.Client &&
                                profile != null &&
                                profile.Active &&
                                !string.IsNullOrEmpty(profile.TableUri);

            if (isValidClientProfile)
            {
                await AzureCommon.UpdateStartTimeAsync(profile, config.SectionProxy);
            }

            AddDevices df = new AddDevices();
            using (DeviceManager mng = new DeviceManager(dbPath))
            {
                // The Count of this snapshot is the baseline for the return value, and the list
                // itself is handed to UpdateDeviceData.
                List<DeviceData> beforeDevices = mng.GetDeviceList();
                int before = beforeDevices.Count;
                var devices = new List<DeviceData>();
                // Found devices arrive one by one through the callback into devices. v is the
                // count AddDevicesAsync returns; it only decides the early return and is not the
                // method's result.
                int v = await df.AddDevicesAsync(addList, (dev) => devices.Add(dev), config, cancelToken).ConfigureAwait(false);
                

                // The found devices are checked against the stored snapshot, and devices is
                // replaced with the returned list before any firmware or database step sees it.
                devices = DiscoveryScenario.UpdateDeviceData(devices, beforeDevices);

                // When discovery reports 0, the method returns 0 here, before pictures, firmware
                // lookup, database writes or supply URL refresh.
                if (v == 0) return v;
                if (getModelPictures)
                {
                    await DevicePicture.GetModelPictures(devices, config, cancelToken).ConfigureAwait(false);
                }

                (bool result, List<DeviceData> devList) updResult = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(
                    devices,
                    config, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                    config.SectionPreferences.ConnectionMax).ConfigureAwait(false);
                bool isSucceded = updResult.result;
                List<DeviceData> tmpDevices = updResult.devList;
                // If the firmware lookup reports failure, the list it returned is ignored and
                // devices keeps the list from before the lookup.
                if (isSucceded)
                {
                    devices = tmpDevices;
                }

                if (devices.Any())
                {
                    //#25677 p4 is not support big pagewidth
                    var isLmProductSupport = DiscoveryScenario.IsLmProductSupport();
                    // Without IsLmProductSupport, LargeFormat models are removed here, so they are
                    // never written and are not passed to the light-solution or Azure steps. For
                    // example, three devices with one LargeFormat leave two.
                    devices = isLmProductSupport ?
                              devices 
                              : devices.Where(x => x.ModelType != ModelType.LargeFormat).ToList();

                    // Writes devices through UpdateDevice with a fixed list of five profile and id
                    // property names and the flag true. The same call is repeated after the
                    // light-solution step.
                    mng.UpdateDevice(devices, new List<string>() {"DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId" , "ManageCertificateProfileId"}, true);
                    AddPrintVolumeData(dbPath, devices);
                }

                var lightSolutionScenario = new LightSolutionScenario(
                    AppInfo.GetProductName(AppInfo.Pro4RegistryPath),
                    AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath));

                (bool result, List<DeviceData> devList) lightResult =
                    await lightSolutionScenario.GetActivatedFunctionScenarioAsync(config, devices);
                bool isSucceededLight = lightResult.result;
                List<DeviceData> devListLight = lightResult.devList;

                // Rewrites the stored rows only when the light-solution check succeeds and returns
                // at least one device. The write uses devices, the list passed in, not
                // devListLight.
                if (isSucceededLight && devListLight.Any())
                {
                    mng.UpdateDevice(devices, new List<string>() { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId" , "ManageCertificateProfileId" }, true);
                    AddPrintVolumeData(dbPath , devices);
                }

               
                if (isValidClientProfile)
                {
                    if (devices.Any())
                    {
                        // Stored rows are read back by distinct MachineId, so the upload sends
                        // what the database now holds and duplicates in devices are collapsed.
                        List<string> machineIds = devices.Select(x => x.MachineId).Distinct().ToList();
                        var deviceList = mng.GetDeviceList(machineIds);

                        await AzureCommon.UpdateDateAndUploadDevicesAsync(profile, config.SectionProxy, deviceList);
                        await AzureCommon.UpdateTableDeviceImageAsync(profile,
                            config.SectionProxy,
                            deviceList.Select(d => d.ModelName).ToList());
                    }

                    await AzureCommon.UpdateEndTimeAsync(profile, config.SectionProxy);
                }

                // The result is the stored count after minus the count before. For example, 10
                // before and 13 after returns 3; devices dropped by the LargeFormat filter or only
                // updated add nothing.
                int after = (int)mng.GetDeviceCount();
                // Supply URL information is refreshed after the count is taken, so it does not
                // change the result.
                await SupplyUrl.UpdateSupplyUrlInfo(config , dbPath).ConfigureAwait(false);
                return (after - before);
            }

        }

        /// <summary>
        /// USB counterpart of AddDeviceAsync with the same sequence, but it takes no address list,
        /// fetches no model pictures, and stores the first batch with AddDevice instead of
        /// UpdateDevice.
        /// </summary>
        public static async Task<int> AddDeviceUsbAsync(ConfigurationControl config, string dbPath, CancellationToken cancelToken)
        {
            ConfigurationSectionAzureProfile profile = config.SectionAzureProfile.FirstOrDefault();
            bool isValidClientProfile =
                                config.SectionAzureConnect.Mode == ModeFilter.Client &&
                                profile != null &&
                                profile.Active &&
                                !string.IsNullOrEmpty(profile.TableUri);
            if (isValidClientProfile)
            {
                await AzureCommon.UpdateStartTimeAsync(profile, config.SectionProxy);
            }

            AddDevices df = new AddDevices();
            using (DeviceManager mng = new DeviceManager(dbPath))
            {
                List<DeviceData> beforeDevices = mng.GetDeviceList();
                int before = beforeDevices.Count;

                var devices = new List<DeviceData>();
                var listLock = new object();
                // The lock serialises List.Add in case the callback runs on several threads at
                // once, since List<T> gives no such guarantee by itself.
                int v = await df.AddDevicesUsbAsync((dev) => 
                                                        {
                                                            lock (listLock)
                                                            {
                                                                devices.Add(dev);
                                                            }
                                                        },
                                                    cancelToken)
                                .ConfigureAwait(false);
                
                devices = DiscoveryScenario.UpdateDeviceData(devices, beforeDevices);

                // As in the address route, a zero from discovery returns 0 before anything is
                // stored.
                if (v == 0)
                {
                    return v;
                }

                (bool result, List<DeviceData> devList) updResult = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(
                    devices,
                    config, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                    config.SectionPreferences.ConnectionMax).ConfigureAwait(false);
                bool isSucceded = updResult.result;
                List<DeviceData> tmpDevices = updResult.devList;
                if (isSucceded)
                {
                    devices = tmpDevices;
                }

                

                if (devices.Any())
                {
                    //#25677 p4 is not support big pagewidth
                    var isLmProductSupport = DiscoveryScenario.IsLmProductSupport();
                    devices = isLmProductSupport ?
                              devices 
                              : devices.Where(x => x.ModelType != ModelType.LargeFormat).ToList();

                    mng.AddDevice(devices);
                    AddPrintVolumeData(dbPath, devices);
                }

                var lightSolutionScenario = new LightSolutionScenario(
                    AppInfo.GetProductName(AppInfo.Pro4RegistryPath),
                    AppInfo.GetProductVersion( AppInfo.Pro4RegistryPath));

                (bool result, List<DeviceData> devList) lightResult = await lightSolutionScenario.GetActivatedFunctionScenarioAsync(config, devices);
                bool isSucceededLight = lightResult.result;
                List<DeviceData> devListLight = lightResult.devList;

                if (isSucceededLight && devListLight.Any())
                {
                    mng.UpdateDevice(devices, new List<string>() { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId",  "ManageCertificateProfileId" }, true);
                    AddPrintVolumeData(dbPath , devices);
                }

                if (isValidClientProfile)
                {
                    if (devices.Any())
                    {
                        List<string> machineIds = devices.Select(x => x.MachineId).Distinct().ToList();
                        var deviceList = mng.GetDeviceList(machineIds);
                        await AzureCommon.UpdateDateAndUploadDevicesAsync(
                            profile, config.SectionProxy, deviceList);
                        await AzureCommon.UpdateTableDeviceImageAsync(profile,
                            config.SectionProxy,
                            deviceList.Select(d => d.ModelName).ToList()
                            );
                    }
                    await AzureCommon.UpdateEndTimeAsync(profile, config.SectionProxy);
                }

                int after = (int)mng.GetDeviceCount();
                await SupplyUrl.UpdateSupplyUrlInfo(config, dbPath).ConfigureAwait(false);
                return (after - before);
            }
        }

        /// <summary>
        /// Refreshes devices reached through Azure. Only stored devices for which IsAzureDevice is
        /// true are handed to AddDevicesAzureAsync, together with discovery parameters built from
        /// config. Unlike the other routes, it stamps no Azure start or end time and stores through
        /// UpdateDeviceDataForMaster.
        /// </summary>
        public static async Task<int> AddDeviceAzureAsync(ConfigurationControl config, string dbPath, CancellationToken cancelToken = default)
        {
            var param =  new AddDevices().CreateDiscoverParam(config, cancelToken);
            using (var mng = new DeviceManager(dbPath))
            {
                List<DeviceData> beforeDevices = mng.GetDeviceList();
                int before = beforeDevices.Count;

                var devices = await AddDevices.AddDevicesAzureAsync(
                    beforeDevices.Where(d => d.IsAzureDevice()).ToList(),
                    param,
                    cancelToken,
                    config);

                // If Azure returns no devices, 0 is returned and nothing is stored or refreshed.
                if (devices.Count == 0)
                {
                    return 0;
                }

                var lightSolutionScenario = new LightSolutionScenario(
                    AppInfo.GetProductName(AppInfo.Pro4RegistryPath),
                    AppInfo.GetProductVersion( AppInfo.Pro4RegistryPath));

                // Runs the light-solution check only for WebSocket devices. Its result is not
                // read, so its outcome does not change what follows.
                await lightSolutionScenario
                          .GetActivatedFunctionScenarioAsync(config,
                              devices.Where(x =>
                                      x.ConnectionType ==
                                      ConnectionType.WebSocket)
                                  .ToList());

                // Here the check against the snapshot comes after the light-solution step, the
                // reverse of the other two routes. Its output goes into a separate list, so
                // devices stays unchanged.
                var updateDevices = DiscoveryScenario.UpdateDeviceData(devices, beforeDevices);

                // The firmware lookup is skipped for an empty list. On failure, updateDevices
                // keeps the list from before the lookup.
                if (updateDevices.Any())
                {
                    (bool result, List<DeviceData> devList) updResult = await Umbrella.PF.BusinessLogic.LoadFirmware.LoadFirmware.UpdateFirmwareUpdateInfoOnDeviceData(
                        updateDevices,
                        config, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                        config.SectionPreferences.ConnectionMax).ConfigureAwait(false);
                    bool isSucceded = updResult.result;
                    List<DeviceData> tmpDevices = updResult.devList;
                    if (isSucceded)
                    {
                        updateDevices = tmpDevices;
                    }
                }

                if (updateDevices.Any())
                {
                    //#25677 p4 is not support big pagewidth
                    var isLmProductSupport = DiscoveryScenario.IsLmProductSupport();
                    updateDevices = isLmProductSupport ?
                        updateDevices
                        : updateDevices.Where(x => x.ModelType != ModelType.LargeFormat).ToList();
                }

                // Writes updateDevices, possibly empty, through DiscoveryScenario using this
                // manager.
                DiscoveryScenario.UpdateDeviceDataForMaster(updateDevices, mng);

                // The count is taken before DiscoverClientAsync and DiscoverAzureDeviceImage run,
                // so nothing those later calls change is reflected in the returned difference.
                int after = (int)mng.GetDeviceCount();
                await SupplyUrl.UpdateSupplyUrlInfo(config, dbPath).ConfigureAwait(false);
                await DiscoveryScenario.DiscoverClientAsync(config, dbPath, null);
                DiscoveryScenario.DiscoverAzureDeviceImage(updateDevices, config);
                
                return (after - before);
            }
        }

        

        /// <summary>
        /// Opens its own PrintVolumeDataManager on the given database path for each call and
        /// disposes it once AddPrintVolume has run.
        /// </summary>
        private static void AddPrintVolumeData(string dataBasePath , List<DeviceData> deviceData)
        {
            using (var mng = new PrintVolumeDataManager(dataBasePath))
            {
                mng.AddPrintVolume(deviceData);
            }
        }

    }
}
