/*
 * Schedule frequencies: Everyday to OneTime take 0–4, OnStartup is 5, MasterSettingTransaction is
 * 6, Day is 7, and None to Specific take 8–10; every other name is an alias of one of these
 * values.
 */
namespace Umbrella.Common.Data.DeviceActionScenario
{
    public enum FrequencyType
    {
        Everyday, Weekly, Monthly, Cycle, OneTime,
        // used by 010 (the service)
        OnStartup, MasterSettingTransaction, Daily = Everyday, ByDay = Everyday, ByWeek = Weekly, ByMonth = Monthly,
        Cyclic = Cycle, ByMinute = Cycle, Instant = OneTime, InstantTask = OneTime,
        // used by 014
        Day = 7,
        None,
        Now,
        Specific,
    }
}
