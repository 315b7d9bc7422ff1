namespace Umbrella.PF.BusinessLogic.UsbControl
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Umbrella.Common.Data;
    using Umbrella.Common.Data.Device;
    using Umbrella.Common.Data.Log;
    using Umbrella.Common.Data.Result;
    using Umbrella.PF.Protocol.UsbPort;

    /// <summary>
    /// PJL Util.
    /// </summary>
    public static class PjlUtil
    {
        /// <summary>
        /// List.
        /// </summary>
        /// <param name="devices">device list.</param>
        /// <param name="results">result list.</param>
        /// <param name="category">Log category.</param>
        /// <returns>Asynchronous task.</returns>
        public static async Task ExecuteWriteStatusAsync(List<DeviceData> devices, List<UmbrellaCallbackResult> results, LogCategory category = LogCategory.PjlUsbUtil)
        {
            // Forwards to the control-layer PjlUtil with the same device list, result list and log
            // category.
            await Control.UsbControl.PjlUtil.ExecuteWriteStatusAsync(devices, results, category).ConfigureAwait(false);
        }

        /// <summary>
        /// Single.
        /// </summary>
        /// <param name="device">device.</param>
        /// <param name="category">Log category.</param>
        public static void ExecuteWriteStatus(DeviceData device, LogCategory category = LogCategory.PjlUsbUtil)
        {
            // Forwards one device to the control-layer PjlUtil; the default log category is
            // PjlUsbUtil unless the caller passes another.
            Control.UsbControl.PjlUtil.ExecuteWriteStatus(device, category);
        }
    }
}
