/*
 * Immutable record of a printer's name, driver, resolved port and driver provider, as built by the
 * enumerator.
 */
using System;

namespace Umbrella.PF.Interface.Printer
{
    public class PrinterDeviceBasicInformation
    {
        public PrinterDeviceBasicInformation(string printerName,
                                             string driverName,
                                             IPort port,
                                             string vendor)
        {
            PrinterName = printerName;
            DriverName = driverName;
            Port = port;
            Vendor = vendor;
        }

        public string PrinterName { get; }
        public string DriverName { get; }
        public IPort Port { get; }
        public string Vendor { get; }

        public bool IsBrother()
        {
            // A case-insensitive match on the whole provider string; a null vendor compares null
            // with the literal and gives false.
            return Vendor?.ToLower() == "brother";
        }
    }
}
