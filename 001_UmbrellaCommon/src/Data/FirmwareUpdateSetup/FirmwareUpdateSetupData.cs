namespace Umbrella.Common.Data.FirmwareUpdateSetup
{

    /// <summary>
    /// FirmwareUpdateSetupData
    /// </summary>
    public class FirmwareUpdateSetupData
    {
        /// <summary>
        /// All four values are set only in the constructor and never change afterwards.
        /// </summary>
        public Method Method { get; }
        public DaysOfWeek DaysOfWeek { get; }

        /// <summary>
        /// Start and end are stored as given; nothing here checks that TimeFrom comes before
        /// TimeTo.
        /// </summary>
        public Time TimeFrom { get; }

        public Time TimeTo { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdateSetupData"/> class.
        /// </summary>
        /// <param name="method">Firmware update method.</param>
        /// <param name="daysOfWeek">Days of week.</param>
        /// <param name="timeFrom">Time frame start time.</param>
        /// <param name="timeTo">Time frame end time.</param>
        public FirmwareUpdateSetupData(Method method, DaysOfWeek daysOfWeek, Time timeFrom, Time timeTo)
        {
            Method = method;
            DaysOfWeek = daysOfWeek;
            TimeFrom = timeFrom;
            TimeTo = timeTo;
        }

    }
}
