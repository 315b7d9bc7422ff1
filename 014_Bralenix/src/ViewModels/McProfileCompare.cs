/*
 * Decides whether two certificate profiles hold the same editable settings, comparing strings
 * ordinally and the schedule member by member, with start times matched only to the minute.
 */
using Umbrella.Common.Data.AutoProvisioning;
using System;

namespace Bralenix.ViewModels
{
    public static class McProfileCompare
    {
        /// <summary>
        /// Both profiles and both ScheduleParameter values must be non-null, and two null strings
        /// compare equal. ProfileId, ManageCertificateId and Active are not compared, so profiles
        /// differing only there count as equal, as do start times 08:30:15 and 08:30:59.
        /// </summary>
        public static bool CompareTo(this Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p1, Umbrella.Common.Data.AutoProvisioning.ManageCertificateProfile p2)
        {
            return string.Compare(p1.Name, p2.Name, StringComparison.Ordinal) == 0 &&
               string.Compare(p1.DevicePassword, p2.DevicePassword, StringComparison.Ordinal) == 0 &&
               string.Compare(p1.CaCertificateFile, p2.CaCertificateFile, StringComparison.Ordinal) == 0 &&
               string.Compare(p1.DeviceCertificateFile, p2.DeviceCertificateFile, StringComparison.Ordinal) == 0 &&
               string.Compare(p1.DeviceCertificatePassword, p2.DeviceCertificatePassword, StringComparison.Ordinal) == 0 &&
               p1.DaysRemaining==p2.DaysRemaining &&
               p1.ScheduleParameter.DailyCollection == p2.ScheduleParameter.DailyCollection &&
               p1.ScheduleParameter.Day == p2.ScheduleParameter.Day &&
               p1.ScheduleParameter.Frequency == p2.ScheduleParameter.Frequency &&
               p1.ScheduleParameter.Interval == p2.ScheduleParameter.Interval &&
               p1.ScheduleParameter.StartTime.Hour == p2.ScheduleParameter.StartTime.Hour &&
               p1.ScheduleParameter.StartTime.Minute == p2.ScheduleParameter.StartTime.Minute &&
               p1.ScheduleParameter.Week == p2.ScheduleParameter.Week;
        }
    }
}
