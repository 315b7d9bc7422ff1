namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Has constant values used in the Tool Setting screen.
    /// </summary>
    public static class ConstConfigHiddenItemName
    {
        /// <summary>
        /// Hidden item
        /// </summary>
        public const string ThresholdEnable = "ThresholdEnable";

        /// <summary>
        /// Constant to hide Output ThresholdEnable setting
        /// </summary>
        public const string IsOutputThresholdEnable = "IsOutputThresholdEnable";

        /// <summary>
        /// Hidden item
        /// </summary>
        public const string SettingSendReplaceDrumByStock = "SettingSendReplaceDrumByStock";

        /// <summary>
        /// SettingSendReplaceDrumByStock
        /// Default hide SettingSendReplaceDrumByStock. Only display when SettingSendReplaceDrumByStock case = true
        /// </summary>
        public const string IsOutputSettingSendReplaceDrumByStock = "IsOutputSettingSendReplaceDrumByStock";

        /// <summary>
        /// Hidden item
        /// </summary>
        public const string LogItemInkTonerRemainingLife = "LogItemInkTonerRemainingLife";

        /// <summary>
        /// Identifier constant for InkToner Remaining Life
        /// </summary>
        public const string IsOutputLogItemInkTonerRemainingLife = "IsOutputLogItemInkTonerRemainingLife";

        /// <summary>
        /// Hidden item
        /// </summary>
        public const string LogItemCoverage = "LogItemCoverage";

        /// <summary>
        /// Identifier constant for Toner Coverage Output situation
        /// </summary>
        public const string IsOutputLogItemCoverage = "IsOutputLogItemCoverage";

        /// <summary>
        /// Hidden item
        /// </summary>
        public const string Checksum = "Checksum";

        /// <summary>
        /// Identifier constant for Checksum Output situation
        /// </summary>
        public const string IsOutputChecksum = "IsOutputChecksum";
    }
}
