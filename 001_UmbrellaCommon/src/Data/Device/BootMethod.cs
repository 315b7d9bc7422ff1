/*
 * Device boot methods; the values are sparse, and Unknown = -1 stands for an unrecognized method.
 */
namespace Umbrella.Common.Data.Device
{
    public enum BootMethod
    {
        Unknown = -1,
        Auto = 0,
        Dhcp = 3,
        Bootp = 5,
        Rarp = 6,
        Static = 7
    }
}
