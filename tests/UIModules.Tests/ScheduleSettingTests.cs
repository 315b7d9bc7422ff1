using System;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;
using Xunit;

namespace UIModules.Tests
{
    public class ScheduleSettingTests
    {
        [Fact]
        public void AScheduleComesBackAsItWasShown()
        {
            // The full StartingTime, date part included, has to come back unchanged.
            var weekly = new Schedule { Type = Schedule.ScheduleType.Weekly, Weekly = DayOfWeek.Friday, StartingTime = new DateTime(1, 1, 2, 6, 30, 0) };

            var result = new ScheduleSettingWindowViewModel(weekly).Get();

            Assert.Equal((Schedule.ScheduleType.Weekly, DayOfWeek.Friday, weekly.StartingTime), (result.Type, result.Weekly, result.StartingTime));
        }

        [Fact]
        public void ACycleTakesPrecedenceOverTheChosenDayAndKeepsOnlyItsHours()
        {
            var vm = new ScheduleSettingWindowViewModel(new Schedule { Type = Schedule.ScheduleType.Monthly, MonthlyDay = 15 });
            // The page's own ScheduleType enum, not Schedule.ScheduleType, is what shows Monthly.
            Assert.Equal(ScheduleType.Monthly, vm.SettingType.Value);

            vm.IsCycle.Value = true;
            vm.EveryHour.Value = 6;
            var result = vm.Get();

            // With a cycle set, MonthlyDay falls back to a new Schedule's default, and only
            // CycleHour carries over.
            Assert.Equal((Schedule.ScheduleType.Cycle, 6, new Schedule().MonthlyDay), (result.Type, result.CycleHour, result.MonthlyDay));
        }
    }
}
