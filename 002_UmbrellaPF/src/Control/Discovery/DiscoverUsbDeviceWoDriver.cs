using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;

namespace Umbrella.PF.Control.Discovery
{
    /// <summary>A USB printer found without its driver: kept only when it answers PJL over the port.</summary>
    public static class DiscoverUsbDeviceWoDriver
    {
        /// <summary>The device with the model type its PJL answer tells; null when it does not answer.</summary>
        public static async Task<DeviceData> ValidateUsbDeviceProfileAsync2(DeviceData dev)
        {
            var modelType = await DeviceSearcher.GetUsbTypePjlAsync(dev.ToDeviceProfile()).ConfigureAwait(false);
            if (modelType == ModelType.NONE)
            {
                return null;
            }
            dev.ModelType = modelType;
            return dev;
        }
    }
}
