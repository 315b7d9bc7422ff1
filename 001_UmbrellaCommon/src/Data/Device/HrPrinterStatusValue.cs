namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// PrinterStatus of HOST-RESOURCE-MIB
    /// </summary>
    public enum HrPrinterStatusValue
    {
        /// <summary>
        /// It is printing now.
        /// </summary>
        Print = 4,

        /// <summary>
        /// It is waiting for the print job.
        /// </summary>
        Wait = 5
    }
}
