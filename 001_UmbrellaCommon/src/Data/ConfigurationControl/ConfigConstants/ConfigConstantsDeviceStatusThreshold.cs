namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Device Status Threshold constant.
    /// </summary>
    public static class ConfigConstantsDeviceStatusThreshold
    {
        /// <summary>
        /// Toner/Ink level low (cyan)
        /// </summary>
        public const string ThresholdTonerinkLowCyan = "threshold.tonerink_low.cyan";

        /// <summary>
        /// Toner/Ink level low (magenta)
        /// </summary>
        public const string ThresholdTonerinkLowMagenta = "threshold.tonerink_low.magenta";

        /// <summary>
        /// Toner/Ink level low (yellow)
        /// </summary>
        public const string ThresholdTonerinkLowYellow = "threshold.tonerink_low.yellow";

        /// <summary>
        /// Toner/Ink level low (black)
        /// </summary>
        public const string ThresholdTonerinkLowBlack = "threshold.tonerink_low.black";

        /// <summary>
        /// Replace drum unit
        /// </summary>
        public const string ThresholdDrumunitReplace = "threshold.drumunit_replace";

        /// <summary>
        /// Replace drum (black)
        /// </summary>
        public const string ThresholdDrumReplaceBlack = "threshold.drum_replace.black";

        /// <summary>
        /// Replace drum (yellow)
        /// </summary>
        public const string ThresholdDrumReplaceYellow = "threshold.drum_replace.yellow";

        /// <summary>
        /// Replace drum (magenta)
        /// </summary>
        public const string ThresholdDrumReplaceMagenta = "threshold.drum_replace.magenta";

        /// <summary>
        /// Replace drum (cyan)
        /// </summary>
        public const string ThresholdDrumReplaceCyan = "threshold.drum_replace.cyan";

        /// <summary>
        /// Replace pf kit 1
        /// </summary>
        public const string ThresholdPfkit1Replace = "threshold.pfkit1_replace";

        /// <summary>
        /// Replace pf kit 2
        /// </summary>
        public const string ThresholdPfkit2Replace = "threshold.pfkit2_replace";

        /// <summary>
        /// Replace pf kit 3
        /// </summary>
        public const string ThresholdPfkit3Replace = "threshold.pfkit3_replace";

        /// <summary>
        /// Replace pf kit 4
        /// </summary>
        public const string ThresholdPfkit4Replace = "threshold.pfkit4_replace";

        /// <summary>
        /// Replace pf kit 5
        /// </summary>
        public const string ThresholdPfkit5Replace = "threshold.pfkit5_replace";

        /// <summary>
        /// Replace pf kit MP
        /// </summary>
        public const string ThresholdPfkitMpReplace = "threshold.pfkitMP_replace";

        /// <summary>
        /// Replace fuser
        /// </summary>
        public const string ThresholdFuserReplace = "threshold.fuser_replace";

        /// <summary>
        /// Replace laser
        /// </summary>
        public const string ThresholdLaserReplace = "threshold.laser_replace";

        /// <summary>
        /// Belt (NearEnd)
        /// </summary>
        public const string ThresholdBeltNearEnd = "threshold.belt_nearend";

        /// <summary>
        /// Developer (NearEnd)
        /// </summary>
        public const string ThresholdDeveloperNearEnd = "threshold.developer_nearend";

        /// <summary>
        /// WasteTank (NearEnd)
        /// </summary>
        public const string ThresholdWasteTankNearEnd = "threshold.wastetank_nearend";

        /// <summary>
        /// Filter type
        /// </summary>
        public const string FilterType = "filter_type";

        /// <summary>
        /// Filter class value
        /// </summary>
        public const string FilterString = "filter_string";
    }
}
