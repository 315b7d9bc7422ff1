/*
 * Pages of the application settings. Preferences is an alias holding General's value, so the two
 * compare equal and one switch cannot have a case for each.
 */
namespace Bralenix.Services
{
    public enum ApplicationSettingType
    {
        General,
        AzureConnect,
        DeviceDiscovery,
        Network,
        EmailServer,
        Security,
        SendDeviceLog,
        SendDeviceStatus,
        SendDeviceList,
        ConnectionError,
        DeviceMasterSettings,
        ManageCertificate,
        SendApplicationLog,
        Information,
        Tools,
        BackupAndRestore,
        Solution,
        // The preferences (general) page, where a client's settings open.
        Preferences = General
    }
}
