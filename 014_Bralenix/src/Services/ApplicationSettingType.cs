namespace Bralenix.Services
{
    /// <summary>
    /// The pages of the application settings window.
    /// </summary>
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
        // used by 014
        Preferences
    }
}
