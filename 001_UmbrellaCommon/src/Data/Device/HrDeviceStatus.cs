namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// DeviceStatus of HOST-RESOURCE-MIB
    /// </summary>
    public enum HrDeviceStatus
    {
        /// <summary>
        /// Undefined
        /// </summary>
        NoSuch = 0,

        /// <summary>
        /// Unknown status of the device.
        /// </summary>
        Unknown = 1,

        /// <summary>
        /// Without error or warning.
        /// </summary>
        Running = 2,

        /// <summary>
        /// Condition that could cause error.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Being diagnosed
        /// </summary>
        Testing = 4,

        /// <summary>
        /// Non-recoverable error.
        /// </summary>
        Down = 5
    }
}
