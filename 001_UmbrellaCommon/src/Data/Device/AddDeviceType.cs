/*
 * Ways to add a device, with None = 0 as the default value.
 */
namespace Umbrella.Common.Data.Device
{
    public enum AddDeviceType
    {
        None = 0,
        SerialNumber = 1,
        IpAddress = 2,
        MacAddress = 3,
        ModelName = 4
    }
}
