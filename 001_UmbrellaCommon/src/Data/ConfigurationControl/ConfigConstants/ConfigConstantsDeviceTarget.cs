namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device target constant.
    /// </summary>
    public static class ConfigConstantsDeviceTarget
    {
        /// <summary>
        /// DeviceTarget / USB
        /// </summary>
        public const string TargetRangeUsb = "target_range.usb";

        /// <summary>
        /// DeviceTarget / Network / Broadcast
        /// </summary>
        public const string TargetRangeNetworkBroadcast = "target_range.network.broadcast";

        /// <summary>
        /// DeviceTarget / Network / Broascast Address
        /// </summary>
        public const string TargetRangeNetworkBroadcastaddress = "target_range.network.broadcast.address";

        /// <summary>
        /// DeviceTarget / Network / Unicast
        /// </summary>
        public const string TargetRangeNetworkUnicast = "target_range.network.unicast";

        /// <summary>
        /// DeviceTarget / Netowkr / Unicast / Address
        /// </summary>
        public const string TargetRangeNetworkUnicastaddress = "target_range.network.unicast.address";

        /// <summary>
        /// DeviceTarget / Netowkr / SolvaDex / Active
        /// </summary>
        public const string TargetrangeNetworkSolvadex = "target_range.network.solvadex";

        /// <summary>
        /// DeviceTarget / Netowkr / SolvaDex / Address
        /// </summary>
        public const string TargetrangeNetworkSolvadexAddress = "target_range.network.solvadex.address";

        /// <summary>
        /// DeviceTarget / Netowkr / SolvaDex / Port
        /// </summary>
        public const string TargetrangeNetworkSolvadexPort = "target_range.network.solvadex.port";

        /// <summary>
        /// DeviceTarget / Netowkr / Preferences / Use nodename settings
        /// </summary>
        public const string TargetNetworkDestinationAddressUseNodename = "target_network.destination_address.use_nodename";

        /// <summary>
        /// DeviceTarget / Netowkr / Preferences / Use connected IP address settings
        /// </summary>
        public const string TargetNetworkDestinationAddressUseConnectedIp = "target_network.destination_address.use_connected_ip";
    }
}
