using System.Collections.Generic;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util.OAuth;
using Umbrella.PF.Control.ConnectionErrorDevice;

namespace Umbrella.PF.BusinessLogic.ConnectionErrorDevice
{
    /// <summary>
    /// Forwards the connection-error report to the control layer.
    /// </summary>
    public class ConnectionErrorDevice
    {
        /// <summary>
        /// A new control object for each call; the tuple comes back as the control layer returns
        /// it: result, device list, and devices with connection errors.
        /// </summary>
        public async Task<(ConnectionErrorDeviceResult result, List<DeviceData> deviceDataList, List<DeviceData> connectionErrorDeviceList)> DoConnectionErrorDevice(ConfigurationControl config, List<DeviceData> deviceDataList, OAuthUtil oauthUtil)
        {
            return await new Control.ConnectionErrorDevice.ConnectionErrorDevice().ConnectionErrorDeviceControl(config, deviceDataList, oauthUtil).ConfigureAwait(false);
        }
    }
}
