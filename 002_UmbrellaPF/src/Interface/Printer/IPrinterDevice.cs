using System.Threading.Tasks;

namespace Umbrella.PF.Interface.Printer
{
    /// <summary>
    /// Printer device managed by Windows Spooler.
    /// </summary>
    public interface IPrinterDevice
    {
        /// <summary>
        /// Gets basic information.
        /// </summary>
        /// <value>Basic information.</value>
        PrinterDeviceBasicInformation BasicInformation { get; }

        /// <summary>
        /// Check if the printer is online or not.
        /// </summary>
        /// <returns>true: online, false: offline.</returns>
        bool IsOnline();

        /// <summary>
        /// Check if the printer is online or not.
        /// </summary>
        /// <returns>true: online, false: offline.</returns>
        Task<bool> IsOnlineAsync();
    }
}
