/*
 * Converts a certificate profile's ScheduleParameter into the values the edit view model binds
 * (frequency, weekday index, start time) and into two display strings for frequency and time.
 */
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.AutoProvisioning;
using Info = Bralenix.ViewModels.ScheduleInfo;
using System;
using Bralenix.Models;

namespace Bralenix.ViewModels
{
    public static class McScheduleParser
    {
        /// <summary>
        /// Any frequency other than None collapses to Specific, so the original kind is lost after
        /// a round trip through GetSettings.
        /// </summary>
        public static Umbrella.Common.Data.DeviceActionScenario.FrequencyType ToProfileVmFrequency(this Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p)
        {
            switch (p.ScheduleParameter.Frequency)
            {
                case Umbrella.Common.Data.DeviceActionScenario.FrequencyType.None:
                    return Umbrella.Common.Data.DeviceActionScenario.FrequencyType.None;
                default:
                    return Umbrella.Common.Data.DeviceActionScenario.FrequencyType.Specific;
            }
        }

        /// <summary>
        /// DayOfWeek as int, Sunday 0 through Saturday 6, matching the order of WeekdayList.
        /// </summary>
        public static int ToProfileVmWeekday(this Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p)
        {
            return (int)p.ScheduleParameter.Week;
        }

        public static DateTime ToProfileVmTimeStamp(this Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p)
        {
            return p.ScheduleParameter.StartTime;
        }

        /// <summary>
        /// None gives the every-day text. Otherwise Week is shifted by one before the cast to
        /// Weekday, so Sunday (0) looks up Weekday value 1 in WeekdayDictionary.
        /// </summary>
        public static string ToTaskVmFrequency(this Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p)
        {
            switch (p.ScheduleParameter.Frequency)
            {
                case Umbrella.Common.Data.DeviceActionScenario.FrequencyType.None:
                    return Properties.Resources.Common_Text_EveryDay;
                default:
                    return Info.WeekdayDictionary[(Umbrella.Common.Data.ConfigurationControl.Weekday)((int)p.ScheduleParameter.Week + 1)];
            }
        }

        /// <summary>
        /// Hour and minute are each padded to two digits and seconds are dropped, so 9:05:40 gives
        /// "09:05".
        /// </summary>
        public static string ToTaskVmTimeStamp(this Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p)
        {
            return p.ScheduleParameter.StartTime.Hour.ToString().PadLeft(2, '0') + ":" + p.ScheduleParameter.StartTime.Minute.ToString().PadLeft(2, '0');
        }
    }
}
