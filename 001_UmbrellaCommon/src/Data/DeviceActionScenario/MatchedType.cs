namespace Umbrella.Common.Data.DeviceActionScenario
{
    public enum MatchedType
    {
        /// <summary>
        /// The values are implicit 0 to 2, so NotMatched is the default.
        /// </summary>
        NotMatched, 
        Matched, //done cycle collection
        DailyCollection //one time collection
    }
}
