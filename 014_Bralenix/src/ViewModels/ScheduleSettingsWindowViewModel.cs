/*
 * Backs a schedule dialog. The constructor seeds bindable values for time, period, weekday, day of
 * month and hour interval from a ConfigurationSchedule, replacing unset values with defaults. It
 * also wires increment and decrement commands that stay within fixed bounds. Accept and cancel
 * both invoke the optional close callback, but only accept marks the dialog as accepted. After the
 * window closes, GetResult either builds a new ConfigurationSchedule from the current values or
 * returns false with null.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class ScheduleSettingsWindowViewModel : ViewModel
    {
        public ReactiveProperty<bool> IsSpecifiedTime { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<DateTime> StartTime { get; }
        public ReactiveProperty<SchedulePeriod> FrequencyType { get; }
        
        public ReactiveProperty<Weekday> WeekDay { get; }
        public ReactiveCollection<string> DayOfWeekList { get; } = new ReactiveCollection<string>();
        public ReactiveProperty<int> SelectedWeekDayIndex { get; }
        public ReactiveProperty<int> Day { get; }
        public ReactiveProperty<int> CyclicHour { get; }
        public ReactiveCommand HourIncrementCommand { get; }
        public ReactiveCommand HourDecrementCommand { get; }
        public ReactiveCommand DateIncrementCommand { get; }
        public ReactiveCommand DateDecrementCommand { get; }
        public ReactiveCommand AcceptCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        
        private bool IsAccept { get; set; }
        public ScheduleSettingsWindowViewModel(ConfigurationSchedule scheduleInfo, Action closeAction = null)
        {
            // GetTime supplies the period's stored time, or 13:00 when none applies, parsed with
            // en-US formatting. The parsed value carries today's date, and only its hour and
            // minute are read back in GetResult.
            StartTime = new ReactiveProperty<DateTime>(DateTime.Parse(GetTime(scheduleInfo), CultureInfo.GetCultureInfo("en-US").DateTimeFormat));
            // An UnInitialized weekday falls back to Monday, and a MonthlyDay of -1 falls back to
            // day 1, so the editors start on a selectable value.
            WeekDay = new ReactiveProperty<Weekday>(scheduleInfo.WeeklyWeekday == Weekday.UnInitialized ? Weekday.Mon : scheduleInfo.WeeklyWeekday);
            Day = new ReactiveProperty<int>(scheduleInfo.MonthlyDay == -1 ? 1 : scheduleInfo.MonthlyDay);

            FrequencyType = new ReactiveProperty<SchedulePeriod>(scheduleInfo.Period);
            // A CyclicHour of 0 becomes 1, the lower bound the decrement command keeps.
            CyclicHour = new ReactiveProperty<int>(scheduleInfo.CyclicHour == 0 ? 1 : scheduleInfo.CyclicHour);
            // These two subscriptions keep period and flag consistent: Cyclic clears
            // IsSpecifiedTime, and any other period sets it. Turning IsSpecifiedTime on while the
            // period is Cyclic switches it to Daily. ReactiveProperty emits its current value on
            // subscribe, so IsSpecifiedTime is initialised here from the starting period.
            FrequencyType.Subscribe(n => IsSpecifiedTime.Value = n != SchedulePeriod.Cyclic);
            IsSpecifiedTime.Subscribe(x => { if (x && FrequencyType.Value == SchedulePeriod.Cyclic) FrequencyType.Value = SchedulePeriod.Daily; });
            // Increment is enabled only below 24 and decrement only above 1, so the buttons keep
            // CyclicHour within 1 to 24. For example, at 24 increment is disabled, and at 1
            // decrement is.
            HourIncrementCommand = CyclicHour.Select(n => n < 24).ToReactiveCommand();
            HourIncrementCommand.Subscribe(_ => CyclicHour.Value += 1);
            HourDecrementCommand = CyclicHour.Select(n => n > 1).ToReactiveCommand();
            HourDecrementCommand.Subscribe(_ => CyclicHour.Value -= 1);
            // The day buttons likewise keep the day within 1 to 31, with no check on the length of
            // any particular month.
            DateIncrementCommand = Day.Select(n => n < 31).ToReactiveCommand();
            DateIncrementCommand.Subscribe(_ => Day.Value += 1);
            DateDecrementCommand = Day.Select(n => n > 1).ToReactiveCommand();
            DateDecrementCommand.Subscribe(_ => Day.Value -= 1);
            ScheduleInfo.WeekdayDictionary.Select(w => w.Value).ToList().ForEach(v => DayOfWeekList.Add(v));
            // The selected index is the weekday's numeric value minus one, and a newly chosen
            // index is stored back as index plus one. For example, index 2 becomes Weekday value
            // 3.
            SelectedWeekDayIndex = new ReactiveProperty<int>((int)WeekDay.Value - 1);
            SelectedWeekDayIndex.Subscribe(index => WeekDay.Value = (Weekday)(index + 1));

            // Only accept sets IsAccept, so closing by cancel or any other way makes GetResult
            // report false.
            AcceptCommand.Subscribe(_ => { IsAccept = true; closeAction?.Invoke();});
            CancelCommand.Subscribe(() => closeAction?.Invoke());
        }

        public string GetTime(ConfigurationSchedule scheduleInfo)
        {
            var time = string.Empty;
            switch (scheduleInfo.Period)
            {
                case SchedulePeriod.Daily:
                    time = scheduleInfo.DailyTime;
                    break;
                case SchedulePeriod.Weekly:
                    time = scheduleInfo.WeeklyTime;
                    break;

                case SchedulePeriod.Monthly:
                    time = scheduleInfo.MonthlyTime;
                    break;

            }

            // Cyclic and any unlisted period leave the time empty, and an empty stored time also
            // becomes the 13:00 default.
            return time == string.Empty ? "13:00" : time;


        }
        /// <summary>
        /// Unless AcceptCommand ran, returns (false, null). Otherwise it builds a new schedule
        /// rather than changing the one given to the constructor.
        /// </summary>
        public (bool, ConfigurationSchedule) GetResult()
        {
            if (!IsAccept)
            {
                return (false, null);
            }

            var info = new ConfigurationSchedule();
            // Hour and minute are written without zero padding, so 9:05 becomes "9:5".
            var time = $"{StartTime.Value.Hour}:{StartTime.Value.Minute}";
            // The same time goes to the daily, monthly and weekly time fields, and the day,
            // period, interval and weekday are all set whichever period was chosen.
            info.CheckAndSet(s => s.DailyTime, time);
            info.CheckAndSet(s => s.MonthlyTime, time);
            info.CheckAndSet(s => s.WeeklyTime, time);
            info.CheckAndSet(s => s.MonthlyDay, Day.Value);
            info.Period = FrequencyType.Value;
            info.CyclicHour = CyclicHour.Value;
            info.WeeklyWeekday = WeekDay.Value;
            return (true, info);
        }
    }
}
