namespace Umbrella.Common.SmartFilter
{
    /// <summary>
    /// ConditionName has cases and their string values;
    /// </summary>
    public enum ConditionName
    {
        /// <summary>
        /// Model Name
        /// </summary>
        ModelName ,

        /// <summary>
        /// Node Name
        /// </summary>
        NodeName,

        /// <summary>
        /// IP Address
        /// </summary>
        IpAddress,

        /// <summary>
        /// Serial No
        /// </summary>
        SerialNumber,

        /// <summary>
        /// Mac Address
        /// </summary>
        MacAddress,

        /// <summary>
        /// Location
        /// </summary>
        Location,

        /// <summary>
        /// Contact
        /// </summary>
        Contact,

        /// <summary>
        /// Azure client (the name of the client PC that reports the device)
        /// </summary>
        Client
    }
}
