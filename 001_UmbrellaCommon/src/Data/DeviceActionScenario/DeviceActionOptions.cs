/*
 * Holds the JSON-bound types for a device action scenario: a result record with per-device
 * outcomes, and a schedule that decides when the action runs. Both Validate methods load a schema
 * file from the executing assembly's folder on every call and report whether a JSON object string
 * meets it. A scheduler calls IsMatched with the current time to see whether the action fires now.
 * It calls CheckUpdateTime with the last update time to see whether a scheduled run has passed
 * since then. IsMatched changes StartTime in Cycle mode, so the two methods share that state and
 * call order matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema;

namespace Umbrella.Common.Data.DeviceActionScenario
{
    /// <summary>
    /// Result of one scenario run: the run's time span plus one entry per device, read and written
    /// under the JSON names given.
    /// </summary>
    public class ResultParameter
    {
        /**
        * @var DateTime
        */
        [JsonProperty("start_time")]
        public DateTimeOffset StartTime;

        /**
         * @var DateTime
         */
        [JsonProperty("end_time")]
        public DateTimeOffset EndTime;

        /**
         * @var array
         */
        [JsonProperty("list_of_results")]
        public List<ResultForEachDevice> ListOfResults;

        /// <summary>
        /// Reads result.schema.json beside the assembly and parses it synchronously on each call,
        /// with no caching. Returns true only when validation reports zero errors. A null assembly
        /// directory throws InvalidOperationException, and text that is not a JSON object makes
        /// JObject.Parse throw instead of returning false.
        /// </summary>
        public static bool Validate(string resultJsonString)
        {
            var json_schema = JsonSchema.FromJsonAsync(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? throw new InvalidOperationException(), "result.schema.json"))).GetAwaiter().GetResult();
            return json_schema.Validate(JObject.Parse(resultJsonString)).Count == 0;
        }
    }

    /// <summary>
    /// One device's entry in a result list; Result is a plain integer with no meaning fixed in this
    /// type.
    /// </summary>
    public class ResultForEachDevice
    {
        /**
         * @var string
         */
        [JsonProperty("device_id")]
        public string DeviceId;

        /**
         * @var int
         */
        [JsonProperty("result")]
        public int Result;
    }

    /// <summary>
    /// Frequency decides which other fields count: StartTime's hour and minute in every mode, Week
    /// for Weekly, Day for Monthly, Interval for Cycle, and DailyCollection for Weekly and Monthly
    /// in IsMatched.
    /// </summary>
    [Serializable]
    public class ScheduleParameter
    {
        /**
        * @var FrequencyType
        */
        [JsonProperty("frequency")]
        public FrequencyType Frequency { get; set; }

        /**
         * @var DateTime
         */
        [JsonProperty("start_time")]
        public DateTime StartTime { get; set; }

        /**
         * @var DayOfWeek
         */
        [JsonProperty("week_day")]
        public DayOfWeek Week { get; set; } = DayOfWeek.Monday;

        /**
         * @var int
         */
        [JsonProperty("month_day")]
        public int Day { get; set; }

        /**
         * @var int
         */
        [JsonProperty("Interval")]
        public int Interval { get; set; }

        /// <summary>
        /// indicate is or not need to collect daily.
        /// </summary>
        [JsonProperty("DailyCollection")]
        public bool DailyCollection { get; set; }

        /// <summary>
        /// Same pattern as ResultParameter.Validate, checked against
        /// schedule_parameter.schema.json.
        /// </summary>
        public static bool Validate(string scheduleParameterJsonString)
        {
            var json_schema = JsonSchema.FromJsonAsync(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? throw new InvalidOperationException(), "schedule_parameter.schema.json"))).GetAwaiter().GetResult();
            return json_schema.Validate(JObject.Parse(scheduleParameterJsonString)).Count == 0;
        }

        /// <summary>
        /// 給定時間判斷是否為排程執行時間
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public MatchedType IsMatched(DateTime time)
        {
            // Only hour and minute are compared, never seconds, so every call within the matching
            // minute gets the same answer. Frequency values outside the four cases fall through to
            // NotMatched.
            switch (Frequency)
            {
                case FrequencyType.Cycle:
                    // Cycle compares day of month, hour and minute but not month or year. Example:
                    // StartTime on day 3 at 06:00 with Interval 24 matches on day 3 at 06:00 and
                    // moves StartTime to day 4, so a second call in the same minute no longer
                    // matches.
                    if (time.Day == StartTime.Day && time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        StartTime = StartTime.AddHours(Interval);  // e.g. Interval equals to 168 => Hr = Hr + 24*7
                        return MatchedType.Matched;
                    }
                    break;
                case FrequencyType.Everyday:
                    if (time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        return MatchedType.Matched;
                    }

                    break;
                case FrequencyType.Weekly:
                    // Checked first, so on the chosen weekday DailyCollection is never returned.
                    if (time.DayOfWeek == Week && time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        return MatchedType.Matched; 
                    }

                    // On any other weekday a set DailyCollection flag still yields DailyCollection
                    // at the scheduled time.
                    if (DailyCollection && time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        return MatchedType.DailyCollection;
                    }
                    break;
                case FrequencyType.Monthly:
                    
                    if (time.Day == Day && time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        return MatchedType.Matched;
                    }

                    // Catches months shorter than Day. Example: with Day 31, on the 1st after a
                    // 30-day month the text is that month followed by /31, which fails to parse,
                    // so the run happens on that 1st. With Day 1 the check above already matched.
                    if (time.Day == 1 && time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        // "month/day" is parsed with the invariant culture and current year. If the day
                        // exists in the previous month, that month already ran, so there is no
                        // match here and no DailyCollection check.
                        if (DateTime.TryParseExact(string.Format("{0}/{1}", time.AddMonths(-1).Month, this.Day), "M/d", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                        {
                            break;
                        }

                        return MatchedType.Matched;
                    }

                    // At the scheduled time this is only reached on days other than Day and the
                    // 1st, so a 1st never returns DailyCollection.
                    if (DailyCollection && time.Hour == StartTime.Hour && time.Minute == StartTime.Minute)
                    {
                        return MatchedType.DailyCollection;
                    }
                    break;
                default:
                    break;
            }
            return MatchedType.NotMatched;
        }

        /// <summary>
        /// Returns true when the next scheduled time after lastUpdateTime lies strictly between it
        /// and nowTime. Cycle and any other Frequency return false.
        /// </summary>
        public bool CheckUpdateTime(DateTime nowTime, DateTime lastUpdateTime)
        {
            int checkDay = 0;
            // A last update in year 1974 returns false before any frequency is checked.
            if (lastUpdateTime.Year == 1974)
            {
                return false;
            }

            switch (Frequency)
            {
                case FrequencyType.Everyday:
                    // Compares against the full StartTime date and the next StartTime time of day
                    // after the last update.
                    var dailyCheckTime = lastUpdateTime.Date + this.StartTime.TimeOfDay;
                    if (dailyCheckTime <= lastUpdateTime)
                    {
                        dailyCheckTime = dailyCheckTime.AddDays(1);
                    }

                    // Example: StartTime at 08:00 and a last update at 09:30 give a check time of
                    // 08:00 the next day; true only once nowTime passes that and the full
                    // StartTime.
                    if (nowTime > this.StartTime && nowTime > dailyCheckTime)
                    {
                        return true;
                    }
                    break;
                case FrequencyType.Weekly:
                    // DayOfWeek runs from Sunday 0 to Saturday 6, so this counts days forward to
                    // Week. Example: Week Monday (1) and a last update on Wednesday (3) give 7 +
                    // (1 - 3) = 5.
                    if (this.Week < lastUpdateTime.DayOfWeek)
                    {
                        checkDay = 7 + (this.Week - lastUpdateTime.DayOfWeek);
                    }
                    else
                    {
                        checkDay = this.Week - lastUpdateTime.DayOfWeek;
                    }

                    // Seconds are dropped: the scheduled hour and minute on the last update's
                    // date, then moved checkDay days on.
                    var checkTime = new DateTime(lastUpdateTime.Year, lastUpdateTime.Month, lastUpdateTime.Day, this.StartTime.Hour, this.StartTime.Minute, 0);
                    checkTime = checkTime.AddDays(checkDay);
                    // When checkDay is 0 and the check time is not later than the last update,
                    // the check moves a week on.
                    if (checkTime <= lastUpdateTime)
                    {
                        checkTime = checkTime.AddDays(7);
                    }
                    if (nowTime > checkTime && checkTime > lastUpdateTime)
                    {
                        return true;
                    } 
                    break;
                case FrequencyType.Monthly:
                    // Built as text so a day that the month lacks, such as 31 in a 30-day month,
                    // is caught by the parse below.
                    var checkTimeString = string.Format("{0}/{1}/{2} {3}:{4}:00", lastUpdateTime.Year, lastUpdateTime.Month, this.Day, this.StartTime.Hour, this.StartTime.Minute);
                    DateTime checkMonthTime;
                    // If the last update is already past Day (or on Day at or after the scheduled
                    // time) in its month, the next check falls in the following month, and
                    // checkDay records that extra month.
                    if (lastUpdateTime.Day > this.Day || (lastUpdateTime.Day == this.Day && lastUpdateTime.TimeOfDay >= new TimeSpan(this.StartTime.Hour, this.StartTime.Minute, 0)))
                    {
                        var time = lastUpdateTime.AddMonths(1);
                        checkTimeString = string.Format("{0}/{1}/{2} {3}:{4}:00", time.Year, time.Month, this.Day, this.StartTime.Hour, this.StartTime.Minute);
                        checkDay = 1;
                    }
                    
                    // DateTime.TryParse here uses the current culture. On failure the check
                    // becomes the 1st at the scheduled time, 1 + checkDay months on. Example: Day
                    // 30 and a last update on the 30th of a January after the start time give
                    // checkDay 1 and text for February 30, which fails, so the check is March 1,
                    // the same day IsMatched catches up.
                    if (!DateTime.TryParse(checkTimeString, out var lastUpdateMonthCheckTime))
                    {
                        lastUpdateMonthCheckTime = new DateTime(lastUpdateTime.Year, lastUpdateTime.Month, 1, StartTime.Hour, StartTime.Minute, 0);
                        checkMonthTime = lastUpdateMonthCheckTime.AddMonths(1 + checkDay);
                    }
                    else
                    {
                        checkMonthTime = lastUpdateMonthCheckTime;
                    }

                    // Both comparisons are strict: a nowTime equal to the check time is not yet
                    // due.
                    if (nowTime > checkMonthTime && checkMonthTime > lastUpdateTime)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            return false;
        }

    }
}
