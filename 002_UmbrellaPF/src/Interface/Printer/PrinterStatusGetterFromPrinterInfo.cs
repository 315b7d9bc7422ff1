/*
 * Reports online state from the spooler's PRINTER_INFO_2 status word by splitting it into status
 * flags and looking for Offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.PF.Interface.Printer
{
    public class PrinterStatusGetterFromPrinterInfo : IPrinterStatusGetter
    {
        /// <summary>
        /// プリンタはオンラインか。
        /// </summary>
        /// <returns>オンラインであることを表すブール。</returns>
        public bool IsOnline(string printerName)
        {
            var printerInfo = Win32PrinterInfoGetter.GetPrinterInfo(printerName);
            // An exception from GetPrinterInfo, such as a printer that cannot be opened,
            // propagates to the caller.
            return !ConvertToPrinterInfoStatusList(printerInfo.Status).Contains(
                   Win32PrinterInfoGetter.PrinterInfoStatus.Offline);
        }

        public IEnumerable<Win32PrinterInfoGetter.PrinterInfoStatus> ConvertToPrinterInfoStatusList(uint status)
        {
            // Zero means no flag is set, which maps to Ready; otherwise each nonzero flag whose
            // bits are all present is kept, so 130 yields Error (2) and Offline (128).
            if (status == 0)
            {
                return new[] { Win32PrinterInfoGetter.PrinterInfoStatus.Ready } ;
            }

            return EnumratePrinterInfoStatus()
                  .Where(e => (uint)e != 0)
                  .Where(e => ((uint)e & status) == (uint)e);
        }

        private IEnumerable<Win32PrinterInfoGetter.PrinterInfoStatus> EnumratePrinterInfoStatus()
        {
            foreach (var e in Enum.GetValues(typeof(Win32PrinterInfoGetter.PrinterInfoStatus)))
            {
                yield return (Win32PrinterInfoGetter.PrinterInfoStatus)e;
            }
        }
    }
}
