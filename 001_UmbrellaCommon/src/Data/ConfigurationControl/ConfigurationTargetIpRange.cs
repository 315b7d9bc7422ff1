using System;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     One [DeviceTarget.IPRange] section: an IPv4 address range searched by unicast.
    /// </summary>
    [Serializable]
    public class ConfigurationTargetIpRange : ConfigurationSectionBase
    {
        [SectionKey(ConfigConstantsDeviceTargetIpRange.RangeStart, true)]
        [ValidationRegEx(@"^((25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$")]
        public string Start { get; set; } = string.Empty;

        /// <summary>
        /// Same pattern as Start.
        /// </summary>
        [SectionKey(ConfigConstantsDeviceTargetIpRange.RangeEnd, true)]
        [ValidationRegEx(@"^((25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$")]
        public string End { get; set; } = string.Empty;
    }
}
