namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Network port destination type.
    /// </summary>
    public enum NetworkPortDestinationType
    {
        /// <summary>
        /// IP address.
        /// </summary>
        IpAddress = 0,

        /// <summary>
        /// Node name.
        /// </summary>
        NodeName,
    }
}
