/*
 * Wraps a printer's basic information and answers whether it is online, choosing the status source
 * by the port type.
 */
using System;
using System.Threading.Tasks;

namespace Umbrella.PF.Interface.Printer
{
    public class PrinterDevice : IPrinterDevice
    {
        public PrinterDeviceBasicInformation BasicInformation { get; }


        public bool IsOnline()
        {
            var printerName = BasicInformation.PrinterName;

            // USB ports are checked through WMI, and network ports, WSD ports included since they
            // resolve to Net, through the spooler status bits; Etc and any other type report
            // false.
            return BasicInformation.Port.Type switch
            {
                PortType.Usb => new PrinterStatusGetterFromWMI().IsOnline(printerName),
                PortType.Net => new PrinterStatusGetterFromPrinterInfo().IsOnline(printerName),
                _ => false,
            };
        }
        

        public async Task<bool> IsOnlineAsync()
        {
            return await Task.Run(IsOnline).ConfigureAwait(false);
        }

        public PrinterDevice(PrinterDeviceBasicInformation printerDeviceBasicInformation)
        {
            BasicInformation = printerDeviceBasicInformation;
        }
    }
}
