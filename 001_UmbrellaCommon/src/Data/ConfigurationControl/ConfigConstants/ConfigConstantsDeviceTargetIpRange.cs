namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device target IP range constant.
    /// </summary>
    public static class ConfigConstantsDeviceTargetIpRange
    {
        /// <summary>
        /// Start
        /// </summary>
        public const string RangeStart = "range.start";

        /// <summary>
        /// End
        /// </summary>
        public const string RangeEnd = "range.end";
    }
}
