using System;
using System.Collections.Generic;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     The [DeviceTarget] section: where discovery looks for devices.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionDeviceTarget : ConfigurationSectionBase
    {
        /// <summary>
        /// USB and broadcast are on by default. Unicast and Solvadex are off.
        /// </summary>
        [SectionKey(ConfigConstantsDeviceTarget.TargetRangeUsb, true)]
        public bool EnableUsb { get; set; } = true;

        [SectionKey(ConfigConstantsDeviceTarget.TargetRangeNetworkBroadcast, true)]
        public bool EnableBroadcast { get; set; } = true;

        /// <summary>
        /// The address lists start empty, not null, so they can be enumerated before the file is
        /// read.
        /// </summary>
        [SectionKey(ConfigConstantsDeviceTarget.TargetRangeNetworkBroadcastaddress)]
        public List<string> BroadcastAddresses { get; set; } = new List<string>();

        [SectionKey(ConfigConstantsDeviceTarget.TargetRangeNetworkUnicast, true)]
        public bool EnableUnicast { get; set; }

        [SectionKey(ConfigConstantsDeviceTarget.TargetRangeNetworkUnicastaddress)]
        public List<string> UnicastAddresses { get; set; } = new List<string>();

        [SectionKey(ConfigConstantsDeviceTarget.TargetrangeNetworkSolvadex)]
        public bool EnableSolvadex { get; set; }

        [SectionKey(ConfigConstantsDeviceTarget.TargetrangeNetworkSolvadexAddress)]
        public List<string> SolvadexAddresses { get; set; } = new List<string>();

        /// <summary>
        /// The port must be 1..65535. Port 0 is rejected. The default is 80.
        /// </summary>
        [SectionKey(ConfigConstantsDeviceTarget.TargetrangeNetworkSolvadexPort)]
        [ValidationValue(1, 65535)]
        public int SolvadexPort { get; set; } = 80;

        /// <summary>
        /// Both destination-address options default to off.
        /// </summary>
        [SectionKey(ConfigConstantsDeviceTarget.TargetNetworkDestinationAddressUseNodename, true)]
        public bool TargetNetworkDestinationAddressUseNodename { get; set; }

        [SectionKey(ConfigConstantsDeviceTarget.TargetNetworkDestinationAddressUseConnectedIp, true)]
        public bool TargetNetworkDestinationAddressUseConnectedIp { get; set; }
    }
}
