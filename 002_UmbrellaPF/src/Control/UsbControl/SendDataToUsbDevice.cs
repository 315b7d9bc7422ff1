using System;
using System.IO;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.UsbControl
{
    /// <summary>
    /// Control Classes for the Send to Printer via USB.
    /// - If it must be highly optimized for each printer, it must be included in the Manager.
    /// </summary>
    public class SendDataToUsbDevice
    {
        /// <summary>
        /// [Required] Set the Printer Handler.
        /// [Required] Open the UsbDevice
        /// - Send the Binary data.
        /// </summary>
        public CallbackResult DoSendData(PjlUsbWrapper pjlHandler, byte[] sendData)
        {
            // Check the Target UsbDevice.
            if (!pjlHandler.IsOpenPrinterHandler())
            {
                // When the handler is not open, the handler's own Result is passed through rather
                // than a generic send failure code.
                return pjlHandler.Result;
            }

            // Send the Data.
            if (!pjlHandler.SendDataViaUsb(sendData))
            {
                return CallbackResult.UsbSendFail;
            }

            return CallbackResult.Success;
        }

        /// <summary>
        /// [Required] Set the Printer Handler.
        /// [Required] Open the UsbDevice
        /// - Send the Binary data.
        /// </summary>
        public (CallbackResult, byte[]) DoSendDataEx(PjlUsbWrapper pjlHandler, byte[] sendData, int readTimeoutSec, Func<byte[], byte[], bool> endCheckFunc = null)
        {
            // Check the Target UsbDevice.
            if (!pjlHandler.IsOpenPrinterHandler())
            {
                return (pjlHandler.Result, null);
            }

            // Send the Data.
            var (result, recvData) = pjlHandler.SendDataEx(sendData, readTimeoutSec, endCheckFunc);
            if (result != Brlm03aCaller.Success)
            {
                // The reply bytes are returned alongside UsbSendFail, so a failed exchange still
                // hands recvData back to the caller.
                return (CallbackResult.UsbSendFail, recvData);
            }

            return (CallbackResult.Success, recvData);
        }

        /// <summary>
        /// [Required] Set the Printer Handler.
        /// [Required] Open the UsbDevice
        /// - Send the Data from file.
        /// </summary>
        public CallbackResult DoSendDataFromFile(PjlUsbWrapper pjlHandler, string filePath)
        {
            // Try checking the FilePath.
            if (string.IsNullOrEmpty(filePath))
            {
                // Cannot find the file.
                Logger.Error(LogCategory.Print, "FilePath Error : " + filePath + " Target Model Name + Serial Number : " + pjlHandler.DriverName);

                // A null or empty path yields the same code as a missing file, so callers cannot
                // tell the two apart.
                return CallbackResult.PrintMediaNotFound;
            }

            byte[] sendData;
            try
            {
                // This read only maps file errors to result codes; its bytes are discarded. The
                // specific catches must stay ahead of the general one, which turns any other
                // error, such as a missing directory, into CallerError.
                _ = File.ReadAllBytes(filePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Error(LogCategory.Print, ex.Message);

                return CallbackResult.PermissionErrorFileOpen;
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error(LogCategory.Print, ex.Message);

                return CallbackResult.PrintMediaNotFound;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Print, ex.Message);

                return CallbackResult.CallerError;
            }

            // This read sits outside the handlers above, so an error raised here reaches the
            // caller as an exception.
            sendData = File.ReadAllBytes(filePath);

            // Send the Data.
            return DoSendData(pjlHandler, sendData);
        }

        /// <summary>
        /// [Required] Set the Printer Handler.
        /// [Required] Open the UsbDevice
        /// - Empty the Buffer.
        /// </summary>
        public void EmptyBuffer(PjlUsbWrapper pjlHandler)
        {
            // Check the Target UsbDevice.
            if (!pjlHandler.IsOpenPrinterHandler())
            {
                // Nothing is reported when the handler is not open; the call just does nothing.
                return;
            }

            // Empty the Buffer.
            pjlHandler.EmptyBuffer();
        }
    }
}
