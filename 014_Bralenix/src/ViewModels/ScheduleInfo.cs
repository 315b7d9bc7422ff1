/*
 * Wraps a ConfigurationSchedule so that ToString yields a localized, human-readable summary. It
 * chooses one format per SchedulePeriod and uses a shared weekday-to-text table for weekly
 * schedules.
 */
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    /// <summary>
    ///     スケジュールの情報
    /// </summary>
    public class ScheduleInfo
    {
        /// <summary>
        ///     Weekday毎の文字列表現の辞書
        /// </summary>
        public static System.Collections.Generic.Dictionary<Weekday, string> WeekdayDictionary { get; } = new System.Collections.Generic.Dictionary<Weekday, string>
        {
            { Weekday.Sun, Bralenix.Properties.Resources.Common_Text_Weekday_Sun },
            { Weekday.Mon, Bralenix.Properties.Resources.Common_Text_Weekday_Mon },
            { Weekday.Tue, Bralenix.Properties.Resources.Common_Text_Weekday_Tue },
            { Weekday.Wed, Bralenix.Properties.Resources.Common_Text_Weekday_Wed },
            { Weekday.Thu, Bralenix.Properties.Resources.Common_Text_Weekday_Thu },
            { Weekday.Fri, Bralenix.Properties.Resources.Common_Text_Weekday_Fri },
            { Weekday.Sat, Bralenix.Properties.Resources.Common_Text_Weekday_Sat }
        };

        /// <summary>
        ///     スケジュール
        /// </summary>
        public ConfigurationSchedule Schedule { get; set; }

        /// <summary>
        ///     Scheduleでインスタンス化
        /// </summary>
        /// <param name="schedule">スケジュール情報</param>
        public ScheduleInfo(ConfigurationSchedule schedule)
        {
            // No null check is done here, so a null schedule only fails later, when ToString reads
            // Schedule.
            Schedule = schedule;
        }

        /// <summary>
        ///    スケジュールの文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // The lookup runs for every period, but its result is used only by Weekly. A weekday
            // missing from the table leaves weekly null, which interpolation renders as an empty
            // string.
            WeekdayDictionary.TryGetValue(Schedule.WeeklyWeekday, out var weekly);

            switch (Schedule.Period)
            {
                case SchedulePeriod.Daily:
                    // Daily uses concatenation with one space, for example the every-day text, a
                    // space, then DailyTime's own ToString output.
                    return Bralenix.Properties.Resources.Common_Text_EveryDay_Mess + " " + Schedule.DailyTime;
                case SchedulePeriod.Weekly:
                    return $"{Bralenix.Properties.Resources.SendDeviceLogSetting_Text_Every} {weekly}, {Schedule.WeeklyTime}";
                case SchedulePeriod.Monthly:
                    return $"{Bralenix.Properties.Resources.SendDeviceLogSetting_Text_EveryMonth} {Schedule.MonthlyDay}, {Schedule.MonthlyTime}";
                case SchedulePeriod.Cyclic:
                    // Cyclic shows the every text, then CyclicHour, then the hour text, separated
                    // by spaces and with no comma, unlike Weekly and Monthly.
                    return $"{Bralenix.Properties.Resources.SendDeviceLogSetting_Text_Every} {Schedule.CyclicHour} {Bralenix.Properties.Resources.SendDeviceLogSetting_Text_Hour}";
                default:
                    // Any other period yields an empty string rather than throwing.
                    return string.Empty;
            }
        }
    }
}
