/*
 * Outcome of checking an IP address list; zero means Success.
 */
namespace Umbrella.Common.Util
{
    public enum IpAddressListCheckResult
    {
        Success = 0,
        OverSpecifiedDeviceMaxCountError = 1,
        OtherError = 2,
    }
}
