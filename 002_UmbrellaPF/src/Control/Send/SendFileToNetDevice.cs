/*
 * Sends a file or a byte buffer to a network printer by one of two routes: the Phoenix API through
 * SendWithPhoenix, or a raw port 9100 connection through P9100. SendFileForNetAsync first checks
 * that the path is non-empty and the file readable, then picks a route. For Phoenix-capable files
 * it runs the detailed password check. Pjlf and Pclf filter files also get the device's reply
 * back, which ParsePjlfData turns into the result. Otherwise it validates the password and
 * confirms over SNMP that port 9100 is enabled before sending. SendBytesAsync makes the same route
 * choice for an in-memory buffer but does no password check of its own on the Phoenix route.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.PF.Control.PjlFilter;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Port9100;

namespace Umbrella.PF.Control.Send
{
    /// <summary>
    /// 指定したIPアドレスのプリンタにデータを送信する
    /// </summary>
    public class SendFileToNetDevice
    {
        /// <summary>
        /// SendFileForNetAsync
        /// </summary>
        /// <param name="file">送信するファイルのパス</param>
        /// <param name="ip">送信対象のIPアドレス</param>
        /// <param name="password">アカウントパスワード</param>
        /// <param name="config">SNMP設定</param>
        /// <param name="phoenixCapability">機種のPhoenixのサポート状況</param>
        /// <param name="isBrotherOrOem">自社製品かどうか、もしくはそれのOEMであるかのフラグ。コアエンジンメーカーの製品を送信する際使用する</param>
        /// <returns>処理結果</returns>
        public async Task<CallbackResult> SendFileForNetAsync(string file, string ip, string? password, SnmpConfig config, PhoenixCapability phoenixCapability, bool isBrotherOrOem = true)
        {
            // A null or empty path is rejected before any file access; the log line then carries
            // an empty path.
            if (string.IsNullOrEmpty(file))
            {
                Logger.Error(LogCategory.Debug, "FilePath Error : " + file + " Target Address : " + ip);
                return CallbackResult.FileError;
            }

            // The whole file is read only to probe it, and the bytes are discarded. An access
            // denial maps to FileUnauthorizedAccessException and a missing file to FileError. Any
            // other failure, including a missing directory, maps to ErrorOccured.
            try
            {
                // ファイルが存在しているかを確認
                _ = File.ReadAllBytes(file);
            }
            catch (UnauthorizedAccessException ex1)
            {
                Logger.Error(LogCategory.Debug, ex1.Message);
                return CallbackResult.FileUnauthorizedAccessException;
            }
            catch (FileNotFoundException ex2)
            {
                Logger.Error(LogCategory.Debug, ex2.Message);
                return CallbackResult.FileError;
            }
            catch (System.Exception ex)
            {
                Logger.Error(LogCategory.Debug, ex.Message);
                return CallbackResult.ErrorOccured;
            }

            // 自社製品（またはOEM）でなかったら、port9100での手段でSendFileを行う
            if (!isBrotherOrOem)
            {
                // When the flag is false, the Phoenix, password and port-enabled checks are all
                // skipped and the file goes straight to port 9100.
                return this.SendDataViaPort9100(file, ip);
            }

            // The route depends on the device's Phoenix capability together with the file, so one
            // device can use different routes for different files.
            if (SendDataType.IsDevicePhoenixSupportedFile(phoenixCapability, file))
            {
                // This route uses the detailed password check, while the port 9100 route below
                // uses ValidateDevicePasswordAsync. A non-success result is returned unchanged.
                var result = await Control.Password.DevicePassword.ValidateDevicePasswordDetailAsync(ip, password, config, phoenixCapability).ConfigureAwait(false);
                if (result != CallbackResult.Success)
                {
                    return result;
                }

                // PJLFはフィルタファイルの流し分けを実施
                if (SendDataType.GetDataType(file) == DataType.Pjlf ||
                    SendDataType.GetDataType(file) == DataType.Pclf)
                {
                    // SendAndReadFile returns a transport result and the device's reply bytes.
                    // ConvertPjlFilterStatusToCallbackResult keeps a non-success transport result,
                    // and otherwise the status field in the reply decides the outcome.
                    var (callbackResult, data) = SendWithPhoenix.SendAndReadFile(file, SendDataType.GetDataType(file), ip, password, checkWriteAfterSend: true);
                    return ParsePjlfData.ConvertPjlFilterStatusToCallbackResult(callbackResult, data);
                }
                else
                {
                    // Non-filter files are sent with the Phoenix-specific type from
                    // GetDataTypeForSendPhoenix rather than the type from GetDataType.
                    return SendWithPhoenix.SendFile(file, SendDataType.GetDataTypeForSendPhoenix(file), ip, password);
                }
            }
            else
            {
                var resultPassword = await Control.Password.DevicePassword.ValidateDevicePasswordAsync(ip, password, config, phoenixCapability).ConfigureAwait(false);
                if (resultPassword != CallbackResult.Success)
                {
                    return resultPassword;
                }

                // The SNMP check runs only after the password passes; its result is returned
                // unchanged when it is not Success.
                var resultPort9100 = await Control.Snmp.SnmpApplication.IsDevicePort9100EnabledAsync(ip, config).ConfigureAwait(false);
                if (resultPort9100 != CallbackResult.Success)
                {
                    return resultPort9100;
                }

                // The result of P9100.Send is returned directly, so every outcome of the port 9100
                // send reaches the caller as is.
                return this.SendDataViaPort9100(file, ip);
            }
        }

        /// <summary>
        /// Send bytes
        /// </summary>
        /// <param name="sendBuf">send buffer</param>
        /// <param name="dataType">send data type</param>
        /// <param name="address">device ip address</param>
        /// <param name="devicePassword">device password</param>
        /// <param name="config">SNMP config</param>
        /// <param name="capability">Phoenix capability</param>
        /// <param name="readFlag">read flag</param>
        /// <returns>Callback result</returns>
        public static async Task<CallbackResult> SendBytesAsync(byte[] sendBuf, DataType dataType, string address, string? devicePassword, SnmpConfig config, PhoenixCapability capability, bool readFlag = true)
        {
            // Phoenixに対応している場合は、基本的にPhoenixにて送信する。
            if (SendDataType.IsDevicePhoenixSupportedDataType(capability, dataType))
            {
                // No password check runs on this route; devicePassword is only forwarded to
                // SendWithPhoenix.SendFile.
                Logger.Debug(LogCategory.Send, "send via phoenix api.");
                return SendWithPhoenix.SendFile(sendBuf, dataType, address, devicePassword);
            }
            else
            {
                // Same order as the non-Phoenix route of SendFileForNetAsync: password first, then
                // port 9100 availability, each stopping on its first non-success.
                var resultPassword = await Control.Password.DevicePassword.ValidateDevicePasswordAsync(address, devicePassword, config, capability).ConfigureAwait(false);
                if (resultPassword != CallbackResult.Success)
                {
                    return resultPassword;
                }

                var resultPort9100 = await Control.Snmp.SnmpApplication.IsDevicePort9100EnabledAsync(address, config).ConfigureAwait(false);
                if (resultPort9100 != CallbackResult.Success)
                {
                    return resultPort9100;
                }
                else
                {
                    Logger.Debug(LogCategory.Send, "send via port 9100.");
                    // readFlag is passed through to SendBufViaPort9100 unchanged.
                    return SendBufViaPort9100(sendBuf, address, readFlag);
                }
            }
        }

        /// <summary>
        /// SendDataViaPort9100
        /// ファイルの内容をport9100で送信する
        /// </summary>
        /// <param name="file">送信対象のパス</param>
        /// <param name="ip">送信先のIPアドレス</param>
        /// <returns>処理結果</returns>
        private CallbackResult SendDataViaPort9100(string file, string ip)
        {
            // A new P9100 is created for each call, so no connection state is shared between
            // sends.
            P9100 port9100 = new();

            // A 1024-byte receive buffer is passed by ref, and its contents are not used after the
            // call.
            byte[] recv = new byte[1024];
            return port9100.Send(file, ref recv, ip, disableEncoding: false);
        }

        /// <summary>
        /// Send buffer via port 9100
        /// </summary>
        /// <param name="sendBuf">send buffer</param>
        /// <param name="ip">ip address</param>
        /// <param name="readFlag">read flag</param>
        /// <returns>Callback result</returns>
        public static CallbackResult SendBufViaPort9100(byte[] sendBuf, string ip, bool readFlag)
        {
            P9100 port9100 = new();

            byte[] recv = new byte[1024];
            // This Send overload returns a bool, so every failure, whatever its cause, is reported
            // as ConnectionError.
            if (!port9100.Send(sendBuf, ref recv, ip, readFlag))
            {
                return CallbackResult.ConnectionError;
            }
            else
            {
                return CallbackResult.Success;
            }
        }
    }
}
