using System;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionDashBoard
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDashBoard : ConfigurationSectionBase
    {
        /// <summary>
        ///     Gets or sets the print information time range.
        /// </summary>
        /// <value>The print information time range.</value>
        [SectionKey("print_information.timerange", true)]
        [JsonProperty(PropertyName = "print_information.timerange")]
        public TimeRange PrintInfoTimeRange { get; set; }

        /// <summary>
        ///     Gets or sets the device detection time range.
        /// </summary>
        /// <value>The device detection time range.</value>
        [SectionKey("device_detection.timerange", true)]
        [JsonProperty(PropertyName = "device_detection.timerange")]
        public TimeRange DeviceDetectionTimeRange { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [firmware enable].
        /// </summary>
        /// <value><c>true</c> if [firmware enable]; otherwise, <c>false</c>.</value>
        [SectionKey("check.firmware.enable", true)]
        [JsonProperty(PropertyName = "check.firmware.enable")]
        public bool FirmwareEnable { get; set; } = true;

        /// <summary>
        ///     Gets or sets the firmware interval.
        /// </summary>
        /// <value>The firmware interval.</value>
        [SectionKey("check.firmware.interval", true)]
        [ValidationValue(0, 100)]
        [JsonProperty(PropertyName = "check.firmware.interval")]
        public int FirmwareInterval { get; set; } = 21;

        /// <summary>
        ///     Gets or sets the connection error duration day.
        /// </summary>
        /// <value>The connection error duration day.</value>
        [SectionKey("connection_error_duration_day", true)]
        [ValidationValue(1, 100)]
        [JsonProperty(PropertyName = "connection_error_duration_day")]
        public int ConnectionErrorDurationDay { get; set; } = 7;

        /// <summary>
        ///     Gets or sets the website URL.
        /// </summary>
        /// <value>The website URL.</value>
        [SectionKey("website_url")]
        [JsonProperty(PropertyName = "website_url")]
        public string WebsiteUrl { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the print information time range custom start.
        /// </summary>
        /// <value>The print information time range custom start.</value>
        [SectionKey("print_information.timerange.custom.start", true)]
        [JsonProperty(PropertyName = "print_information.timerange.custom.start")]
        public string PrintInfoTimeRangeCustomStart { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the print information time range custom end.
        /// </summary>
        /// <value>The print information time range custom end.</value>
        [SectionKey("print_information.timerange.custom.end", true)]
        [JsonProperty(PropertyName = "print_information.timerange.custom.end")]
        public string PrintInfoTimeRangeCustomEnd { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the device detection time range custom start.
        /// </summary>
        /// <value>The device detection time range custom start.</value>
        [SectionKey("device_detection.timerange.custom.start", true)]
        [JsonProperty(PropertyName = "device_detection.timerange.custom.start")]
        public string DeviceDetectionTimeRangeCustomStart { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the device detection time range custom end.
        /// </summary>
        /// <value>The device detection time range custom end.</value>
        [SectionKey("device_detection.timerange.custom.end", true)]
        [JsonProperty(PropertyName = "device_detection.timerange.custom.end")]
        public string DeviceDetectionTimeRangeCustomEnd { get; set; } = string.Empty;
    }
}
