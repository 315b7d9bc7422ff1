using System.Collections.Generic;

namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Printer device enumerator managed by Windows Spooler.
    /// </summary>
    public interface IPrinterEnumerator
    {
        /// <summary>
        /// Gets the inventory of available printers (informal interface).
        /// </summary>
        /// <returns>The inventory of available printers.</returns>
        IEnumerable<PrinterDevice> EnumBrotherPrinterDevices();

        /// <summary>
        /// Gets the inventory of available printers.
        /// </summary>
        /// <returns>The inventory of available printers.</returns>
        IEnumerable<PrinterDevice> EnumPrinterDevices();

        /// <summary>
        /// Gets the inventory of available printers.
        /// </summary>
        /// <returns>The inventory of available printers.</returns>
        IEnumerable<PrinterDeviceBasicInformation> EnumPrinterBasicInformation();
    }
}
