/*
 * Holds one device's values for the UI as strings only, so counts, levels and dates are kept as
 * text. It has no logic or checks, and each property stays null until set.
 */
namespace Umbrella.Common.Util
{
    public class DeviceDataUi
    {
        public string StatusString { get; set; }
        public string ModelName { get; set; }
        /// <summary>
        /// Four levels, one per suffix C, M, Y and K; the SubTankLevel properties below use the
        /// same suffixes.
        /// </summary>
        public string TonerInkLevelC { get; set; }
        public string TonerInkLevelM { get; set; }
        public string TonerInkLevelY { get; set; }
        public string TonerInkLevelK { get; set; }
        public string SubTankLevelC { get; set; }
        public string SubTankLevelM { get; set; }
        public string SubTankLevelY { get; set; }
        public string SubTankLevelK { get; set; }
        public string NodeName { get; set; }
        public string IpAddress { get; set; }
        public string SerialNumber { get; set; }
        public string MacAddress { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }
        /// <summary>
        /// Total, colour and monochrome page counts are separate strings, so no sum between them is
        /// enforced.
        /// </summary>
        public string TotalPageCount { get; set; }
        public string ColorPageCount { get; set; }
        public string MonochromePageCount { get; set; }
        /// <summary>
        /// The firmware version is split into a main and a sub part.
        /// </summary>
        public string FirmVersionMain { get; set; }
        public string FirmVersionSub { get; set; }
        public string UpdateDate { get; set; }
        public string DiscoverDate { get; set; }
        public string DeviceLogProfiles { get; set; }
        public string DeviceNotificationProfiles { get; set; }
        public string DeviceMasterSettingsProfile { get; set; }
        public string ActivatedFunctions { get; set; }
        public string CustomUiVersion { get; set; }
        public string CustomUiWriteLock { get; set; }
        public string BrotherOnlineStatus { get; set; }
        public string ConnectionType { get; set; }
        public string AzureProfile { get; set; }
        public string EdgeClient { get; set; }
    }
}
