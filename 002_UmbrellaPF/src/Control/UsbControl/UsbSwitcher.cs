/*
 * Sends data to a printer, reads replies from it and flushes its input over USB, choosing one of
 * three routes per call. ADS models go to SendDataToAds. Other models first try a driver-backed
 * handle from a new PjlUsbWrapper. If that handle cannot be opened and the config allows
 * driverless use, the code falls back to raw PrintPortController transfers. Driverless reads drain
 * stale input, write the request, then poll until a check function is satisfied or time runs out.
 * The readback methods report Brlm03aCaller integer codes instead of CallbackResult. The device,
 * the driver policy and the cancellation token are fixed at construction.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using static Umbrella.PF.Control.Deploy.SettingLogger;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.UsbControl
{
    public class UsbSwitcher
    {
        /// <summary>
        /// In seconds; it is the default both for Read, on every route, and for the driverless
        /// readback.
        /// </summary>
        private const int DefaultReadWithoutDriverTimeoutSec = 30;

        private DeviceData DeviceData { get; }
        /// <summary>
        /// True means the driverless fallback is disabled. It is read once in the constructor, so
        /// later config changes do not affect an existing instance.
        /// </summary>
        private bool ForceDriver { get; }
        private CancellationToken CancelToken { get; }

        public UsbSwitcher(DeviceData deviceData, CancellationToken cancelToken)
        {
            DeviceData = deviceData;
            ForceDriver = GetForceDriver();
            CancelToken = cancelToken;
        }

        /// <summary>
        /// TryParse leaves value false when the setting is missing or unparsable, so the driver is
        /// forced unless the setting parses as true. Example: "True" gives value true and a return
        /// of false, which allows driverless use; "yes" or no entry returns true.
        /// </summary>
        public static bool GetForceDriver()
        {
            bool.TryParse(ConfigurationManager.AppSettings["UsbDriverlessConnection"], out var value);
            return !value;
        }

        public async Task<CallbackResult> Send(byte[] sendBytes)
        {
            // ADS models never touch the USB routes, and the driver policy is not consulted for
            // them.
            if (DeviceData.ModelType == ModelType.Ads)
            {
                return new SendDataToAds().SendDataFromFile(DeviceData.ModelName, DeviceData.Serial, sendBytes);
            }

            var usbWrapper = new PjlUsbWrapper(DeviceData.ModelName, DeviceData.Serial);
            // The driver route is always preferred when its handle opens, whatever the config
            // says.
            if (usbWrapper.IsOpenPrinterHandler())
            {
                Logger.Debug(LogCategory.Usb, $"USB Connection with drivers: (Driver Name:{usbWrapper.DriverName}, ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                var sendToUsbRes = new SendDataToUsbDevice().DoSendData(usbWrapper, sendBytes);
                // A failed status write is only logged and does not change the send result that is
                // returned.
                if (!PjlUtil.WriteStatus(usbWrapper))
                {
                    Logger.Debug(LogCategory.Usb, $"WriteStatus error:(ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                }

                return sendToUsbRes;
            }

            if (!ForceDriver)
            {
                Logger.Debug(LogCategory.Usb, $"USB Connection without drivers: (ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial}, Vendor ID:{DeviceData.VendorId}, Product ID:{DeviceData.ProductId})");
                // The token given to Task.Run only stops the task from starting if cancellation
                // comes first; once running, cancellation depends on the controller, which gets
                // the same token.
                return await Task.Run(async () => await SendWoDriver(sendBytes), CancelToken);
            }

            // Neither route is usable here, so the result the wrapper recorded while trying to
            // open is returned.
            return usbWrapper.Result;
        }

        /// <summary>
        /// checkFunc receives the whole reply collected so far and the sent bytes, and returns true
        /// to stop reading early. readTimeout is passed to whichever route is taken.
        /// </summary>
        public async Task<(CallbackResult result, byte[] data)> Read(byte[] sendBytes, int readTimeout = DefaultReadWithoutDriverTimeoutSec, Func<byte[], byte[], bool> checkFunc = null)
        {
            if (DeviceData.ModelType == ModelType.Ads)
            {
                return new SendDataToAds().SendDataEx(DeviceData.ModelName, DeviceData.Serial, sendBytes, readTimeout, checkFunc);
            }

            var usbWrapper = new PjlUsbWrapper(DeviceData.ModelName, DeviceData.Serial);
            if (usbWrapper.IsOpenPrinterHandler())
            {
                Logger.Debug(LogCategory.Usb, $"USB Connection with drivers: (Driver Name:{usbWrapper.DriverName}, ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                var send = new SendDataToUsbDevice().DoSendDataEx(usbWrapper, sendBytes, readTimeout, checkFunc);
                if (!PjlUtil.WriteStatus(usbWrapper))
                {
                    Logger.Debug(LogCategory.Usb, $"WriteStatus error:(ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                }

                return send;
            }

            if (!ForceDriver)
            {
                Logger.Debug(LogCategory.Usb, $"USB Connection without drivers: (ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial}, Vendor ID:{DeviceData.VendorId}, Product ID:{DeviceData.ProductId})");
                return await Task.Run(async () => await ReadWoDriver(sendBytes, readTimeout, checkFunc), CancelToken);
            }

            // With no usable route there is no data, so the tuple carries null.
            return (usbWrapper.Result, (byte[])null);
        }

        /// <summary>
        /// Nothing is returned, so a failure to open either route passes silently apart from any
        /// logging done by the callees.
        /// </summary>
        public async Task EmptyBuffer()
        {
            if (DeviceData.ModelType == ModelType.Ads)
            {
                new SendDataToAds().EmptyBuffer(DeviceData.ModelName, DeviceData.Serial);
                return;
            }

            var usbWrapper = new PjlUsbWrapper(DeviceData.ModelName, DeviceData.Serial);
            if (usbWrapper.IsOpenPrinterHandler())
            {
                Logger.Debug(LogCategory.Usb, $"USB Connection with drivers: (Driver Name:{usbWrapper.DriverName}, ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                new SendDataToUsbDevice().EmptyBuffer(usbWrapper);
            }
            else
            {
                if (!ForceDriver)
                {
                    Logger.Debug(LogCategory.Usb, $"USB Connection without drivers: (ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial}, Vendor ID:{DeviceData.VendorId}, Product ID:{DeviceData.ProductId})");
                    await Task.Run(async () => await EmptyBufferWoDriver(), CancelToken);
                }
            }
        }

        /// <summary>
        /// A valid hPrinter from the caller is used directly with the caller's driverName, and no
        /// status is written for it. Otherwise a handle is opened here, and it falls back to
        /// driverless when allowed. returnCode starts at Success; on the driverless route only an
        /// empty reply changes it.
        /// </summary>
        public async Task<(byte[] readData, int returnCode)> GetReadBackFromPml(string driverName, IntPtr hPrinter, byte[] dataWrite, int sendPmlCount, int dataWaitSec)
        {
            var returnCode = Brlm03aCaller.Success;
            byte[] readData;
            if (PjlUsbWrapper.IsValidPrinterHandler(hPrinter))
            {
                Brlm03aCaller.GetReadBackFromPml(driverName, hPrinter, dataWrite, sendPmlCount, out readData, out returnCode, dataWaitSec);
            }
            else
            {
                var usbWrapper = new PjlUsbWrapper(DeviceData.ModelName, DeviceData.Serial);
                if (usbWrapper.IsOpenPrinterHandler())
                {
                    Logger.Debug(LogCategory.Usb, $"USB Connection with drivers: (Driver Name:{usbWrapper.DriverName}, ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                    // sendPmlCount is used only on the driver routes; the driverless route ends
                    // its read by line count instead.
                    Brlm03aCaller.GetReadBackFromPml(usbWrapper.DriverName, usbWrapper.PrinterHandler, dataWrite, sendPmlCount, out readData, out returnCode, dataWaitSec);

                    if (!PjlUtil.WriteStatus(usbWrapper))
                    {
                        Logger.Debug(LogCategory.Usb, $"WriteStatus error:(ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                    }
                }
                else
                {
                    if (!ForceDriver)
                    {
                        Logger.Debug(LogCategory.Usb, $"USB Connection without drivers: (ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial}, Vendor ID:{DeviceData.VendorId}, Product ID:{DeviceData.ProductId})");
                        (_, readData) = await ReadWoDriver(dataWrite, dataWaitSec, ReadDataEndCheckFunc());
                        // The CallbackResult from ReadWoDriver is discarded, so a timeout that
                        // still collected some bytes leaves returnCode at Success. dataWaitSec
                        // serves as the read timeout.
                        if (readData == null || readData.Length == 0)
                        {
                            returnCode = Brlm03aCaller.ErrBrReadPort;
                        }
                    }
                    else
                    {
                        readData = null;
                        // Driverless use is disabled and the handle did not open, so this is
                        // reported as an open failure and not as a read failure.
                        returnCode = Brlm03aCaller.ErrBrOpenLmPrinter;
                        Logger.Debug(LogCategory.Usb, $"USB Open Error:(ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                    }
                }
            }

            return (readData, returnCode);
        }

        /// <summary>
        /// Same routing as GetReadBackFromPml, without the PML count; a caller-supplied valid
        /// handle skips the status write.
        /// </summary>
        public async Task<(byte[] readData, int returnCode)> GetReadBackFromPrinter(string driverName, IntPtr hPrinter, byte[] dataWrite, int dataWaitSec)
        {
            var returnCode = Brlm03aCaller.Success;
            byte[] readData;
            if (PjlUsbWrapper.IsValidPrinterHandler(hPrinter))
            {
                Brlm03aCaller.GetReadBackFromPrinter(driverName, hPrinter, dataWrite, out readData, out returnCode, dataWaitSec);
            }
            else
            {
                var usbWrapper = new PjlUsbWrapper(DeviceData.ModelName, DeviceData.Serial);
                if (usbWrapper.IsOpenPrinterHandler())
                {
                    Logger.Debug(LogCategory.Usb, $"USB Connection with drivers: (Driver Name:{usbWrapper.DriverName}, ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                    Brlm03aCaller.GetReadBackFromPrinter(usbWrapper.DriverName, usbWrapper.PrinterHandler, dataWrite, out readData, out returnCode, dataWaitSec);
                    if (!PjlUtil.WriteStatus(usbWrapper))
                    {
                        Logger.Debug(LogCategory.Usb, $"WriteStatus error:(ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                    }
                }
                else
                {
                    if (!ForceDriver)
                    {
                        Logger.Debug(LogCategory.Usb, $"USB Connection without drivers: (ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial}, Vendor ID:{DeviceData.VendorId}, Product ID:{DeviceData.ProductId})");
                        (_, readData) = await ReadWoDriver(dataWrite, dataWaitSec, ReadDataEndCheckFunc());
                        // Only the emptiness of the reply decides the code here; a driverless
                        // timeout with partial data still counts as Success.
                        if (readData == null || readData.Length == 0)
                        {
                            returnCode = Brlm03aCaller.ErrBrReadPort;
                        }
                    }
                    else
                    {
                        readData = null;
                        returnCode = Brlm03aCaller.ErrBrOpenLmPrinter;
                        Logger.Debug(LogCategory.Usb, $"USB Open Error:(ModelName:{DeviceData.ModelName}, Serial Number:{DeviceData.Serial})");
                    }
                }
            }

            return (readData, returnCode);
        }
        
        /// <summary>
        /// Goes straight to the driverless route, with no ADS or driver attempt and no ForceDriver
        /// check.
        /// </summary>
        public async Task<(byte[] readData, int returnCode)> GetReadBackFromPrinterWoDriver(byte[] dataWrite, int readTimeoutSec = DefaultReadWithoutDriverTimeoutSec)
        {
            var (_, readData) = await ReadWoDriver(dataWrite, readTimeoutSec, ReadDataEndCheckFunc());
            if (readData == null || readData.Length == 0)
            {
                return (null, Brlm03aCaller.ErrBrReadPort);
            }

            return (readData, Brlm03aCaller.Success);
        }

        private static Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            // Reading stops once the reply has at least as many counted lines as the request.
            // Example: sent "@PJL INFO ID\r\n" counts 1; received "@PJL INFO ID\r\nMODEL\r\n\f"
            // counts 2, and 2 ≥ 1 ends the read.
            return (received, sent) =>
            {
                var sentLineCount = GetNumberOfLines(sent);
                return GetNumberOfLines(received) >= sentLineCount;
            };
        }
        private static int GetNumberOfLines(byte[] data)
        {
            // Folding "\r\n\f" into "\r\n" keeps a form feed after the final break from counting
            // as a line. Only CRLF splits, so bare LF text counts as one line, and empty entries
            // are dropped.
            var lines = System.Text.Encoding.UTF8.GetString(data)
                                               .Replace("\r\n\f", "\r\n")
                                               .Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries)
                                               .ToList();
            // Lines starting with this escape sequence are not counted, in either the request or
            // the reply.
            lines.RemoveAll(x => x.StartsWith("\x1b%-12345X", StringComparison.Ordinal));
            return lines.Count;
        }

        private async Task<CallbackResult> SendWoDriver(byte[] sendBytes)
        {
            // Each call builds a fresh profile and forces the print port, so the DeviceData
            // instance itself is not changed.
            var devProfile = DeviceData.ToDeviceProfile();
            devProfile.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;

            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.SendWoDriver] Start sending...").ConfigureAwait(false);

            int nWrite = 0;

            // The dump happens before connecting, so a request is dumped even when the connection
            // later fails.
            WriteAllBytesDebug(GetDumpFileNameWithCurrentTimeStamp("send"), sendBytes, devProfile);

            CallbackResult result;
            using (var controller = new PrintPortController(CancelToken))
            {
                // The timeouts are short, so each ReadData or WriteData call returns quickly and
                // the loops below poll.
                controller.ReadTimeout = 100;
                controller.WriteTimeout = 100;
                if (await controller.Connect(devProfile))
                {
                    // Writes continue from the last offset until all bytes are sent. Example: 3000
                    // bytes may go out as 1024, 1024 and 952. A negative return ends the loop; a
                    // zero return retries at the same offset.
                    while (nWrite < sendBytes.Length)
                    {
                        var remaining = sendBytes.Length - nWrite;
                        var ret = controller.WriteData(sendBytes, nWrite, remaining);
                        if (ret < 0) break;
                        nWrite += ret;
                    }

                    // A short write counts as a link error even though part of the data reached
                    // the device.
                    if (nWrite != sendBytes.Length)
                    {
                        await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.SendWoDriver] Data writing has failed. Expected length = {sendBytes.Length}, Actual length = {nWrite}").ConfigureAwait(false);
                        result = CallbackResult.ComlinkError;
                    }
                    else
                    {
                        result = CallbackResult.Success;
                    }
                }
                else
                {
                    result = CallbackResult.ComlinkError;
                    await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.SendWoDriver] Connection to {devProfile} has failed").ConfigureAwait(false);
                }
            }

            // The logged size is nWrite, which stays 0 when the connection failed.
            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Information, $"[UsbSwitcher.SendWoDriver] Send size : {nWrite}").ConfigureAwait(false);
            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.SendWoDriver] Complete").ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Public so the readback methods can call it directly; callers then get the 1000 ms sleep
        /// and polling on their own task, not on a Task.Run thread.
        /// </summary>
        public async Task<(CallbackResult result, byte[] data)> ReadWoDriver(byte[] sendBytes, int readTimeoutSec, Func<byte[], byte[], bool> checkFunc = null)
        {
            var devProfile = DeviceData.ToDeviceProfile();
            devProfile.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;

            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Start reading...").ConfigureAwait(false);

            // This stays null when connect or write fails, and ComlinkError is returned then.
            byte[] receivedBytes = null;
            // Set only when the polling loop runs out of time; it turns a collected reply into
            // ComlinkError.
            bool timeout = false;

            WriteAllBytesDebug(GetDumpFileNameWithCurrentTimeStamp("readreq"), sendBytes, devProfile);

            using (var controller = new PrintPortController(CancelToken))
            {
                controller.ReadTimeout = 100;
                controller.WriteTimeout = 100;
                if (await controller.Connect(devProfile))
                {
                    // trashed data reading
                    while (true)
                    {
                        // Drains stale input until the first empty read, so leftover replies to
                        // earlier requests are not mixed into this one. A negative read aborts
                        // with ComlinkError.
                        var buf = new byte[1024];
                        var ret = controller.ReadData(buf, 0, buf.Length);
                        if (ret == 0)
                        {
                            break;
                        }
                        if (ret < 0)
                        {
                            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Read throw from {devProfile} has failed").ConfigureAwait(false);
                            return (CallbackResult.ComlinkError, null);
                        }

                        // Blocks the current thread between drain reads instead of awaiting.
                        Task.Delay(100).Wait();
                    }

                    // data writing
                    int nWrite = 0;
                    while (nWrite < sendBytes.Length)
                    {
                        var remaining = sendBytes.Length - nWrite;
                        var ret = controller.WriteData(sendBytes, nWrite, remaining);
                        if (ret < 0) break;
                        nWrite += ret;
                    }

                    if (nWrite == sendBytes.Length)
                    {
                        // Gives the device a second to begin replying before polling; this blocks
                        // the thread.
                        Thread.Sleep(1000);

                        // data reading
                        using (var ms = new MemoryStream())
                        {
                            int ret;
                            var buf = new byte[1024];
                            // The timeout is measured from the start of polling, not from the last
                            // data, and it is only checked on empty reads. Example: with
                            // readTimeoutSec 30 and data arriving until 31 s, the next empty read
                            // still times out.
                            var start = DateTime.Now;
                            // A negative read ends the loop without setting timeout, so the bytes
                            // gathered so far are returned as Success.
                            while ((ret = controller.ReadData(buf, 0, buf.Length)) >= 0)
                            {
                                if (ret == 0)
                                {
                                    if (DateTime.Now - start > TimeSpan.FromSeconds(readTimeoutSec))
                                    {
                                        await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Data reading is timeout (readTimeoutSec = {readTimeoutSec}).").ConfigureAwait(false);
                                        timeout = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    ms.Write(buf, 0, ret);
                                    // checkFunc is handed a new copy of the entire buffer after
                                    // every chunk, not just the latest chunk.
                                    if (checkFunc != null && checkFunc(ms.ToArray(), sendBytes))
                                    {
                                        await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Condition of checkFunc has been matched.").ConfigureAwait(false);
                                        break;
                                    }
                                }
                            }

                            // Collected even on timeout, so the caller gets partial data along
                            // with the error.
                            receivedBytes = ms.ToArray();
                        }
                    }
                    else
                    {
                        await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Data writing has failed. Expected length = {sendBytes.Length}, Actual length = {nWrite}").ConfigureAwait(false);
                        return (CallbackResult.ComlinkError, null);
                    }
                }
                else
                {
                    await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Connection to {devProfile} has failed").ConfigureAwait(false);
                    return (CallbackResult.ComlinkError, null);
                }
            }

            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Information, $"[UsbSwitcher.ReadWoDriver] Result size : {receivedBytes?.Length}").ConfigureAwait(false);
            // Dumped only after a successful connect and write.
            WriteAllBytesDebug(GetDumpFileNameWithCurrentTimeStamp("response"), receivedBytes, devProfile);

            if (timeout)
            {
                // The partial reply is still returned with the error, which is why callers check
                // the data's length on their own.
                return (CallbackResult.ComlinkError, receivedBytes);
            }

            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.ReadWoDriver] Complete").ConfigureAwait(false);

            return (CallbackResult.Success, receivedBytes);
        }

        /// <summary>
        /// Unlike the drain in ReadWoDriver, this keeps reading until more than 10 empty reads in a
        /// row, so 11 in total. Any data resets the count, and a negative read stops at once.
        /// Connection failure is only logged.
        /// </summary>
        private async Task EmptyBufferWoDriver()
        {
            var devProfile = DeviceData.ToDeviceProfile();
            devProfile.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;
            await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.EmptyBufferWoDriver] Start emptying buffer...").ConfigureAwait(false);
            using (var controller = new PrintPortController(CancelToken))
            {
                controller.ReadTimeout = 100;
                controller.WriteTimeout = 100;
                if (await controller.Connect(devProfile))
                {
                    // trashed data reading
                    int noDataReadTimes = 0;
                    int ret;
                    var buf = new byte[1024];
                    // There is no delay between reads, so the wait relies on the controller's read
                    // timeout.
                    while ((ret = controller.ReadData(buf, 0, buf.Length)) >= 0)
                    {
                        if (ret == 0)
                        {
                            noDataReadTimes++;
                            if (noDataReadTimes > 10)
                            {
                                break;
                            }
                        }
                        else
                        {
                            noDataReadTimes = 0;
                        }
                    }
                }
                else
                {
                    await SettingDebugger.Instance[devProfile].WriteLineAsync(SettingLogger.LogLevel.Trace, $"[UsbSwitcher.EmptyBufferWoDriver] Connection to {devProfile} has failed").ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The timestamp has millisecond resolution and uses the invariant culture, so names do not
        /// depend on the locale; two dumps with the same suffix in one millisecond share a name.
        /// </summary>
        public static string GetDumpFileNameWithCurrentTimeStamp(string suffix) => $"{suffix}_{DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)}.bin";

        /// <summary>
        /// The call is not awaited (warning 4014 is suppressed), so the caller continues before the
        /// dump completes.
        /// </summary>
        public static void WriteAllBytesDebug(string filePath, byte[] data, DeviceProfile devProfile)
        {
#pragma warning disable 4014
            SettingDebugger.Instance[devProfile].DumpBytesArray(filePath, data);
#pragma warning restore 4014
        }
    }
}
