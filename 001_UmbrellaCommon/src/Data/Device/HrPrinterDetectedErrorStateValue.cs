namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// Bit map value of DeviceStatus of HOST-RESOURCE-MIB
    /// </summary>
    public enum HrPrinterDetectedErrorStateValue
    {
        /// <summary>
        /// Call for maintenance.
        /// </summary>
        ServiceCall = 1, //'b00000001,

        /// <summary>
        /// There is a paper jam.
        /// </summary>
        Jam = 4, //'b00000100,

        /// <summary>
        /// At least one door or cover on is open.
        /// </summary>
        CoverOpen = 8, //'b00001000,

        /// <summary>
        /// Lack of toner.
        /// </summary>
        NoToner = 16, //'b00010000,

        /// <summary>
        /// Few of toner.
        /// </summary>
        TonerLow = 32, //'b00100000,

        /// <summary>
        /// Lack of paper.
        /// </summary>
        NoPaper = 64, //'b01000000,
    }
}
