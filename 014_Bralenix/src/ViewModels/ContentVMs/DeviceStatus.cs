/*
 * Device status filter; All is zero, the default value.
 */
namespace Bralenix.ViewModels.ContentVMs
{
    public enum DeviceStatus
    {
        All = 0,

        Warning = 1,

        Ready = 2,

        Error = 3,

        ConnectionError = 4,

        UnConfigured = 5,
    }
}
