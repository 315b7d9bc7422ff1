namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// Communication type
    /// </summary>
    public enum CommunicationType
    {
        /// <summary>
        /// Network
        /// </summary>
        Network = 0,

        /// <summary>
        /// USB
        /// </summary>
        Usb = 1,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 2,

        UDP = 3,

        HTTP = 5,

        /// <summary>
        /// Network, as DiscoverAzure names it
        /// </summary>
        Tcp = Network,
        // network devices are reached over SNMP: 002's SNMP functions and 013's error counts name them so
        SNMP = Network,
        Net = Network,
        // the name the mass deployment tool (016) gives it
        Ip = Network,
        Snmp = Network,
        Http = HTTP,
        NET = Network,
        USB = Usb,
        None = Unknown,
        // used by 002 (interface still to be detected)
        Detect = 6,
        // used by 010 (the service)
        Lan = Network, wire = Network, wireless = Network,
        // 004 (remote deployment) names a network device by its IP
        IP = Network,
        // used by 014
        CloudConnection = 7,
        IPP,
        Wifi,
        // used by 002 (a USB device reached through its scanner (WIA) side)
        WIA = 10
    }
}
