/*
 * Returns the address text for a device: its IP for IP-connected devices, and an empty string for
 * USB devices, other types or a null device.
 */
using Umbrella.Common.Data.Device;

namespace MassDeploymentTool.ViewModels.Helper
{
    public static class DeviceDataHelper
    {
        public static string GetIPAddressOrUSB(this DeviceData self)
        {
            if (self == null)
            {
                return string.Empty;
            }

            switch (self.CommunicationType)
            {
                case CommunicationType.Ip:
                    return self.Ip;
                case CommunicationType.Usb:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
