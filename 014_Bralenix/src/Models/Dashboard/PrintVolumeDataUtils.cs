/*
 * Loads print-volume records for the dashboard's configured time range into a shared static list.
 * GetDate turns the range setting into a start date, an end date and a validity flag, and
 * GetPrintVolumeData queries the platform from one day before that start up to now.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bralenix.Services;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.PrintVolume;

namespace Bralenix.Models.Dashboard
{
    public class PrintVolumeDataUtils
    {
        /// <summary>
        /// Day offsets that include today: Now minus 29 days through today spans 30 calendar days.
        /// </summary>
        public const int Last30Days = 29;
        public const int Last14Days = 13;
        public const int Last7Days = 6;

        /// <summary>
        /// Shared by all callers and replaced whole by each GetPrintVolumeData call.
        /// </summary>
        public static List<PrintVolumeData> PrintDataList = new List<PrintVolumeData>();

        public static async Task GetPrintVolumeData(ConfigurationControl config)
        {
            (DateTimeOffset targetTime, DateTimeOffset now, bool ret) = GetDate(config.SectionDashBoard.PrintInfoTimeRange,
                                             config.SectionDashBoard.PrintInfoTimeRangeCustomStart,
                                             config.SectionDashBoard.PrintInfoTimeRangeCustomEnd);

            // Example: Last7days on the 10th gives a start of the 4th, so the query runs from the
            // 3rd up to the current time, not the computed end.
            var startTime = targetTime.AddDays(-1);

            var endTime = DateTimeOffset.Now;

            PrintDataList = await PlatformAccess.Instance.GetPrintVolumeListAsync(startTime, endTime).ConfigureAwait(true);
            if (PrintDataList == null)
            {
                // When the platform returns null, an error dialog is shown and PrintDataList stays
                // null.
                await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
            }
        }

        public static (DateTimeOffset, DateTimeOffset, bool) GetDate(TimeRange timeRange, string startTime, string endTime)
        {
            switch (timeRange)
            {
                case TimeRange.Last30days: return (DateTimeOffset.Now.AddDays(-Last30Days).Date, DateTimeOffset.Now.Date, true);
                case TimeRange.Last14days: return (DateTimeOffset.Now.AddDays(-Last14Days).Date, DateTimeOffset.Now.Date, true);
                case TimeRange.Last7days: return (DateTimeOffset.Now.AddDays(-Last7Days).Date, DateTimeOffset.Now.Date, true);
                case TimeRange.Custom:
                    {
                        bool startResult = DateTimeOffset.TryParse(startTime, out var start);
                        bool endResult = DateTimeOffset.TryParse(endTime, out var end);
                        if (startResult && endResult && (start <= end))
                        {
                            return (start, end, true);
                        }
                        // Unparsable or reversed custom dates fall back to the last 30 days with
                        // the flag false.
                        return (DateTimeOffset.Now.AddDays(-Last30Days).Date, DateTimeOffset.Now.Date, false);
                    }
                default:
                    return (DateTimeOffset.Now.AddDays(-Last30Days).Date, DateTimeOffset.Now.Date, true);
            }
        }
    }
}
