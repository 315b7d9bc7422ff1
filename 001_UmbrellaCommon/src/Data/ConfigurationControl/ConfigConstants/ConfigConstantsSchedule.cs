namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Schedule constant.
    /// </summary>
    public static class ConfigConstantsSchedule
    {
        /// <summary>
        /// Period
        /// </summary>
        public const string Period = "period";

        /// <summary>
        /// Daily Time
        /// </summary>
        public const string DailyTime = "daily.time";

        /// <summary>
        /// Weekly Weekday
        /// </summary>
        public const string WeeklyWeekday = "weekly.weekday";

        /// <summary>
        /// Weekly Time
        /// </summary>
        public const string WeeklyTime = "weekly.time";

        /// <summary>
        /// Monthly Day
        /// </summary>
        public const string MonthlyDay = "monthly.day";

        /// <summary>
        /// Monthly Time
        /// </summary>
        public const string MonthlyTime = "monthly.time";

        /// <summary>
        /// Cyclic Hour
        /// </summary>
        public const string CyclicHour = "cyclic.hour";
    }
}
