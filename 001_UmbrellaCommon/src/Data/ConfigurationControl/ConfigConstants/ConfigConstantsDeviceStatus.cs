namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device Status constant.
    /// </summary>
    public static class ConfigConstantsDeviceStatus
    {
        /// <summary>
        /// Network device polling interval
        /// </summary>
        public const string PeriodNetwork = "period.network";

        /// <summary>
        /// USB device polling interval
        /// </summary>
        public const string PeriodUsb = "period.usb";

        /// <summary>
        /// Model
        /// </summary>
        public const string Model = "model";

        /// <summary>
        /// AutoResetDrum
        /// </summary>
        public const string AutoResetDrum = "autoreset.drum";

        /// <summary>
        /// AutoResetBelt
        /// </summary>
        public const string AutoResetBelt = "autoreset.belt";

        /// <summary>
        /// AutoResetDrumDurationDay
        /// </summary>
        public const string AutoResetDrumDurationDay = "autoreset.drum.duration.day";

        /// <summary>
        /// AutoResetBeltDurationDay
        /// </summary>
        public const string AutoResetBeltDurationDay = "autoreset.belt.duration.day";
    }
}
