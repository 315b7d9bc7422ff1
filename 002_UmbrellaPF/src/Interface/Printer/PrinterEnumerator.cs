/*
 * Lists installed printers and builds their information and device objects as lazy LINQ chains.
 * Names come from the spooler, each name is looked up twice through winspool for printer and
 * driver data, and the port name is resolved by PortGetter. Nothing is queried until the caller
 * enumerates, and every enumeration repeats the queries.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.PF.Interface.Printer
{
    public class PrinterEnumerator : IPrinterEnumerator
    {
        #region 名前取得

        #region Win32
        
        /// <summary>
        /// インストールを確認できたプリンタの名前を列挙
        /// </summary>
        /// <returns>プリンタ名</returns>
        /// <remarks>
        /// System.Drawing.Printing.PrinterSettings.InstalledPrinters
        /// 例外 X
        /// </remarks>
        public IEnumerable<string> EnumInstalledPrinterNames()
        {
            // The probe sits outside the loop because a yield return cannot be inside a try block
            // that has a catch clause; if the spooler is unavailable the sequence is empty instead
            // of throwing.
            var hasSpoolerRunning = true;
            try
            {
                var dummy = PrinterSettings.InstalledPrinters;
            }
            catch
            {
                Logger.Error(LogCategory.LibraryPrivate, "Print spooler is not running.");
                hasSpoolerRunning = false;
            }

            if (hasSpoolerRunning)
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    yield return printer;
                }
            }
        }
        #endregion

        #endregion

        #region プリンタ情報

        #region Win32

        public IEnumerable<PrinterDeviceBasicInformation> EnumPrinterBasicInformation()
        {
            // Unlike the name listing, failures here are not caught: an exception from either
            // winspool lookup reaches the caller partway through enumeration.
            return EnumInstalledPrinterNames()
                  .Select(printer => new {printer, info = Win32PrinterInfoGetter.GetPrinterInfo(printer)})
                  .Select(a => new {a, driver = Win32PrinterInfoGetter.GetDriverInfo(a.printer) })
                  .Select(a => new PrinterDeviceBasicInformation(
                              printerName: a.a.info.pPrinterName,
                              driverName: a.a.info.pDriverName,
                              port: PortGetter.Get(a.a.info.pPortName),
                              vendor: a.driver.Provider));
        }

        #endregion

        #endregion

        public IEnumerable<PrinterDevice> EnumPrinterDevices()
        {
            return EnumPrinterBasicInformation().Select(info => new PrinterDevice(info));
        }

        public IEnumerable<PrinterDevice> EnumBrotherPrinterDevices()
        {
            return EnumPrinterDevices().Where(p => p.BasicInformation.IsBrother());
        }
    }
}
