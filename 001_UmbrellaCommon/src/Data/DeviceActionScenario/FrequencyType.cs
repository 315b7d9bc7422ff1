namespace Umbrella.Common.Data.DeviceActionScenario
{
    public enum FrequencyType
    {
        /// <summary>
        /// The values are implicit 0 to 4. Adding a member in the middle renumbers every later
        /// value.
        /// </summary>
        Everyday, Weekly, Monthly, Cycle, OneTime,
        // used by 014
        Day,
        None,
        Now,
        Specific
    }
}
