using System;
using System.Globalization;
using System.Threading;
using Umbrella.Common.Data.DeviceActionScenario;
using Xunit;

public class ScheduleParameterTests
{
    [Fact]
    public void MonthlyRunIsNotRepeatedOnTheFirstUnderDayMonthCulture()
    {
        // en-GB writes dates day-first. The thread's culture outlives the test, so it is restored
        // in finally.
        var culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
        try
        {
            // Day 13 exists in July, so 1 August is no stand-in run.
            var schedule = new ScheduleParameter { Frequency = FrequencyType.Monthly, Day = 13, StartTime = new DateTime(2025, 1, 13, 10, 0, 0) };
            // The time matches StartTime, so only the day decides.
            Assert.Equal(MatchedType.NotMatched, schedule.IsMatched(new DateTime(2025, 8, 1, 10, 0, 0)));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
