using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;
using MibId = Umbrella.Common.Util.MibUtil.MibId;

namespace Umbrella.PF.Control.Discovery
{
    /// <summary>
    /// SNMP device search on the network: by unicast to a list of addresses, or by broadcast. Each
    /// address that answers is read for the device MIBs, which DiscoverAzure.ParseDeviceData turns
    /// into a DeviceData; an address that does not answer, or answers without a model name, is not
    /// a device.
    /// </summary>
    public class DiscoverNetwork
    {
        /// <summary>MIBs read from each device; the hex ones are kept as hex text.</summary>
        internal static readonly MibId[] DeviceMibIds =
        {
            MibId.Ip4Address, MibId.MacAddress, MibId.NodeName, MibId.ModelName, MibId.Serial,
            MibId.NetUserName, MibId.NetModelName, MibId.PanelString, MibId.UstatusCode,
            MibId.CurrentLocalization, MibId.Location, MibId.Contact, MibId.BrotherOnlineSupportInfo,
            MibId.BrotherOnlineRequestStatus, MibId.BrInfoMaintenance, MibId.BrInfoMaintenance2,
            MibId.FirmwareInformation, MibId.SubFirmwareInformation, MibId.PrintCounter, MibId.SchemaVersion,
            MibId.NetSubnetMask, MibId.NetGateway, MibId.BootMethod, MibId.CryptoPjlIndex,
            MibId.CustomUiSupportInformation, MibId.CustomUiLockState, MibId.CustomUiVersion,
            MibId.PasswordPolicyMininumLength, MibId.BrInfoSupplyType, MibId.LightSolutionVersion,
            MibId.Preference, MibId.Ews443Enabled, MibId.Ews80Enabled, MibId.Ews8080Enabled,
            MibId.DeviceStatusColorTheme, MibId.EventType, MibId.EventCode, MibId.PhoenixCapability,
        };

        internal static readonly MibId[] HexMibIds = { MibId.MacAddress, MibId.BrInfoMaintenance, MibId.BrInfoMaintenance2, MibId.Preference, MibId.PhoenixCapability };

        /// <summary>
        /// Search timeout in seconds (DiscoverParam.Timeout). Each SNMP request waits as the SNMP
        /// settings say, which come from the same setting.
        /// </summary>
        private readonly int _timeout;

        public DiscoverNetwork()
        {
        }

        public DiscoverNetwork(int timeout)
        {
            _timeout = timeout;
        }

        /// <summary>Broadcast search; each device found is handed to callbackAction.</summary>
        public async Task<(int TargetCount, int DeviceCount)> SearchNetworkMachineAsync(
            Action<DeviceData> callbackAction, List<string> broadcastList, SnmpConfig cfg)
        {
            var (_, devices) = await SearchNetworkMachine(broadcastList, cfg, CancellationToken.None).ConfigureAwait(false);
            devices.ForEach(callbackAction);
            return (broadcastList.Count, devices.Count);
        }

        /// <summary>Unicast search; each device is handed to callbackAction as soon as it is read.</summary>
        public async Task<(int TargetCount, int DeviceCount)> SearchNetworkMachineUniCastAsync(
            Action<DeviceData> callbackAction, List<string> ipList, CancellationToken token, SnmpConfig cfg,
            IProgress<int> progress, int connectionMax)
        {
            var count = 0;
            await ReadDevices(ipList, token, cfg, progress, connectionMax, false, false, device =>
            {
                Interlocked.Increment(ref count);
                callbackAction(device);
            }).ConfigureAwait(false);
            return (ipList.Count, count);
        }

        /// <summary>Broadcast search: every address that answers the broadcast get is then read as a device.</summary>
        public async Task<Tuple<int, List<DeviceData>>> SearchNetworkMachine(
            List<string> broadcastList, SnmpConfig cfg, CancellationToken token, int connectionMax = 1_000, bool useConnectionIp = false)
        {
            List<string> found;
            using (var snmp = new SnmpManagerWrapperWithCancel(cfg, token))
            {
                found = snmp.BroadcastGet(broadcastList, new List<string> { MibUtil.ConvertMibId2Oid(MibId.ModelName) })
                    .Where(x => x.ErrSts == 0 && !string.IsNullOrEmpty(x.Address))
                    .Select(x => x.Address).Distinct().ToList();
            }

            return await SearchNetworkMachineUniCast(found, token, cfg, null, connectionMax, true, useConnectionIp).ConfigureAwait(false);
        }

        /// <summary>
        /// Unicast search of ipList. isDiscovery reads what only a discovery reads (the encrypted
        /// PJL index); a refresh leaves it. Item1 is 0; Item2 the devices that answered.
        /// </summary>
        public async Task<Tuple<int, List<DeviceData>>> SearchNetworkMachineUniCast(
            List<string> ipList, CancellationToken token, SnmpConfig cfg, IProgress<int> progress,
            int connectionMax = 1_000, bool isDiscovery = false, bool useConnectionIp = false)
        {
            var devices = new List<DeviceData>();
            await ReadDevices(ipList, token, cfg, progress, connectionMax, isDiscovery, useConnectionIp, device =>
            {
                lock (devices)
                {
                    devices.Add(device);
                }
            }).ConfigureAwait(false);
            return new Tuple<int, List<DeviceData>>(0, devices);
        }

        /// <summary>
        /// Reads the device MIBs of each address in ipList into devices (keyed by address),
        /// replacing each entry with what was read; an address that gives no device is removed.
        /// </summary>
        protected async Task GetDeviceInfo(Dictionary<string, DeviceData> devices, List<string> ipList,
            CancellationToken token, SnmpConfig cfg, int connectionMax = 1_000, bool useConnectedIp = false)
        {
            var read = new Dictionary<string, DeviceData>();
            await ReadDevices(ipList, token, cfg, null, connectionMax, true, useConnectedIp, device =>
            {
                lock (read)
                {
                    read[device.Ip] = device;
                }
            }, true).ConfigureAwait(false);

            foreach (var ip in ipList)
            {
                if (read.TryGetValue(ip, out var device))
                {
                    devices[ip] = device;
                }
                else
                {
                    devices.Remove(ip);
                }
            }
        }

        private async Task ReadDevices(List<string> ipList, CancellationToken token, SnmpConfig cfg, IProgress<int> progress,
            int connectionMax, bool isDiscovery, bool useConnectedIp, Action<DeviceData> found, bool keyByAddress = false)
        {
            var done = 0;
            using (var gate = new SemaphoreSlim(Math.Max(1, connectionMax)))
            {
                await Task.WhenAll(ipList.Select(async ip =>
                {
                    await gate.WaitAsync(token).ConfigureAwait(false);
                    try
                    {
                        var device = await ReadDevice(ip, cfg, token, isDiscovery).ConfigureAwait(false);
                        if (device != null)
                        {
                            if (useConnectedIp || keyByAddress || string.IsNullOrEmpty(device.Ip))
                            {
                                device.Ip = ip;
                            }

                            found(device);
                        }
                    }
                    finally
                    {
                        gate.Release();
                        progress?.Report(Interlocked.Increment(ref done));
                    }
                })).ConfigureAwait(false);
            }

            token.ThrowIfCancellationRequested();
        }

        /// <summary>The device at ip, or null when it does not answer or has no model name.</summary>
        private async Task<DeviceData> ReadDevice(string ip, SnmpConfig cfg, CancellationToken token, bool isDiscovery)
        {
            var oidIds = DeviceMibIds.ToDictionary(MibUtil.ConvertMibId2Oid, x => x);
            List<OidData> values;
            using (var snmp = new SnmpManagerWrapperWithCancel(cfg, token))
            {
                var (_, result) = await snmp.GetV2V3(ip, oidIds.Keys.ToList()).ConfigureAwait(false);
                values = result;

                if (values != null && values.Any(x => x.Oid == MibUtil.ConvertMibId2Oid(MibId.CurrentLocalization) && x.Status == 0))
                {
                    // The charset of the current localization is one row of SupportedLocalizations.
                    var current = values.First(x => x.Oid == MibUtil.ConvertMibId2Oid(MibId.CurrentLocalization)).StringValue;
                    var (_, charset) = await snmp.GetV2V3(ip, new List<string> { MibUtil.ConvertMibId2Oid(MibId.SupportedLocalizations) + "." + current }).ConfigureAwait(false);
                    values.AddRange(charset ?? new List<OidData>());
                }
            }

            if (values == null || !values.Any(x => x.Status == 0))
            {
                return null;
            }

            var oids = new Dictionary<string, string>();
            foreach (var value in values.Where(x => x.Status == 0 && x.Oid != null))
            {
                var hex = oidIds.TryGetValue(value.Oid, out var id) && HexMibIds.Contains(id);
                oids[value.Oid] = hex ? value.HexValue : value.StringValue;
            }

            var device = new DiscoverAzure().ParseDeviceData(oids, ConnectionType.Network, !isDiscovery);
            if (string.IsNullOrEmpty(device.ModelName))
            {
                return null;
            }

            device.CommunicationType = CommunicationType.Network;
            return device;
        }
    }
}
