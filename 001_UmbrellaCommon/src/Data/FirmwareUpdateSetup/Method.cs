namespace Umbrella.Common.Data.FirmwareUpdateSetup
{
    /// <summary>
    /// Method to use for update firmware
    /// </summary>
    public enum Method
    {
        /// <summary>
        /// The off
        /// </summary>
        Off,

        /// <summary>
        /// The automatic check
        /// </summary>
        AutoCheck,

        /// <summary>
        /// The automatic update
        /// </summary>
        AutoUpdate,

        /// <summary>
        /// The update in the chosen days and time frame (002 FirmwareUpdateSetup)
        /// </summary>
        Manual
    }
}
