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

        SNMP = 4,

        HTTP = 5,

        /// <summary>
        /// Network, as DiscoverAzure names it
        /// </summary>
        Tcp = Network,
        Net = Network,
        USB = Usb,
        None = Unknown
    }
}
