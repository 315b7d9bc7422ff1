/*
 * Each public method looks up an ADS USB device by model name and serial number through
 * AdsPjl.GetAdsDevice, then works on it inside a using block so it is disposed on every return
 * path. When the lookup yields null, the method returns the result code the lookup reported, or
 * nothing for EmptyBuffer. The two SendDataFromFile overloads send bytes taken from a file or from
 * a buffer and map the send outcome to Success or UsbSendFail. SendDataEx sends and reads a reply,
 * and EmptyBuffer clears the device buffer.
 */
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using static Umbrella.PF.Protocol.UsbPort.ConnectAdsUsb;
using System;
using System.IO;
using MadWizard.WinUSBNet;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.UsbControl
{
    /// <summary>
    /// Control Classes for the Send to ADS via USB.
    /// - If it must be highly optimized for each printer, it must be included in the Manager.
    /// </summary>
    public class SendDataToAds
    {
        /// <summary>
        /// - Send the Data from file.
        /// </summary>
        public CallbackResult SendDataFromFile(string modelName, string serialNumber, string filePath)
        {
            var device = AdsPjl.GetAdsDevice(modelName, serialNumber, out var callbackResult);
            // A using statement accepts a null resource and skips Dispose in that case, which is
            // why the null check can sit inside the block.
            using (device)
            {
                if (device == null)
                {
                    // callbackResult is the code GetAdsDevice set when it could not supply a
                    // device, so the caller sees why the lookup failed.
                    return callbackResult;
                }

                // Try checking the FilePath.
                if (string.IsNullOrEmpty(filePath))
                {
                    // Cannot find the file.
                    Logger.Error(LogCategory.Print, "FilePath Error : " + filePath + " (Model Name : " + modelName + ",  Serial Number : " + serialNumber + ")");

                    // A null or empty path gets the same code as a missing file.
                    return CallbackResult.PrintMediaNotFound;
                }

                byte[] sendData;
                try
                {
                    // This read only turns file access errors into result codes; its bytes are
                    // discarded.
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

                    // Any other read failure, such as a malformed path or an I/O error, becomes
                    // CallerError.
                    return CallbackResult.CallerError;
                }

                // The bytes sent are read again here, outside the try, so an exception from this
                // read reaches the caller.
                sendData = File.ReadAllBytes(filePath);

                // Send the Data.
                return (SendOperationForUsb(device, sendData)) ? CallbackResult.Success : CallbackResult.UsbSendFail;
            }
        }

        /// <summary>
        /// - Send the Data.
        /// </summary>
        public CallbackResult SendDataFromFile(string modelName, string serialNumber, byte[] sendBuf)
        {
            var device = AdsPjl.GetAdsDevice(modelName, serialNumber, out var callbackResult);
            using (device)
            {
                if (device == null)
                {
                    return callbackResult;
                }
                // The buffer goes to SendOperationForUsb unchanged; its boolean becomes Success or
                // UsbSendFail.
                return (SendOperationForUsb(device, sendBuf)) ? CallbackResult.Success : CallbackResult.UsbSendFail;
            }
        }

        /// <summary>
        /// - Send the Data and receive the response.
        /// </summary>
        public (CallbackResult, byte[]) SendDataEx(string modelName, string serialNumber, byte[] sendData, int readTimeout, Func<byte[], byte[], bool> endCheckFunc = null)
        {
            var device = AdsPjl.GetAdsDevice(modelName, serialNumber, out var callbackResult);
            using (device)
            {
                if (device == null)
                {
                    return (callbackResult, null);
                }

                // Send the Data.
                var recvData = AdsPjl.GetAdsDeviceBytes(device, sendData, readTimeout, endCheckFunc);

                // Success is returned whenever a device was found; recvData is passed through as
                // returned, so callers must check it themselves.
                return (CallbackResult.Success, recvData);
            }
        }

        /// <summary>
        /// - Empty the Buffer.
        /// </summary>
        public void EmptyBuffer(string modelName, string serialNumber)
        {
            // The lookup result is discarded, so a missing device is silently ignored.
            var device = AdsPjl.GetAdsDevice(modelName, serialNumber, out _);
            using (device)
            {
                if (device == null)
                {
                    return;
                }

                // Empty the Buffer.
                AdsPjl.EmptyBuffer(device);
            }
        }
    }
}
