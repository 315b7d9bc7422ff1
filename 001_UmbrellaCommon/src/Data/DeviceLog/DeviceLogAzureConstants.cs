/*
 * Holds one fixed profile name string for the Azure client device log.
 */
namespace Umbrella.Common.Data.DeviceLog
{
    public static class DeviceLogAzureConstants
    {
        public const string AzureClientProfileName = "AZURECLIENTDEVICELOGPROFILETHIJKESLBZ6UTNVLISHULTEYIPREUILARY4R89732YT68GHRUEOUIT43YHOIGREHT8O4AWEHT";
    }
}
