using Livet;
using Umbrella.Common.Data.Device;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// One device of the device list: the device's data and what the list shows of it.
    /// </summary>
    public class DeviceDataVm : ViewModel
    {
        public DeviceDataVm(DeviceData data)
        {
            Data = data;
        }

        public DeviceData Data { get; private set; }
    }
}
