namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// NoColor = 0 is marked Ready while ReadyColor = 3 means no error or warning. Look at how
    /// callers use each one before picking.
    /// </summary>
    public enum DeviceStatusColor
    {
        /// <summary>
        /// Ready
        /// </summary>
        NoColor = 0,

        /// <summary>
        /// Error
        /// </summary>
        ErrorColor = 1,

        /// <summary>
        /// Warning
        /// </summary>
        WarningColor = 2,

        /// <summary>
        /// Without error or warning.
        /// </summary>
        ReadyColor = 3,
        // used by 014
        Green,
        Red,
        // used by 002 (USB discovery: a warning shown in yellow)
        Yellow = WarningColor
    }
}
