/*
 * Exposes business-level send operations that each create a new Umbrella.PF.Control.Send.Send
 * instance and delegate to it, adding only input preparation and error mapping. The two SendFile
 * overloads that take device lists return the control layer's result array unchanged. The
 * single-device SendFile and both ReadPjl overloads return a CallbackResult paired with the raw
 * response bytes. Those single-device paths catch every exception and report it as
 * CallbackResult.FileOpenErr with a null response. The short ReadPjl overload forwards to the long
 * one, which supplies the PJL converter's end-of-answer check when none is given.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Deploy;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Umbrella.PF.BusinessLogic.Send
{
    public class Send
    {
        /// <summary>
        /// Send Fileを実行
        /// </summary>
        /// <param name="callbackAction">コールバック関数</param>
        /// <param name="deviceAndFileList">KeyValuePairリスト<DeviceData, FilePath>　"files.Key -> Device, files.Value -> FilePath"</param>
        /// <param name="config">[in] SNMPバージョンごとの通信情報</param>
        /// <param name="bUseNodeName">Bonjour検出フラグ</param>
        /// <returns>送信結果リスト</returns>
        public async Task<UmbrellaCallbackResult[]> SendFile(Action<UmbrellaCallbackResult> callbackAction,
            List<KeyValuePair<DeviceData, string>> deviceAndFileList,
            SnmpConfig config,
            CancellationToken cancelToken,
            bool bUseNodeName = true,
            int connectionMax = 1000,
            bool useIpv6 = false)
        {
            // Every call from this overload passes true for the control layer's flag after
            // bUseNodeName, so callers cannot change that flag here.
            Umbrella.PF.Control.Send.Send ctrlSend = new Umbrella.PF.Control.Send.Send();
            UmbrellaCallbackResult[] ret = await ctrlSend.SendFileToDevice(callbackAction, deviceAndFileList, config, cancelToken, bUseNodeName, true, connectionMax, useIpv6).ConfigureAwait(false);
            return ret;
        }

        /// <summary>
        /// Send Fileを実行
        /// </summary>
        /// <param name="callbackAction">コールバック関数</param>
        /// <param name="deviceList">DeviceDataのリスト</param>
        /// <param name="sendFilePath">送信ファイルのパス</param>
        /// <param name="config">[in] SNMPバージョンごとの通信情報</param>
        /// <param name="bUseNodeName">Bonjour検出フラグ</param>
        /// <returns>送信結果リスト</returns>
        public async Task<UmbrellaCallbackResult[]> SendFile(
            Action<UmbrellaCallbackResult> callbackAction,
            List<DeviceData> deviceList,
            string sendFilePath,
            string devicePassword,
            SnmpConfig config,
            CancellationToken cancelToken,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // The same password is written onto every DeviceData in the caller's list before
            // sending, so the change stays on those objects after the call. A null list throws
            // here before any send starts.
            foreach (var item in deviceList)
            {
                item.DevicePassword = devicePassword;
            }

            Umbrella.PF.Control.Send.Send ctrlSend = new Umbrella.PF.Control.Send.Send();
            UmbrellaCallbackResult[] ret = await ctrlSend.SendFileToDevice(callbackAction, deviceList, sendFilePath, config, cancelToken, bUseNodeName, true, connectionMax).ConfigureAwait(false);
            return ret;
        }

        /// <summary>
        /// Send Fileを実行
        /// </summary>
        /// <param name="device">device data</param>
        /// <param name="sendFilePath">send file path</param>
        /// <param name="config">[in] SNMPバージョンごとの通信情報</param>
        /// <param name="readTimeout">Receive timeout</param>
        /// <param name="bUseNodeName">Bonjour検出フラグ</param>
        /// <param name="bSerialCheck">ファームの挙動が非同期になることがたまにあることに対応するため、各応答のシリアルナンバーの一致チェックを行う.</param>
        /// <returns>送信結果と応答データ</returns>
        public async Task<(CallbackResult result, byte[] response)> SendFile(
                DeviceData device, 
                string sendFilePath, 
                SnmpConfig config, 
                int readTimeout = 3, 
                int writeTimeOut = 3,
                bool bUseNodeName = true, 
                bool bSerialCheck = true)
        {
            try
            {
                using (FileStream fs = new FileStream(sendFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The whole file is loaded into one buffer sized from fs.Length before any
                    // network work, so memory use grows with file size. The content type handed to
                    // the control layer is derived from the path by SendDataType.GetDataType.
                    Byte[] write_file_buff = new byte[fs.Length];
                    fs.Read(write_file_buff, 0, write_file_buff.Length);
                    fs.Close();

                    Umbrella.PF.Control.Send.Send ctrlSend = new Umbrella.PF.Control.Send.Send();
                    return await ctrlSend.SendFileToDeviceEx(device, write_file_buff, SendDataType.GetDataType(sendFilePath), config, bUseNodeName, readTimeout:readTimeout, writeTimeOut:writeTimeOut, bSerialCheck: bSerialCheck);
                }
            }
            catch (Exception e)
            {
                // Any exception ends here, whether it comes from opening the file or from the send
                // itself, so FileOpenErr with a null response does not always mean the file could
                // not be opened.
                System.Diagnostics.Debug.WriteLine(e);
                return (CallbackResult.FileOpenErr, null);
            }
        }

        /// <summary>
        /// read for pjl
        /// </summary>
        /// <param name="device">device data</param>
        /// <param name="config">[in] SNMPバージョンごとの通信情報</param>
        /// <param name="readTimeout">Receive timeout</param>
        /// <param name="bUseNodeName">Bonjour検出フラグ</param>
        /// <param name="bSerialCheck">ファームの挙動が非同期になることがたまにあることに対応するため、各応答のシリアルナンバーの一致チェックを行う.</param>
        /// <returns>送信結果と応答データ</returns>
        public async Task<(CallbackResult result, byte[] response)> ReadPjl(DeviceData device, byte[] writeData,
            SnmpConfig config, int readTimeout = 3, int writeTimeOut = 3, bool bUseNodeName = true, bool bSerialCheck = true)
        {
            // Passing null makes the long overload fall back to the PJL converter's end check, and
            // IPv6 resolution stays off.
            return await ReadPjl(device, writeData, config, readTimeout, writeTimeOut, bUseNodeName, bSerialCheck, null, false).ConfigureAwait(false);
        }

        /// <summary>
        /// read for pjl; readDataEndCheck (the PJL converter's when null) tells whether the answer is
        /// complete, and useIpv6 resolves the node name to its IPv6 address.
        /// </summary>
        public async Task<(CallbackResult result, byte[] response)> ReadPjl(DeviceData device, byte[] writeData,
            SnmpConfig config, int readTimeout, int writeTimeOut, bool bUseNodeName, bool bSerialCheck,
            Func<byte[], byte[], bool> readDataEndCheck, bool useIpv6)
        {
            try
            {
                Umbrella.PF.Control.Send.Send ctrlSend = new Umbrella.PF.Control.Send.Send();
                // The converter is built on every call, even when the caller supplies its own
                // readDataEndCheck. Only its ReadDataEndCheckFunc result is used, and only as the
                // fallback.
                var converter = new SettingPjlConverter(new ConvertOptions());
                return await ctrlSend.SendFileToDeviceEx(device, writeData, DataType.Pjl, config, bUseNodeName, readTimeout:readTimeout, writeTimeOut:writeTimeOut, bSerialCheck:bSerialCheck, readDataEndCheck: readDataEndCheck ?? converter.ReadDataEndCheckFunc(), useIpv6: useIpv6);
            }
            catch (Exception e)
            {
                // No file is opened in this path, yet failures are still reported as FileOpenErr
                // with a null response, the same as in the file-based overload.
                System.Diagnostics.Debug.WriteLine(e);
                return (CallbackResult.FileOpenErr, null);
            }
        }
    }
}
