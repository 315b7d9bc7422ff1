/*
 * Specializes the dashboard time-range control for print volume by routing all reads and writes to
 * the PrintInfo entries of the dashboard config section. The overrides return the stored range and
 * store a new one. They also open the custom-period window seeded with the stored custom bounds
 * and save custom bounds as formatted text.
 */
using System;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Services;
using System.Windows;

namespace Bralenix.ViewModels.Dashboard
{
    public class PrintVolumeTimeRangeUserControlViewModel : TimeRangeUserControlViewModel
    {
        public override TimeRange TimeRange
        {
            get => Config.SectionDashBoard.PrintInfoTimeRange;
        }

        public PrintVolumeTimeRangeUserControlViewModel(ConfigurationControl config)
            : base(config)
        {
        }

        /// <summary>
        /// Reads from the config argument, not the inherited Config; in the returned tuple, End
        /// comes before Start.
        /// </summary>
        public override (bool Result, DateTimeOffset End, DateTimeOffset Start) ShowCustomDialog(ConfigurationControl config)
        {
            return new DashboardService().ShowCustomPeriodWindow(config.SectionDashBoard.PrintInfoTimeRangeCustomStart, config.SectionDashBoard.PrintInfoTimeRangeCustomEnd);
        }

        public override void UpdateTimeRange(TimeRange timeRange)
        {
            Config.SectionDashBoard.CheckAndSet(x => x.PrintInfoTimeRange, timeRange);
        }

        public override void UpdateIniFileTimeRangePeriod(DateTimeOffset? start, DateTimeOffset? end)
        {
            // A missing start clears the stored value to an empty string instead of keeping the
            // old one. In the format, "/" is the current culture's date separator, and the date is
            // taken in the value's own offset.
            if (start.HasValue)
            {
                Config.SectionDashBoard.CheckAndSet(x => x.PrintInfoTimeRangeCustomStart, start.Value.ToString("yyyy/MM/dd"));
            }
            else
            {
                Config.SectionDashBoard.CheckAndSet(x => x.PrintInfoTimeRangeCustomStart, string.Empty);
            }

            // End is handled independently, so one bound can be stored while the other is cleared.
            if (end.HasValue)
            {
                Config.SectionDashBoard.CheckAndSet(x => x.PrintInfoTimeRangeCustomEnd, end.Value.ToString("yyyy/MM/dd"));
            }
            else
            {
                Config.SectionDashBoard.CheckAndSet(x => x.PrintInfoTimeRangeCustomEnd, string.Empty);
            }
        }
    }
}
