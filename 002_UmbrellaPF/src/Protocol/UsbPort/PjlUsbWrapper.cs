using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Interface.Printer;

namespace Umbrella.PF.Protocol.UsbPort
{
    /// <summary>
    /// An installed USB printer (one with the maker's driver) opened through brlm03a.dll: the
    /// printer whose PJL model name and serial number match is looked up among the installed
    /// printers and its port kept open. Result tells why no port is open.
    /// </summary>
    public class PjlUsbWrapper
    {
        public static readonly IntPtr InvalidHandler = new IntPtr(-1);

        private const int TimeoutSec = 5;

        public PjlUsbWrapper(string modelName, string serialNumber)
        {
            Result = CallbackResult.TargetNotFound;
            IEnumerable<string> printers;
            try
            {
                printers = new PrinterEnumerator().EnumInstalledPrinterNames().ToList();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Result = CallbackResult.ConnectionError;
                return;
            }

            foreach (var printerName in printers)
            {
                var (exists, info2) = Win32PrinterInfoGetter.GetPrinterInfo2(printerName);
                if (!exists || !IsUsbSupportedDevice(info2))
                {
                    continue;
                }

                var handle = Brlm03aCaller.BrOpenLmPrinter(printerName);
                if (!IsValidPrinterHandler(handle))
                {
                    Result = CallbackResult.ConnectionError;
                    continue;
                }

                var (modelResult, model) = GetModelName(handle);
                Brlm03aCaller.GetReadBackFromPrinter(printerName, handle, PjlSendData.PjlSerialNumPrn, out var serialBytes, out var serialResult, TimeoutSec);
                if (modelResult && model == modelName && serialResult == Brlm03aCaller.Success
                    && FirstValue(Encoding.UTF8.GetString(serialBytes)) == serialNumber)
                {
                    DriverName = printerName;
                    PrinterHandler = handle;
                    Result = CallbackResult.Success;
                    return;
                }

                Brlm03aCaller.BrCloseLmPrinter(handle);
            }
        }

        public string DriverName { get; private set; } = string.Empty;

        public IntPtr PrinterHandler { get; private set; } = InvalidHandler;

        public CallbackResult Result { get; private set; }

        public static bool IsValidPrinterHandler(IntPtr handle)
        {
            return handle != IntPtr.Zero && handle != InvalidHandler;
        }

        /// <summary>A printer on a USB port (USB001, ...) can be reached through brlm03a.dll.</summary>
        public static bool IsUsbSupportedDevice(Win32PrinterInfoGetter.PRINTER_INFO_2 info)
        {
            return info.pPortName?.StartsWith("USB", StringComparison.OrdinalIgnoreCase) == true;
        }

        /// <summary>The model name the printer answers to PJL INFO ID.</summary>
        public static (bool, string) GetModelName(IntPtr handle)
        {
            if (!Brlm03aCaller.GetReadBackFromPrinter(string.Empty, handle, PjlSendData.PjlModelInfo, out var answer, out _, TimeoutSec))
            {
                return (false, string.Empty);
            }

            var model = FirstValue(Encoding.UTF8.GetString(answer));
            return (!string.IsNullOrEmpty(model), model);
        }

        public bool IsOpenPrinterHandler()
        {
            return IsValidPrinterHandler(PrinterHandler);
        }

        public bool SendDataViaUsb(byte[] data)
        {
            return Brlm03aCaller.WriteToPrinter(DriverName, PrinterHandler, data, out _);
        }

        /// <summary>Sends data and reads the answer until endCheck(received, sent) holds, or the time is up.</summary>
        public (int, byte[]) SendDataEx(byte[] data, int readTimeoutSec, Func<byte[], byte[], bool> endCheck = null)
        {
            Brlm03aCaller.Exchange(PrinterHandler, data, readTimeoutSec,
                endCheck == null ? (Func<List<byte>, bool>)null : received => endCheck(received.ToArray(), data), out var readBack, out var result);
            return (result, readBack);
        }

        /// <summary>Reads and drops whatever the printer still has to send.</summary>
        public void EmptyBuffer()
        {
            Brlm03aCaller.Exchange(PrinterHandler, new byte[0], 1, received => false, out _, out _);
        }

        /// <summary>The first line of a PJL answer that is not the echoed request, unquoted.</summary>
        private static string FirstValue(string answer)
        {
            var line = answer.Split(new[] { '\r', '\n', '\f' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(x => !x.StartsWith("@PJL", StringComparison.Ordinal) && !x.StartsWith("\u001B", StringComparison.Ordinal));
            return line?.Trim().Trim('"') ?? string.Empty;
        }
    }
}
