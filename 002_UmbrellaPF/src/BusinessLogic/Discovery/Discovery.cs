/*
 * Collects devices from several sources (USB, SNMP broadcast, unicast address lists, an agent
 * address list and Azure table profiles), using settings read from a ConfigurationControl. The
 * public entry points build a DiscoverParam and an SnmpConfig and pass them to one of two workers.
 * DiscoverDevice waits for every source and merges the returned lists. The protected
 * DiscoverDeviceAsync streams each device through a callback and returns a count. Both workers
 * start every enabled source at once, then wait until all finish or the cancellation token fires.
 * The _oldAzureDevice field carries stored Azure devices from DiscoverAzureDevice into the Azure
 * table tasks that DiscoverDevice starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Discovery;
using Umbrella.Common.Data.OtherDeviceDefinitionData;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Discovery;
using Umbrella.PF.Control.UsbControl;
using Umbrella.Common.Data.Proxy;

namespace Umbrella.PF.BusinessLogic.Discovery
{
    /// <summary>
    /// This class performs device discovery.
    /// </summary>
    public class Discovery
    {
        /// <summary>
        /// Written on every call to the three-argument DiscoverAzureDevice and read later inside
        /// the Azure table tasks of DiscoverDevice, so it holds whatever the most recent call
        /// stored.
        /// </summary>
        private List<DeviceData> _oldAzureDevice;
        
        /// <summary>
        /// Start looking for Azure table device based on DiscoverParam and SnmpConfig..
        /// </summary>
        /// <param name="config">ConfigurationControl object</param>
        /// <param name="cancelToken">cancelToken</param>
        public async Task<List<DeviceData>> DiscoverAzureDevice(ConfigurationControl config, CancellationToken cancelToken)
        {
            // Passing null replaces any stored device list left by an earlier call on this
            // instance.
            return await DiscoverAzureDevice(null, config, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The Azure devices found, each one's connection worked out from the table; oldAzureDevice
        /// (the stored Azure devices) gives the status kept just after a client's update.
        /// </summary>
        public async Task<List<DeviceData>> DiscoverAzureDevice(List<DeviceData> oldAzureDevice, ConfigurationControl config, CancellationToken cancelToken)
        {
            _oldAzureDevice = oldAzureDevice;
            // A default SnmpConfig is enough here because every SNMP-based source is disabled
            // below; it only has to be non-null to pass DiscoverDevice's null check.
            SnmpConfig snmpCfg = new SnmpConfig();

            // With the USB, broadcast, unicast and agent flags all false, DiscoverDevice can start
            // only Azure table searches. It starts them only when AzureMode is Master and a
            // profile is active with a non-empty TableUri; otherwise the result is an empty list.
            DiscoverParam<int> param = new DiscoverParam<int>()
            {
                EnableBroadcast = false,
                EnableUnicast = false,
                EnableAgent = false,
                EnableUsb = false,
                Cancel = cancelToken,
                AzureProfileList = config.SectionAzureProfile,
                Proxy = ProxyHelper.CreateWebProxy(config.SectionProxy),
                AzureMode = config.SectionAzureConnect.Mode
            };

            // Gives an empty list, not null, when the search is cancelled or any source throws.
            return await DiscoverDevice(param, snmpCfg).ConfigureAwait(false);
        }

        /// <summary>
        /// Start looking for local device based on DiscoverParam and SnmpConfig..
        /// </summary>
        /// <param name="config">ConfigurationControl object</param>
        /// <param name="cancelToken">cancelToken</param>
        public async Task<List<DeviceData>> DiscoverLocalDevice(ConfigurationControl config, CancellationToken cancelToken)
        {
            SnmpConfig snmpCfg = new SnmpConfig();
            // Copies the SNMP settings section into the fresh SnmpConfig that the network and
            // agent searches receive.
            config.SectionSnmp.ConvertToSnmpConfig(snmpCfg);

            List<IpRange> ipRangeList = new List<IpRange>();

            // Each configured range becomes an IpRange that is later turned into "start-end" text
            // for address parsing.
            config.SectionDeviceTargetIpRanges.ForEach(x => {
                ipRangeList.Add(new IpRange(x.Start, x.End));
            });

            // The Azure profile list is set to an empty list so DiscoverDevice's Any check is
            // false and no Azure search starts. A null list here would make that check throw.
            DiscoverParam<int> param = new DiscoverParam<int>()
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
                AzureProfileList = new List<ConfigurationSectionAzureProfile>(),
            };

            // Returns the merged list, which is empty if the search was cancelled or any source
            // failed.
            return await DiscoverDevice(param, snmpCfg).ConfigureAwait(false);
        }




        /// <summary>
        /// Start the device discovery.
        /// Based on DiscoverParam and SnmpConfig..
        /// The discovered devices are reported by callback function.
        /// </summary>
        /// <param name="callbackAction"> The callback Action </param>
        /// <param name="config"></param>
        /// <param name="cancelToken"></param>
        public async Task<int> DiscoverDeviceAsync(Action<DeviceData> callbackAction, ConfigurationControl config, CancellationToken cancelToken)
        {
            SnmpConfig snmpCfg = CreateSnmpConfig(config);
            // Unlike DiscoverLocalDevice, this param also carries Azure profiles, proxy and mode,
            // but the callback worker never reads them, so no Azure search runs on this path.
            DiscoverParam<int> param = CreateDiscoverParam(config, cancelToken);

            // Holds every device already reported, across all sources, so duplicates found by
            // different searches are dropped.
            List<DeviceData> devices = new List<DeviceData>();

            // A device that is received repeatedly is reported to the callback only once.
            return await DiscoverDeviceAsync(
                (device) =>
                {
                    // Contains relies on DeviceData equality. The list is touched from whichever
                    // search thread calls back, so it is guarded by a lock.
                    bool isNew;
                    lock (devices)
                    {
                        isNew = !devices.Contains(device);
                        if (isNew)
                        {
                            devices.Add(device);
                        }
                    }
                    if (isNew)
                    {
                        // The callback runs outside the lock, so a slow callback does not hold up
                        // other search threads. It can therefore be entered from several threads
                        // at the same time.
                        callbackAction(device);
                    }
                }, 
                param, snmpCfg).ConfigureAwait(false);
        }

        /// <summary>
        /// Performs the same settings conversion as DiscoverLocalDevice, exposed so callers can
        /// build the config separately.
        /// </summary>
        public SnmpConfig CreateSnmpConfig(ConfigurationControl config)
        {            
            SnmpConfig snmpCfg = new SnmpConfig();
            config.SectionSnmp.ConvertToSnmpConfig(snmpCfg);

            return snmpCfg;
        }

        /// <summary>
        /// Create DiscoverParam
        /// </summary>
        /// <param name="config"></param>
        /// <param name="cancelToken"></param>
        public DiscoverParam<int> CreateDiscoverParam(ConfigurationControl config, CancellationToken cancelToken)
        {
            List<IpRange> ipRangeList = new List<IpRange>();

            config.SectionDeviceTargetIpRanges.ForEach(x => {
                ipRangeList.Add(new IpRange(x.Start, x.End));
            });

            // Differs from the param built in DiscoverLocalDevice by filling in Azure profiles,
            // the web proxy and the Azure connect mode.
            return new DiscoverParam<int>()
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
                AzureProfileList = config.SectionAzureProfile,
                Proxy = ProxyHelper.CreateWebProxy(config.SectionProxy),
                AzureMode = config.SectionAzureConnect.Mode,
            };
        }
        
        /// <summary>
        /// Start the device discovery.
        /// Based on DiscoverParam and SnmpConfig..
        /// The discovered devices are reported by callback function.
        /// </summary>
        /// <param name="callbackAction"></param>
        /// <param name="param"></param>
        /// <param name="snmpCfg"></param>
        /// <returns>Returns the number of devices discovered.</returns>
        protected async Task<int> DiscoverDeviceAsync(Action<DeviceData> callbackAction, DiscoverParam<int> param, SnmpConfig snmpCfg)
        {
            try
            {
                // Missing input returns 0 without starting any search or loading definition files.
                if (param == null || snmpCfg == null)
                {
                    return 0;
                }
                                            
                // Loads the other-device definition files from the application folder and the user
                // data folder each time, before any search task is started.
                OtherDeviceDefinitionDataManager.GetFile(
                    AppInfo.OtherDeviceDefinitionDataFolder,
                    AppInfo.GetDataFolder(AppInfo.Pro4RegistrySubPath) + AppInfo.OtherDeviceDefinitionUserDataFolder);

                // Each source reports a pair of counts; only DeviceCount is summed into the return
                // value.
                List<Task<(int TargetCount, int DeviceCount)>> tasks = new List<Task<(int TargetCount, int DeviceCount)>>();

                // USB
                if (param.EnableUsb && param.Cancel.IsCancellationRequested == false)
                {
                    // The forced-driver setting picks the driver-based USB search; otherwise the
                    // variant without the driver runs. Both branches add the same ADS USB search.
                    if (UsbSwitcher.GetForceDriver() == true)
                    {
                        tasks.Add(DiscoverUsb.SearchUsbDevicesAsync(callbackAction));
                        tasks.Add(DiscoverAdsUsb.SearchAdsUsbDeviceAsync(callbackAction));
                    }
                    else
                    {
                        tasks.Add(DiscoverUsb.SearchUsbDevicesWoDriverAsync(callbackAction));
                        tasks.Add(DiscoverAdsUsb.SearchAdsUsbDeviceAsync(callbackAction));
                    }
                }

                // Broadcast
                if (param.EnableBroadcast && param.Broadcast.Count > 0)
                {
                    DiscoverNetwork broadcast = new DiscoverNetwork(param.Timeout);
                    // This broadcast search is not given the cancellation token, unlike the
                    // list-returning version in DiscoverDevice.
                    tasks.Add(broadcast.SearchNetworkMachineAsync(callbackAction, param.Broadcast, snmpCfg));
                }

                // Unicast
                if (param.EnableUnicast == true && (param.Unicast.Count > 0 || param.IpRange.Count > 0))
                {
                    List<string> targetList = param.IpRange.Select(x => x.Start + "-" + x.End).ToList();
                    targetList.AddRange(param.Unicast);

                    var (result, parseIpList) = IpUtil.CheckIpv4AddressList(targetList, true);
                    // Results other than Success and TooManyDevices skip the unicast search
                    // without logging.
                    if (result == CheckIpv4AddressListResult.Success)
                    {
                        DiscoverNetwork unicast = new DiscoverNetwork(param.Timeout);
                        tasks.Add(unicast.SearchNetworkMachineUniCastAsync(callbackAction, parseIpList, param.Cancel, snmpCfg, param.Progress, param.ConnectionMax));
                    }
                    else if (result == CheckIpv4AddressListResult.TooManyDevices)
                    {
                        // Only a warning is logged; the other enabled sources still run.
                        Logger.Warn(LogCategory.Discovery,
                            String.Format("Too many devices were specified (the maximum is {0}).", IpUtil.MaxDevice));
                    }
                }

                // Agent(from Address books.)
                if (param.EnableAgent && param.Agent.Count > 0)
                {
                    DiscoverAgent agent = new DiscoverAgent(param.Timeout, param.AgentPort);
                    tasks.Add(agent.SearchSolvaDexAsync(callbackAction, param.Agent, snmpCfg, param.Cancel));
                }

                // Cancellation at this point leaves the already started tasks running. The
                // exception is caught below and 0 is returned.
                param.Cancel.ThrowIfCancellationRequested();
                // The infinite delay completes only when the token is cancelled, so this wait ends
                // when all tasks finish or on cancellation, whichever comes first. WhenAny does
                // not throw for a faulted task.
                await Task.WhenAny(
                Task.WhenAll(tasks.ToArray()),
                Task.Delay(Timeout.Infinite, param.Cancel)).ConfigureAwait(false);

                // After cancellation, this throws so that partial counts are not summed.
                param.Cancel.ThrowIfCancellationRequested();
                // For example, USB returning (3, 2) and broadcast returning (10, 4) gives 6. A
                // faulted task makes Result throw, which the catch turns into 0.
                return tasks.Select(t => t.Result.DeviceCount).Sum();
            }
            catch (Exception e)
            { 
                // Every failure, including cancellation, is logged at debug level and reported as
                // 0. Devices already passed to the callback stay reported.
                Logger.Debug(LogCategory.Discovery, e.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Returns null only for a null param or SnmpConfig; otherwise it returns a list, which is
        /// empty after cancellation or any error.
        /// </summary>
        private async Task<List<DeviceData>> DiscoverDevice(DiscoverParam<int> param, SnmpConfig snmpCfg)
        {
            List<DeviceData> merged = new List<DeviceData>();

            if (param == null || snmpCfg == null)
            {
                return null;
            }

            try
            {
                // Item2 of each result holds the found devices; Item1 is not read here.
                List<Task<Tuple<int, List<DeviceData>>>> tasks = new List<Task<Tuple<int, List<DeviceData>>>>();

                // USB
                if (param.EnableUsb)
                {
                    // Task.Run puts each search on the thread pool so that all enabled sources run
                    // concurrently.
                    tasks.Add(Task.Run(async () =>
                    {
                        return await DiscoverUsb.Discover("", "").ConfigureAwait(false);
                    }));

                    tasks.Add(Task.Run(async () =>
                    {
                        return await DiscoverAdsUsb.Discover().ConfigureAwait(false);
                    }));
                }

                // Broadcast
                if (param.EnableBroadcast && param.Broadcast.Count > 0)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        DiscoverNetwork discoverNetwork = new DiscoverNetwork(param.Timeout);

                        // Unlike the callback path, this broadcast search receives the token, the
                        // connection limit and the UseConnectionIp setting.
                        return await discoverNetwork.SearchNetworkMachine(
                            param.Broadcast, snmpCfg
                            , param.Cancel, param.ConnectionMax, param.UseConnectionIp).ConfigureAwait(false);
                    }));
                }

                // Unicast
                if (param.EnableUnicast == true && (param.Unicast.Count > 0 || param.IpRange.Count > 0))
                {
                    List<string> targetList = param.IpRange.Select(x => x.Start + "-" + x.End).ToList();
                    targetList.AddRange(param.Unicast);

                    var (result, parseIpList) = IpUtil.CheckIpv4AddressList(targetList, true);
                    if (result == CheckIpv4AddressListResult.Success)
                    {
                        tasks.Add(Task.Run(async () =>
                        {
                            DiscoverNetwork discoverNetwork = new DiscoverNetwork(param.Timeout);

                            return await discoverNetwork.SearchNetworkMachineUniCast(
                                    parseIpList, param.Cancel, snmpCfg, param.Progress, 
                                    param.ConnectionMax, true, param.UseConnectionIp).ConfigureAwait(false);
                        }));
                    }
                    else if (result == CheckIpv4AddressListResult.TooManyDevices)
                    {
                        Logger.Warn(LogCategory.Discovery,
                            String.Format("Too many devices were specified (the maximum is {0}).", IpUtil.MaxDevice));
                    }
                }

                // Agent(from Address books.)
                if (param.EnableAgent && param.Agent.Count > 0)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        DiscoverAgent discoverAgent = new DiscoverAgent(param.Timeout, param.AgentPort);

                        return await discoverAgent.SearchSolvaDex(
                            param.Agent, snmpCfg, param.Cancel, param.ConnectionMax, false).ConfigureAwait(false);
                    }));
                }

                // Any on an empty profile list is false, so local discovery never reaches the
                // Azure searches.
                if(param.AzureProfileList.Any(x => x.Active) && param.AzureMode == ModeFilter.Master)
                {
                    param.AzureProfileList.ForEach(x =>
                    {
                        // Each active profile with a non-empty TableUri gets its own task; the
                        // lambda captures that profile x.
                        if (x.Active && String.IsNullOrEmpty(x.TableUri) == false)
                        {
                            tasks.Add(Task.Run(async () =>
                            {
                                DiscoverAzure discoverAzure = new DiscoverAzure();

                                // These tasks get a default token, so cancellation does not stop
                                // them. The wait below still returns when param.Cancel fires.
                                return await discoverAzure.SearchDeviceFromTable(x, param.Proxy, default(CancellationToken), _oldAzureDevice).ConfigureAwait(false);
                            }));
                        }
                    });

                }

                // Same wait as in DiscoverDeviceAsync: it ends when all tasks complete or the
                // token is cancelled.
                await Task.WhenAny(
                Task.WhenAll(tasks.ToArray()),
                Task.Delay(Timeout.Infinite, param.Cancel)).ConfigureAwait(false);

                // Throwing here sends cancellation to the handler below, so no partial list is
                // merged.
                param.Cancel.ThrowIfCancellationRequested();
                foreach (Task<Tuple<int, List<DeviceData>>> task in tasks)
                {
                    // Union keeps the first copy of each device by DeviceData equality, in task
                    // order. A faulted task makes Result throw, and the catch below then empties
                    // the whole result.
                    merged = merged.Union(task.Result.Item2).ToList();
                }

                if(param.AzureMode == ModeFilter.Master)
                {
                    // Groups the Azure-connected devices by MachineId. For example, machine M
                    // found through two profiles with AzureMasterId "A" and "B" gives the entry M
                    // → ["A", "B"].
                    Dictionary<string, List<string>> tempDic = merged.Where(x => x.ConnectionType == ConnectionType.AzureWithoutWeb || x.ConnectionType == ConnectionType.Azure)
                                                                     .GroupBy(x => x.MachineId)
                                                                     .ToDictionary(x => x.Key, x => x.Select(dev => dev.AzureMasterId).ToList());

                    // Every Azure entry for M is then set to "A,B", so each copy lists all master
                    // ids. Non-Azure entries sharing that MachineId are left unchanged by the
                    // inner check.
                    merged.ForEach(x => 
                    {
                        if (tempDic.ContainsKey(x.MachineId))
                        {
                            if (x.ConnectionType == ConnectionType.AzureWithoutWeb || x.ConnectionType == ConnectionType.Azure)
                            {                                
                                List<string> mergedTableUri = tempDic[x.MachineId];
                                x.AzureMasterId = String.Join(",", mergedTableUri);
                            }
                        }
                    });
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Inform(LogCategory.Discovery, "Discovery function was canceled.");
                // Cancellation is logged at Inform level and yields an empty list rather than
                // null.
                merged.Clear();
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Discovery, e.ToString());
                // Any other error is logged, and the whole result is discarded, even when only one
                // source failed.
                merged.Clear();
            }

            return merged;
        }
    }
}
