/*
 * Base view model for a time-range picker holding three fixed periods and a custom entry, the
 * selected index, and the current Start and End. A new selection goes through SelectionChanged and
 * a click on the custom entry through CustomClicked. Both call virtual hooks, which subclasses
 * override to read the stored range, show the custom dialog and write the range and dates into the
 * configuration; the configuration is then saved and UpdateUi is called. The configuration is a
 * static field shared by every instance, set by the first constructor and replaced only through
 * UpdateConfig. SetPeriodInfo loads Start and End from saved strings.
 */
using System;
using Bralenix.Models.Configurations;
using Bralenix.Models.Dashboard;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Properties;
using System.Linq;

namespace Bralenix.ViewModels.Dashboard
{
    public class TimeRangeUserControlViewModel : ViewModel
    {
        /// <summary>
        /// Static, so all instances and subclasses share one configuration; UpdateConfig on any
        /// instance changes it for all of them.
        /// </summary>
        protected static ConfigurationControl Config;
        public ReactiveCollection<PeriodItemViewModel> PeriodList { get; }

        public ReactiveProperty<bool> SelectionChangedIsEnable { get; }

        public ReactiveCommand<PeriodItemViewModel> SelectionChangedCommand { get; }

        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }

        public Action<bool> UpdateUi { get; set; }

        /// <summary>
        /// Has no setter here, so the base returns default(TimeRange). Indexes and TimeRange values
        /// are cast into each other, so the list order must match the enum's numeric values.
        /// </summary>
        public virtual TimeRange TimeRange { get; }

        public ReactiveProperty<int> SelectedIndex { get; }

        /// <summary>
        /// The period list follows the order of TimeRange; the last entry is the custom range,
        /// which reopens its dialog when clicked again.
        /// </summary>
        public TimeRangeUserControlViewModel(ConfigurationControl config)
        {
            // Must come before SelectedIndex is created, because a subclass's TimeRange reads
            // Config.
            SetConfig(config);
            PeriodList = new ReactiveCollection<PeriodItemViewModel>
            {
                new PeriodItemViewModel(Resources.DeviceDetectionStatus_ComboboxItem_TimeRange_last30days, false, PrintVolumeDataUtils.Last30Days),
                new PeriodItemViewModel(Resources.DeviceDetectionStatus_ComboboxItem_TimeRange_last14days, false, PrintVolumeDataUtils.Last14Days),
                new PeriodItemViewModel(Resources.DeviceDetectionStatus_ComboboxItem_TimeRange_last7days, false, PrintVolumeDataUtils.Last7Days),
                new PeriodItemViewModel(Resources.DeviceDetectionStatus_ComboboxItem_TimeRange_Custom, true),
            };
            // The custom entry's own command is handled by CustomClicked, separately from the
            // selection command.
            PeriodList.Last().Command.Subscribe(_ => CustomClicked());
            SelectedIndex = new ReactiveProperty<int>((int)TimeRange);
            SelectionChangedIsEnable = new ReactiveProperty<bool>(true);
            // While SelectionChangedIsEnable is false the command cannot execute, which lets
            // SelectionChanged put SelectedIndex back while the command is disabled.
            SelectionChangedCommand = SelectionChangedIsEnable.ToReactiveCommand<PeriodItemViewModel>();
            SelectionChangedCommand.Subscribe(item => SelectionChanged(item, Config));
        }

        public void UpdateConfig(ConfigurationControl config)
        {
            Config = config;
        }

        /// <summary>
        /// Keeps the first configuration it is given; unlike UpdateConfig, later calls leave it
        /// unchanged.
        /// </summary>
        public void SetConfig(ConfigurationControl config)
        {
            if (Config == null)
            {
                Config = config;
            }
        }

        public void CustomClicked()
        {
            // Acts only when Custom is already the stored range. SelectionChanged handles a switch
            // to Custom and returns early in exactly this case, so each path shows the dialog on
            // its own.
            if (TimeRange != TimeRange.Custom)
            {
                return;
            }

            var data = ShowCustomDialog(Config);
            if (data.Result)
            {
                UpdateTimeRange(TimeRange.Custom);
                UpdateTimeRangePeriod(data.Start, data.End);

                // Saves the configuration to the default file path after the hooks wrote the new
                // values. UpdateUi must be set before this runs.
                Config.SetFile(new ConfigurationFileLoader().DefaultConfigurationFilePath);
                UpdateUi(true);
                PeriodList.Last().Name.Value = $"{data.Start:d}~{data.End:d}";
            }
        }

        public void SelectionChanged(PeriodItemViewModel item, ConfigurationControl config)
        {
            // An index of -1 means nothing is selected, so nothing changes and nothing is saved.
            if (SelectedIndex.Value == -1)
            {
                return;
            }

            if (item?.IsCustomize.Value == true)
            {
                if (TimeRange == TimeRange.Custom)
                {
                    return;
                }

                var data = ShowCustomDialog(config);
                if (data.Result)
                {
                    // 3 is the index of the custom entry, the last of the four.
                    SelectedIndex.Value = 3;
                    UpdateTimeRange(TimeRange.Custom);
                    UpdateTimeRangePeriod(data.Start, data.End);
                    PeriodList.Last().Name.Value = $"{data.Start:d}~{data.End:d}";
                }
                else
                {
                    // On cancel the command is disabled while the index goes back to the stored
                    // range, so the picker shows the previous choice and nothing is saved.
                    SelectionChangedIsEnable.Value = false;
                    SelectedIndex.Value = (int)TimeRange;
                    SelectionChangedIsEnable.Value = true;
                    return;
                }
            }
            else
            {
                // For a fixed entry the range ends now and starts Period days earlier; a Period of
                // 7, for example, puts Start one week before End. The custom entry's label returns
                // to its default text.
                End = DateTimeOffset.Now;
                Start = End.AddDays(-PeriodList[SelectedIndex.Value].Period.Value);
                PeriodList.Last().Name.Value = Resources.DeviceDetectionStatus_ComboboxItem_TimeRange_Custom;
            }

            // Reached for fixed entries and for a confirmed custom dialog; the index is cast back
            // to TimeRange.
            UpdateTimeRange((TimeRange)SelectedIndex.Value);
            Config.SetFile(new ConfigurationFileLoader().DefaultConfigurationFilePath);
            UpdateUi(true);
        }

        public virtual (bool Result, DateTimeOffset End, DateTimeOffset Start) ShowCustomDialog(
            ConfigurationControl config)
        {
            // Returns a cancelled result by default, so without an override choosing Custom only
            // restores the previous selection.
            return (false, DateTimeOffset.Now, DateTimeOffset.Now);
        }

        /// <summary>
        /// Update start datetime and end datetime values of time range.
        /// </summary>
        /// <param name="start">Start datetime.<see cref="DateTimeOffset"/></param>
        /// <param name="end">End datetime.<see cref="DateTimeOffset"/></param>
        public void UpdateTimeRangePeriod(DateTimeOffset? start, DateTimeOffset? end)
        {
            UpdateIniFileTimeRangePeriod(start, end);
            // The hook stores the values, nulls included. Start and End then fall back to 29 days
            // ago and now, so a missing start spans 30 calendar days including today.
            Start = start ?? DateTimeOffset.Now.AddDays(-29);
            End = end ?? DateTimeOffset.Now;
        }

        public virtual void UpdateIniFileTimeRangePeriod(DateTimeOffset? start, DateTimeOffset? end)
        {
        }

        public virtual void UpdateTimeRange(TimeRange timeRange)
        {
        }

        public void SetPeriodInfo(string startTime, string endTime)
        {
            // result is false when the saved range or dates cannot be used; the range then falls
            // back to the last 30 days (the dates GetDate gives then) and is saved.
            var (start, end, result) = PrintVolumeDataUtils.GetDate(TimeRange, startTime, endTime);

            if (result)
            {
                // A valid custom range labels the custom entry "start~end" in short date format;
                // for fixed ranges the entry keeps its default text.
                PeriodList.Last().Name.Value = TimeRange == TimeRange.Custom ? $"{start:d}~{end:d}" : Resources.DeviceDetectionStatus_ComboboxItem_TimeRange_Custom;
            }
            else
            {
                // The fallback range and dates are written through the hooks and saved before
                // Start and End are set below.
                UpdateTimeRange(TimeRange.Last30days);
                UpdateTimeRangePeriod(start, end);

                Config.SetFile(new ConfigurationFileLoader().DefaultConfigurationFilePath);
            }

            Start = start;
            End = end;
        }
    }
}
