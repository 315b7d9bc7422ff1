/*
 * Describes one discovery schedule entry: its kind plus the start time, weekday, day of month or
 * hour interval that the kind uses. It also renders the entry as a display line.
 */
using System;

namespace UmbrellaUIModules.Models;

public class Schedule
{
    #region リストの登録情報(上書きされない情報)

    //共通情報
    public ScheduleType Type { get; set; } //スケジュール種類

    /// <summary>
    /// Default start time is 13:00; only the time of day is shown by ToString.
    /// </summary>
    public DateTime StartingTime { get; set; } = new DateTime(1, 1, 2, 13, 0, 0);

    // 毎週スケジュール
    public DayOfWeek Weekly { get; set; } = DayOfWeek.Monday;

    //毎月スケジュール
    public int MonthlyDay { get; set; } = 1;

    //周期スケジュール
    public int CycleHour { get; set; } = 24;

    public enum ScheduleType
    {
        Everyday,
        Weekly,
        Monthly,
        Cycle
    }

    #endregion

    /// <summary>
    ///     表示用方法
    /// </summary>
    /// <returns>表示テキストを返す</returns>
    public override string ToString()
    {
        // Each kind shows only its own fields. For example, Cycle with CycleHour 24 gives "Every
        // 24 Hour/s", and Weekly gives "Every Monday, " followed by the culture-formatted short
        // time.
        switch (Type)
        {
            case ScheduleType.Cycle:
                return "Every " + CycleHour + " Hour/s";
            case ScheduleType.Everyday:
                return "Every Day, " + StartingTime.ToShortTimeString();
            case ScheduleType.Weekly:
                return "Every " + Weekly + ", " + StartingTime.ToShortTimeString();
            case ScheduleType.Monthly:
                return "Monthly, On the " + MonthlyDay + ", " + StartingTime.ToShortTimeString();
            default:
                return "Error";
        }
    }
}
