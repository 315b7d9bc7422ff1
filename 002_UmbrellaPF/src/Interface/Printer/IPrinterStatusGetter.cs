namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Interface for the status getter.
    /// </summary>
    public interface IPrinterStatusGetter
    {
        /// <summary>
        /// Check if the specific printer is online or not.
        /// </summary>
        /// <param name="printerName">Target printer name.</param>
        /// <returns>True: online. False: offline.</returns>
        bool IsOnline(string printerName);
    }
}
