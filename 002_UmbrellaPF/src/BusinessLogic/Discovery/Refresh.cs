/*
 * Re-queries devices already held in a list over USB, network unicast and Azure tables, and merges
 * what answers back into that list. The two public entry points each build a DiscoverParam from
 * configuration and pass it to RefreshDevices. RefreshDevices starts the discovery tasks in
 * parallel and waits for all of them or for cancellation. It then joins Azure master ids per
 * machine and hands the results to ChangeMainListStatus. That method marks stored devices as
 * disconnected, then swaps in the rediscovered copies with stored fields carried over. The Azure
 * read uses _oldAzureDevice, and each Azure profile's outcome is added to _azureInfo, which keeps
 * its entries across calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Discovery;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.PF.Control.Discovery;

namespace Umbrella.PF.BusinessLogic.Discovery
{
    /// <summary>
    /// Refresh Devices
    /// </summary>
	public class Refresh
    {
        /// <summary>
        /// Set only by the tuple-returning overload and passed to every Azure table read; calling
        /// the list-returning overload first on a new instance leaves it null.
        /// </summary>
        private List<DeviceData> _oldAzureDevice;
        /// <summary>
        /// Gets one entry per Azure profile task that was started, keyed by ProfileId; profiles
        /// skipped for an empty TableUri get no entry.
        /// </summary>
        private readonly List<(string profile, bool isSucceed)> _azureInfo = new List<(string profile, bool isSucceed)>();

        /// <summary>
        /// Refresh Azure Devices, each one's connection worked out from the table (oldAzureDevice,
        /// the stored Azure devices, gives the status kept just after a client's update), with
        /// whether each active profile's table was read.
        /// </summary>
        public async Task<(List<DeviceData> azureDeviceRefreshedDataList, List<(string profile, bool isSucceed)> azureInfo)> RefreshAzureDevices(
            List<DeviceData> oldAzureDevice, ConfigurationControl config, List<DeviceData> devList, CancellationToken cancelToken, CommunicationTarget target, int connectionMax = 1000)
        {
            // Must be assigned before the inner call, because the Azure tasks read the field when
            // they run rather than taking it as an argument.
            _oldAzureDevice = oldAzureDevice;
            var list = await RefreshAzureDevices(config, devList, cancelToken, target, connectionMax).ConfigureAwait(false);
            // The returned info is the instance list itself, so it also holds entries from earlier
            // calls on this instance.
            return (list, _azureInfo);
        }

        /// <summary>
        /// Refresh Azure Devices
        /// </summary>
        /// <param name="config"></param>
        /// <param name="devList"></param>
        /// <param name="cancelToken"></param>
        /// <param name="target"></param>
        /// <param name="connectionMax"></param>
        /// <returns></returns>
        public async Task<List<DeviceData>> RefreshAzureDevices(ConfigurationControl config, List<DeviceData> devList, CancellationToken cancelToken, CommunicationTarget target, int connectionMax = 1000)
        {
            // SNMP settings stay at their defaults here; RefreshDevices does not read the Enable
            // flags, so these settings still reach DiscoverNetwork if devList holds network
            // devices and target allows network.
            var snmpCfg = new SnmpConfig
            {
            };

            // Timeout and ConnectionMax are left unset, so DiscoverNetwork would get the
            // DiscoverParam default timeout; only AzureProfileList, Proxy and AzureMode feed the
            // Azure branch.
            DiscoverParam<int> discoverParam = new DiscoverParam<int>
            {
                EnableBroadcast = false,
                EnableUnicast = false,
                EnableAgent = false,
                EnableUsb = false,
                Cancel = cancelToken,
                UseConnectionIp = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseConnectedIp,
                AzureProfileList = config.SectionAzureProfile,
                Proxy = ProxyHelper.CreateWebProxy(config.SectionProxy),
                AzureMode = config.SectionAzureConnect.Mode
            };

            try
            {
                // connectionMax is not forwarded, so RefreshDevices runs with its own default of
                // 1000.
                return await RefreshDevices(
                        devList,
                        discoverParam,
                        snmpCfg,
                        config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                        target)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including the ThrowIfCancellationRequested calls inside
                // RefreshDevices, ends here as an empty list, so callers see the same result as
                // for no devices found.
                Logger.Inform(LogCategory.Default, "Refresh function was canceled.");
                return new List<DeviceData>();
            }
            catch (Exception ex)
            {
                // A faulted discovery task surfaces here through task.Result as an
                // AggregateException; only its message is logged and an empty list is returned.
                Logger.Inform(LogCategory.Default, ex.Message ?? "");
                return new List<DeviceData>();
            }
        }


        /// <summary>
        /// Refresh Local Devices
        /// </summary>
        /// <param name="config"></param>
        /// <param name="devList"></param>
        /// <param name="cancelToken"></param>
        /// <param name="target"></param>
        /// <param name="connectionMax"></param>
        public async Task<List<DeviceData>> RefreshLocalDevices(ConfigurationControl config, List<DeviceData> devList, CancellationToken cancelToken, CommunicationTarget target, int connectionMax = 1000)
        {
            var snmpCfg = new SnmpConfig();
            // Fills the SNMP settings used by the unicast network search from the configured SNMP
            // section.
            config.SectionSnmp.ConvertToSnmpConfig(snmpCfg);

            var ipRangeList = new List<IpRange>();
            // Each configured start and end pair becomes one IpRange, in configuration order.
            config.SectionDeviceTargetIpRanges.ForEach(x => { ipRangeList.Add(new IpRange(x.Start, x.End)); });

            // AzureProfileList is set to an empty list so the Azure branch in RefreshDevices finds
            // no active profile and starts no table reads.
            DiscoverParam<int> discoverParam = new DiscoverParam<int>
            {
                Broadcast = config.SectionDeviceTarget.BroadcastAddresses,
                Unicast = config.SectionDeviceTarget.UnicastAddresses,
                IpRange = ipRangeList,
                ConnectionMax = config.SectionPreferences.ConnectionMax,
                Agent = config.SectionDeviceTarget.SolvadexAddresses,
                AgentPort = config.SectionDeviceTarget.SolvadexPort,
                EnableBroadcast = config.SectionDeviceTarget.EnableBroadcast,
                EnableUnicast = config.SectionDeviceTarget.EnableUnicast,
                EnableAgent = config.SectionDeviceTarget.EnableSolvadex,
                EnableUsb = config.SectionDeviceTarget.EnableUsb,
                Timeout = config.SectionSnmp.Timeout,
                Cancel = cancelToken,
                UseConnectionIp = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseConnectedIp,
                AzureProfileList = new List<ConfigurationSectionAzureProfile>()
            };

            try
            {
                return await RefreshDevices(devList, discoverParam, snmpCfg, config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename, target).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Logger.Inform(LogCategory.Default, "Refresh function was canceled.");
                return new List<DeviceData>();
            }
            catch (Exception ex)
            {
                Logger.Inform(LogCategory.Default, ex.Message ?? "");
                return new List<DeviceData>();
            }
        }

        /// <summary>
        /// Refresh Devices
        /// </summary>
        /// <param name="listDevice"></param>
        /// <param name="param"></param>
        /// <param name="snmpCfg"></param>
        /// <param name="useNodeName"></param>
        /// <param name="target"></param>
        /// <param name="connectionMax"></param>
        private async Task<List<DeviceData>> RefreshDevices(List<DeviceData> listDevice, DiscoverParam<int> param, SnmpConfig snmpCfg, bool useNodeName, CommunicationTarget target, int connectionMax = 1000)
        {
            // Each task yields a status code and a device list; only the device list (Item2) is
            // gathered after the wait.
            List<Task<Tuple<int, List<DeviceData>>>> taskDiscover = new List<Task<Tuple<int, List<DeviceData>>>>();

            #region USB
            // USB discovery starts only when the stored list holds a USB device and the target
            // allows USB; two USB discovery tasks are then queued.
            if (listDevice.Where(x => x.CommunicationType == CommunicationType.Usb).ToList().Count > 0)
            {
                if (target == CommunicationTarget.Both || target == CommunicationTarget.Usb)
                {
                    taskDiscover.Add(
                        Task.Run(async () => await DiscoverUsb.Discover(string.Empty, string.Empty).ConfigureAwait(false)));
                    taskDiscover.Add(
                        Task.Run(async () => await DiscoverAdsUsb.Discover().ConfigureAwait(false)));
                }
            }
            #endregion

            // Builds the unicast address list from stored network devices, leaving out APIPA and
            // Azure-connected ones, since those are not queried by address.
            List<string> addressList = listDevice
                .Where(x => x.CommunicationType == CommunicationType.Network)
                .Where(x =>
                    (x.ApipaFlag != true) &&
                    (x.ConnectionType != ConnectionType.Azure) &&
                    (x.ConnectionType != ConnectionType.AzureIot))
                .Select(x =>
                {
                    // The Select runs lazily during ToList, so cancellation is checked once per
                    // device, before any name lookup.
                    param.Cancel.ThrowIfCancellationRequested();

                    if (useNodeName)
                    {
                        // With node names in use, the address comes from a lookup of the device's
                        // host rather than from its stored Ip.
                        return GetHostIpv4Address(x);
                    }
                    return x.Ip;
                })
                .Distinct()
                .ToList();

            #region LAN
            if (addressList.Count > 0)
            {
                if (target == CommunicationTarget.Both || target == CommunicationTarget.Network)
                {
                    addressList.ForEach(x => { Logger.Trace(LogCategory.Default, "Refresh ip : " + x); });

                    // One task covers the whole address list; the search uses the parameter
                    // timeout and connectionMax as its concurrency limit.
                    taskDiscover.Add(Task.Run(async () =>
                    {
                        DiscoverNetwork discoverNet = new DiscoverNetwork(param.Timeout);
                        return await discoverNet.SearchNetworkMachineUniCast(addressList, param.Cancel, snmpCfg, param.Progress, connectionMax, useConnectionIp: param.UseConnectionIp).ConfigureAwait(false);
                    }));
                }
            }
            #endregion

            #region Azure
            // Azure tables are read only in Master mode and only when at least one profile is
            // active.
            if (param.AzureProfileList.Any(x => x.Active) && param.AzureMode == ModeFilter.Master)
            {
                param.AzureProfileList.ForEach(x =>
                {
                    if (x.Active && !string.IsNullOrEmpty(x.TableUri))
                    {
                        taskDiscover.Add(Task.Run(async () =>
                        {
                            DiscoverAzure discoverAzure = new DiscoverAzure();
                            var isSucceed = false;
                            try
                            {
                                // The default token is passed, so param.Cancel does not stop a
                                // table read; a status of 0 in Item1 counts as success.
                                var result = await discoverAzure.RefreshDeviceFromTable(x, param.Proxy, default, _oldAzureDevice).ConfigureAwait(false);
                                isSucceed = result.Item1 == 0;
                                return result;
                            }
                            finally
                            {
                                // Several profile tasks may finish at the same moment, so adding
                                // to the shared list is locked.
                                lock (_azureInfo)
                                {
                                    _azureInfo.Add((x.ProfileId, isSucceed));
                                }
                            }
                        }));

                    }
                });
            }
            #endregion

            // Task.Delay with -1 never ends unless the token is cancelled, so this waits for every
            // task or for cancellation, whichever comes first; with no tasks, WhenAll is already
            // complete.
            await Task.WhenAny(Task.WhenAll(taskDiscover.ToArray()), Task.Delay(-1, param.Cancel)).ConfigureAwait(false);

            // On cancellation this throws before any results are read, and unfinished tasks are
            // left running.
            param.Cancel.ThrowIfCancellationRequested();

            List<DeviceData> tempDeviceList = new List<DeviceData>();
            foreach (Task<Tuple<int, List<DeviceData>>> task in taskDiscover)
            {
                // Results are appended in the order the tasks were added: USB, then network, then
                // Azure profiles.
                tempDeviceList.AddRange(task.Result.Item2.ToList());
            }

            if (param.AzureMode == ModeFilter.Master)
            {
                // Groups Azure results by MachineId and collects each copy's AzureMasterId; for
                // example, machine M seen through masters A and B gives M → [A, B].
                var tempDic = tempDeviceList
                    .Where(x => x.ConnectionType == ConnectionType.Azure || x.ConnectionType == ConnectionType.AzureIot)
                    .GroupBy(x => x.MachineId)
                    .ToDictionary(x => x.Key, x => x.Select(dev => dev.AzureMasterId).ToList());

                tempDeviceList.ForEach(x =>
                {
                    if (tempDic.ContainsKey(x.MachineId))
                    {
                        if (x.ConnectionType == ConnectionType.Azure || x.ConnectionType == ConnectionType.AzureIot)
                        {
                            var azureMasterIdList = tempDic[x.MachineId];
                            // Every Azure copy of that machine then gets the joined value, here
                            // "A,B".
                            x.AzureMasterId = string.Join(",", azureMasterIdList);
                        }
                    }
                });
            }

            Logger.Inform(LogCategory.Default, string.Format("Found {0} devices.", tempDeviceList.Count));

            return ChangeMainListStatus(tempDeviceList, listDevice, target);
        }

        /// <summary>
        /// Change Main List Status
        /// </summary>
        /// <param name="listDiscovered"></param>
        /// <param name="listDevice"></param>
        /// <param name="target"></param>
        public static List<DeviceData> ChangeMainListStatus(List<DeviceData> listDiscovered, List<DeviceData> listDevice, CommunicationTarget target)
        {
            // Keyed by MachineId; if the stored list holds two entries with the same id, the later
            // one wins.
            var mainListDevice = new Dictionary<string, DeviceData>();
            listDevice.ForEach(x => { mainListDevice[x.MachineId] = x; });

            // Before merging, every stored device in the refreshed scope is marked disconnected,
            // so only devices that answered end up connected again.
            switch (target)
            {
                case CommunicationTarget.Usb:
                    mainListDevice.Values.ToList().ForEach(x =>
                    {
                        // The USB case does not check the APIPA flag, so every stored USB device
                        // is reset.
                        if (x.CommunicationType == CommunicationType.Usb)
                        {
                            x.Connected = false;
                        }
                    });
                    break;
                case CommunicationTarget.Network:
                    mainListDevice.Values.ToList().ForEach(x =>
                    {
                        if (x.CommunicationType == CommunicationType.Network)
                        {
                            // APIPA devices keep their Connected value because they were never
                            // queried.
                            if (x.ApipaFlag != true)
                            {
                                x.Connected = false;
                            }
                        }
                    });
                    break;
                case CommunicationTarget.Both:
                default:
                    mainListDevice.Values.ToList().ForEach(x =>
                    {
                        if (x.ApipaFlag != true)
                        {
                            x.Connected = false;
                        }
                    });
                    break;
            }

            foreach (var device in listDiscovered)
            {
                // Refresh only updates known devices; a discovered device whose MachineId is not
                // stored is logged and dropped, never added.
                if (!mainListDevice.ContainsKey(device.MachineId))
                {
                    Logger.Warn(LogCategory.Default, "Device does not match. Check device's address or nodeName : " + device.Ip + ", " + device.NodeName + ", " + device.ModelName);
                    continue;
                }

                // Fields held only by the stored entry are copied onto the fresh discovery result
                // so replacing the entry does not lose them.
                device.InitialDiscoveryDate = mainListDevice[device.MachineId].InitialDiscoveryDate;
                device.ActivatedFunctions = mainListDevice[device.MachineId].ActivatedFunctions;
                device.LightSolutionNeedRecovery = mainListDevice[device.MachineId].LightSolutionNeedRecovery;

                // The stored update flag is kept only while the solution switch value is
                // unchanged; otherwise the discovered value stands.
                if (device.SolutionSwitchHexString == mainListDevice[device.MachineId].SolutionSwitchHexString)
                {
                    device.ActivatedFunctionsUpdated = mainListDevice[device.MachineId].ActivatedFunctionsUpdated;
                }

                device.UseNodeName = mainListDevice[device.MachineId].UseNodeName;
                device.NewFirmwareIsAvailableFlag = mainListDevice[device.MachineId].NewFirmwareIsAvailableFlag;
                device.LastUpdateFirmwareUpdateCheckDate = mainListDevice[device.MachineId].LastUpdateFirmwareUpdateCheckDate;
                device.SupplyUrlExits = mainListDevice[device.MachineId].SupplyUrlExits;
                device.PcRegionLanguage = mainListDevice[device.MachineId].PcRegionLanguage;

                if (device.CommunicationType == CommunicationType.Usb)
                {
                    DeviceData tempDevice = mainListDevice[device.MachineId];
                    // For standard USB connections, Location and Contact and their hex forms are
                    // kept from the stored entry instead of the discovered values.
                    if (device.ConnectionType == ConnectionType.UsbStandard)
                    {
                        device.Location = tempDevice.Location;
                        device.LocationHex = tempDevice.LocationHex;

                        device.Contact = tempDevice.Contact;
                        device.ContactHex = tempDevice.ContactHex;
                    }

                    // The stored entry is replaced by the discovered object in both branches; it
                    // is always the discovered object that holds the connection state.
                    mainListDevice[device.MachineId] = device;
                }
                else
                {
                    mainListDevice[device.MachineId] = device;
                }
            }

            // The result always has one entry per distinct stored MachineId: either the discovered
            // copy or the stored device with Connected possibly cleared.
            return mainListDevice.Values.ToList();
        }

        /// <summary>
        /// GetHostIpv4Address
        /// </summary>
        /// <param name="deviceData"></param>
        /// <returns></returns>
        private static string GetHostIpv4Address(DeviceData deviceData)
        {
            // The stored Ip is only compared against here, and the looked-up address is returned
            // even when they differ.
            string hostIp = IpUtil.GetHostIpv4Address(deviceData);

            // 警告出力
            if (hostIp != deviceData.Ip)
            {
                Logger.Warn(LogCategory.Default, "Ip address has been changed(" + deviceData.Ip + "→" + hostIp + "). Check your device. " + deviceData.Ip + ", " + deviceData.NodeName + ", " + deviceData.ModelName);
            }

            return hostIp;
        }
    }
}
