using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Discovery;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.BusinessLogic.Contents;

namespace Umbrella.PF.BusinessLogic.Discovery
{
    /// <summary>
    /// Adds given devices: by address (the discovery's unicast search over those addresses only), the
    /// ones on USB, or known Azure devices read again from their tables.
    /// </summary>
    public class AddDevices : Discovery
    {
        public Task<int> AddDevicesAsync(List<string> addList, Action<DeviceData> callbackAction, ConfigurationControl config, CancellationToken cancelToken)
        {
            var param = CreateDiscoverParam(config, cancelToken);
            // Only the unicast search runs. Broadcast, agent and USB are off, so only the given
            // addresses are asked.
            param.EnableBroadcast = param.EnableAgent = param.EnableUsb = false;
            param.EnableUnicast = true;
            param.Unicast = addList;
            // Empty lists override the configured IP ranges and Azure profiles, so neither is
            // searched.
            param.IpRange = new List<IpRange>();
            param.AzureProfileList = new List<ConfigurationSectionAzureProfile>();
            return DiscoverDeviceAsync(callbackAction, param, CreateSnmpConfig(config));
        }

        public Task<int> AddDevicesUsbAsync(Action<DeviceData> callbackAction, CancellationToken cancelToken)
        {
            // A USB-only search that reads no configuration, so SNMP uses default settings and no
            // Azure profile is searched.
            var param = new DiscoverParam<int> { EnableUsb = true, Cancel = cancelToken, AzureProfileList = new List<ConfigurationSectionAzureProfile>() };
            return DiscoverDeviceAsync(callbackAction, param, new SnmpConfig());
        }

        public static Task<List<DeviceData>> AddDevicesAzureAsync(List<DeviceData> devList, DiscoverParam<int> param, CancellationToken cancelToken, ConfigurationControl config)
        {
            // Of param only ConnectionMax is used, as the limit of concurrent reads.
            return new Refresh().RefreshAzureDevices(config, devList, cancelToken, CommunicationTarget.Network, param.ConnectionMax);
        }
    }
}
