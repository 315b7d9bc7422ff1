/*
 * Numbers differ from DeviceStatus: Ready is 1 here but 2 there, so the two enums cannot be cast
 * into each other.
 */
namespace Bralenix.ViewModels.Dashboard
{
    public enum DashboardDeviceStatus
    {
        Others = 0,

        Ready = 1,

        Warning = 2,

        Error = 3,

        ConnectionError = 4,
    }
}
