/*
 * Keeps the time-range picker in step with the device-detection settings of the dashboard
 * configuration section. The selected range is read from and written to DeviceDetectionTimeRange,
 * and the custom start and end are kept as text in the two custom settings. The base class decides
 * when these overrides run; this class only maps them to those settings and to the custom-period
 * window.
 */
using System;
using Bralenix.Services;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels.Dashboard
{
    public class DdsTimeRangeUserControlViewModel : TimeRangeUserControlViewModel
    {
        /// <summary>
        /// Read on each access, so it always reflects the shared configuration; the base
        /// constructor reads it only after its SetConfig call.
        /// </summary>
        public override TimeRange TimeRange => Config.SectionDashBoard.DeviceDetectionTimeRange;

        public DdsTimeRangeUserControlViewModel(ConfigurationControl config) : base(config)
        {
        }

        public override (bool Result, DateTimeOffset End, DateTimeOffset Start)
            ShowCustomDialog(ConfigurationControl config)
        {
            // Passes the stored custom start and end strings to the window and returns its tuple
            // unchanged.
            return new DashboardService().ShowCustomPeriodWindow(
                config.SectionDashBoard.DeviceDetectionTimeRangeCustomStart,
                config.SectionDashBoard.DeviceDetectionTimeRangeCustomEnd);
        }

        public override void UpdateTimeRange(TimeRange timeRange)
        {
            Config.SectionDashBoard.CheckAndSet(dashBoard =>
                dashBoard.DeviceDetectionTimeRange, timeRange);
        }

        public override void UpdateIniFileTimeRangePeriod(DateTimeOffset? start, DateTimeOffset? end)
        {
            // A null date clears the stored value to an empty string; otherwise the "yyyy/MM/dd"
            // pattern keeps only the date and drops the time and offset, with "/" replaced by the
            // current culture's date separator.
            if (start is null)
            {
                Config.SectionDashBoard.CheckAndSet(dashBoard =>
                    dashBoard.DeviceDetectionTimeRangeCustomStart, string.Empty);
            }
            else
            {
                Config.SectionDashBoard.CheckAndSet(dashBoard =>
                    dashBoard.DeviceDetectionTimeRangeCustomStart, start.Value.ToString("yyyy/MM/dd"));
            }

            if (end is null)
            {
                Config.SectionDashBoard.CheckAndSet(dashBoard =>
                    dashBoard.DeviceDetectionTimeRangeCustomEnd, string.Empty);
            }
            else
            {
                Config.SectionDashBoard.CheckAndSet(dashBoard =>
                    dashBoard.DeviceDetectionTimeRangeCustomEnd, end.Value.ToString("yyyy/MM/dd"));
            }
        }
    }
}
