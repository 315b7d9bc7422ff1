using System;
using Newtonsoft.Json;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     A schedule (sub)section: daily, weekly, monthly or every few hours.
    /// </summary>
    [Serializable]
    public class ConfigurationSchedule : ConfigurationSectionBase
    {
        /// <summary>
        /// With all defaults, a fresh section means daily at 00:00.
        /// </summary>
        [SectionKey(ConfigConstantsSchedule.Period, true)]
        [JsonProperty(PropertyName = "period")]
        public SchedulePeriod Period { get; set; } = SchedulePeriod.Daily;

        [SectionKey(ConfigConstantsSchedule.DailyTime, true)]
        [TimeKey]
        [JsonProperty(PropertyName = "daily_time")]
        public string DailyTime { get; set; } = "00:00";

        [SectionKey(ConfigConstantsSchedule.WeeklyWeekday, true)]
        [JsonProperty(PropertyName = "weekly_weekday")]
        public Weekday WeeklyWeekday { get; set; } = Weekday.Mon;

        [SectionKey(ConfigConstantsSchedule.WeeklyTime, true)]
        [TimeKey]
        [JsonProperty(PropertyName = "weekly_time")]
        public string WeeklyTime { get; set; } = "00:00";

        /// <summary>
        /// The 1..31 check does not depend on the month, so 31 passes even for shorter months.
        /// </summary>
        [SectionKey(ConfigConstantsSchedule.MonthlyDay, true)]
        [ValidationValue(1, 31)]
        [JsonProperty(PropertyName = "monthly_day")]
        public int MonthlyDay { get; set; } = 1;

        [SectionKey(ConfigConstantsSchedule.MonthlyTime, true)]
        [TimeKey]
        [JsonProperty(PropertyName = "monthly_time")]
        public string MonthlyTime { get; set; } = "00:00";

        /// <summary>
        /// The check allows 1..24. The default of 1 means every hour.
        /// </summary>
        [SectionKey(ConfigConstantsSchedule.CyclicHour, true)]
        [ValidationValue(1, 24)]
        [JsonProperty(PropertyName = "cyclic_hour")]
        public int CyclicHour { get; set; } = 1;

        /// <summary>The weekly weekday as a DayOfWeek (Weekday counts Sun = 1, DayOfWeek Sunday = 0).</summary>
        public DayOfWeek ConvertWeekday2DayOfWeek() => (DayOfWeek)((int)WeeklyWeekday - (int)Weekday.Sun);
    }
}
