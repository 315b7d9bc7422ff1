/*
 * Checks an encrypted PJL file through the native Crypto.dll library and produces re-encrypted PJL
 * blocks for one printer, which is reached over the network, through a USB PJL wrapper, or as a
 * WinUSB device. CryptoPjlFile holds one native handle, and every native call made by a CryptPjl
 * instance goes through that same handle. CheckCryptPjl turns the native status of the file check
 * into a CallbackResult. Each ReCryptPjlData method first reads a challenge and a model code from
 * the device and checks the model code with the native library. If the code matches, the method
 * passes the challenge to ReCryptPjl, which collects one byte array per PJL block. Every path
 * returns a CallbackResult paired with a list of byte arrays.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.Port9100;
using Umbrella.PF.Protocol.UsbPort;
using Umbrella.PF.Protocol.Snmp;
using MadWizard.WinUSBNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.CryptPjl
{
    /// <summary>
    /// Thin wrapper over a native object in Crypto.dll. Every method passes _handle as the first
    /// native argument, so all calls act on the same native object and see whatever state it holds.
    /// </summary>
    class CryptoPjlFile
    {
        /// <summary>
        /// Opaque integer handle returned by New_Crypto_PjlFile and passed unchanged to every
        /// native call.
        /// </summary>
        private readonly int _handle;
        // False when the native open failed (the finalizer still runs then).
        private readonly bool _opened;
        public CryptoPjlFile()
        {
            // The handle is created in the constructor, so each CryptoPjlFile, and therefore each
            // CryptPjl that creates one, owns exactly one native object.
            _handle = NativeMethods.New_Crypto_PjlFile();
            _opened = true;
        }

        /// <summary>
        /// The finalizer is the only place the native handle is released, so it lives as long as
        /// the owning CryptPjl instance. Only a handle that was opened is closed.
        /// </summary>
        ~CryptoPjlFile()
        {
            if (_opened)
            {
                NativeMethods.Close_Crypto_PjlFile(_handle);
            }
        }

        /// <summary>
        /// Returns the raw native status code. CryptPjl.CheckCryptPjl maps 0, 21 and 22 to specific
        /// results and treats every other value as an invalid file.
        /// </summary>
        public int CheckedCryptoPjl(string filename, string rProvId)
        {
            return NativeMethods.Check_Crypto_Pjl(_handle, filename, rProvId);
        }

        /// <summary>
        /// The native side reports how many blocks it has for the challenge. For each index the
        /// method asks for the size, allocates a buffer of exactly that size and has the native
        /// side fill it. Entries are appended to the caller's list, so on a mid-loop failure the
        /// earlier entries stay in it. For example, with a count of 2 and sizes 100 and -1, the
        /// list ends up with one 100-byte array and the method returns false.
        /// </summary>
        public bool ReCryptPjl(byte[] challenge, List<byte[]> pjlData)
        {
            // challenge is dereferenced for its Length here, so it must not be null. A count of 0
            // fails, while a negative count skips the loop and returns true with nothing added.
            int nPjlCount = NativeMethods.Get_Pjl_Count(_handle, challenge, challenge.Length);
            if (nPjlCount == 0)
            {
                return false;
            }

            for (int i = 0; i < nPjlCount; i++)
            {
                int reCryptPjlSize = NativeMethods.Get_Recrypt_Pjl_Size(_handle, i);
                if (reCryptPjlSize == -1)
                {
                    return false;
                }

                byte[] pjl = new byte[reCryptPjlSize];
                // Recrypt_PJL is given no length, so the buffer size comes only from the
                // Get_Recrypt_Pjl_Size call for the same index. The size query must therefore come
                // before the fill.
                NativeMethods.Recrypt_PJL(_handle, i, pjl);
                pjlData.Add(pjl);
            }
            return true;
        }

        public bool CheckModelCode(string modelCode)
        {
            // A native return of 0 means the model code matches. Any other value counts as a
            // mismatch.
            return NativeMethods.Check_Model_Code(_handle, modelCode) == 0;
        }

        /// <summary>
        /// P/Invoke entry points into Crypto.dll, all using the cdecl calling convention.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("Crypto.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int New_Crypto_PjlFile();

            [DllImport("Crypto.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Close_Crypto_PjlFile(int hdl);

            /// <summary>
            /// filename is marshaled as a wide string because of CharSet.Unicode, while rProvId is
            /// forced to an ANSI LPStr. With BestFitMapping off and ThrowOnUnmappableChar on, an
            /// rProvId character that has no ANSI mapping raises an exception instead of being
            /// silently replaced.
            /// </summary>
            [DllImport("Crypto.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern int Check_Crypto_Pjl(int hdl, string filename,[MarshalAs(UnmanagedType.LPStr)] string rProvId);

            [DllImport("Crypto.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int Get_Pjl_Count(int hdl, byte[] challenge, int challenge_size);

            /// <summary>
            /// The byte array is passed as a pointer to its data, and the native side writes the
            /// re-encrypted block straight into the caller's buffer.
            /// </summary>
            [DllImport("Crypto.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern void Recrypt_PJL(int hdl, int index, byte[] s);

            [DllImport("Crypto.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern int Check_Model_Code(int hdl, [MarshalAs(UnmanagedType.LPStr)] string modelname);

            [DllImport("Crypto.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int Get_Recrypt_Pjl_Size(int hdl, int index);
        }
    }

    /// <summary>
    /// CryptPjl 機能を提供する
    /// </summary>
    public class CryptPjl
    {
        /// <summary>
        /// 復号化成功
        /// </summary>
        private const int Success = 0;
        /// <summary>
        /// 有効期限切れ
        /// </summary>
        private const int CpjlExpired = 21;
        /// <summary>
        /// spid 不一致
        /// </summary>
        private const int CpjlAndSpidMismatched = 22;
        /// <summary>
        /// CryptPjl送信リトライ回数
        /// </summary>
        private const int CpjlSendRetryMaxCount = 5;
        /// <summary>
        /// challenge長
        /// </summary>
        private const int ChallengeLen = 256;

        /// <summary>
        /// Created once per CryptPjl and never replaced, so calls made on one CryptPjl instance
        /// share the same native object.
        /// </summary>
        private readonly CryptoPjlFile _rCpjlFile = new CryptoPjlFile();

        /// <summary>
        /// crypt.pjlを検証し、結果を返す
        /// </summary>
        /// <param name="cryptPjlPath">crypt.pjlファイルパス</param>
        /// <param name="rProvId">rProvId</param>
        public CallbackResult CheckCryptPjl(string cryptPjlPath, string rProvId)
        {
            // A missing file is reported before the file is read or passed to the native library.
            if (!File.Exists(cryptPjlPath))
            {
                    //-----[Error]-----
                    // 11 図面ファイルが見つかりません
                    //-----------------
                    return CallbackResult.FileNotFound;
            }

            // An empty file is rejected here with InternalError rather than being passed to
            // the native check.
            if (File.ReadAllBytes(cryptPjlPath).Length == 0)
            {
                    //-----[Error]-----
                    // 52 不正なデータを検出しました
                    //-----------------
                    return CallbackResult.InternalError;
            }

            // Only status codes 0, 21 and 22 have their own CallbackResult. Any other native
            // status, including an unknown one, becomes InvalidFileError.
            switch (_rCpjlFile.CheckedCryptoPjl(cryptPjlPath, rProvId))
            {
                case Success:
                    return CallbackResult.Success;
                case CpjlExpired:
                    //-----[Error]-----
                    // 25 有効期限切れのcpjl.pjlが使用されています
                    //-----------------
                    return CallbackResult.FileExpiredError;
                case CpjlAndSpidMismatched:
                    //-----[Error]-----
                    // 24 cpjl.pjlの暗号化に使用されたRProvIDと対象機器のSPIDが一致しません
                    //-----------------
                    return CallbackResult.InvalidSolutionProviderIdError;
                default:
                    //-----[Error]-----
                    // 26 印刷データの形式が彩速アドバンスと一致しません
                    //-----------------
                    return CallbackResult.InvalidFileError;
            }
        }

        public bool CheckModelCode(string modelCode)
        {
            return _rCpjlFile.CheckModelCode(modelCode);
        }

        /// <summary>
        /// 再暗号化pjlを取得する（ネットワーク）
        /// </summary>
        /// <param name="deviceData">対象デバイスデータ</param>
        /// <param name="config">SnmpConfig情報</param>
        /// <param name="bUseNodeName">IP or NodeName</param>
        public async Task<(CallbackResult, List<byte[]>)> ReCryptPjlDataNet(DeviceData deviceData, SnmpConfig config, bool bUseNodeName = true)
        {
            // When bUseNodeName is true, the address is resolved through
            // IpUtil.GetHostIpv4Address. Otherwise the stored Ip is used as is. The address chosen
            // here is used for the SNMP query, the Phoenix check and the port 9100 send alike.
            string tmpAddress = bUseNodeName
                ? IpUtil.GetHostIpv4Address(deviceData)
                : deviceData.Ip;

            //-----------------------------------
            // CloudPJL対応機器かどうか
            // 1対応機器
            //-----------------------------------
            if (deviceData.ModelType != ModelType.HS)
            {
                //-----------------------------------
                // ビジー チェック
                //-----------------------------------
                CallbackResult busyResult = await SnmpApplication.IsDeviceBusyAsync(tmpAddress, config).ConfigureAwait(false);
                // HS models skip the busy check and go straight to the challenge query. Any busy
                // result other than Success is returned unchanged.
                if (busyResult != CallbackResult.Success)
                {
                    Logger.Error(LogCategory.Usb, $"{busyResult}:Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                    return (busyResult, new List<byte[]>());
                }
            }

            // チャレンジキー取得
            byte[] challenge;
            // The SNMP client is disposed as soon as the challenge has been read, before any port
            // 9100 traffic starts.
            using (var client = new SnmpManagerWrapper(config))
            {
                var response = await client.Get(tmpAddress, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.11.0", 0).ConfigureAwait(false);
                // A response is accepted only if it has a value whose octet-string bytes are
                // exactly ChallengeLen (256) long. Any other length counts as a challenge failure.
                if (response?.Item2 == null || response.Item2.OstringByte.Length != ChallengeLen)
                {
                    // A null response makes Item1 null, which matches no case and ends in
                    // DeviceNotFound.
                    switch (response?.Item1)
                    {
                        // Limited以上のデバイスであり権限エラーであった場合
                        case (int)VarBindErrEnum.NORESPONSE:
                        // Only the listed varbind errors give CrptErrChallenge. Every other error
                        // code falls through to ErrNotFndMachine.
                        case (int)VarBindErrEnum.READONLY:
                        case (int)VarBindErrEnum.ENDOFMIBVIEW:
                        case (int)VarBindErrEnum.NOSUCHINSTANCE:
                            Logger.Error(LogCategory.Usb, $"ChallengeKey Error:Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                            return (CallbackResult.CrptErrChallenge, new List<byte[]>());
                    }
                    Logger.Error(LogCategory.Usb, $"ChallengeKey Error:Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                    return (CallbackResult.ErrNotFndMachine, new List<byte[]>());
                }
                // The length is checked on OstringByte, but the challenge passed to the native
                // library is converted from the Ostring text with StringUtil.ConvBytes.
                challenge = StringUtil.ConvBytes(response.Item2.Ostring);
            }

            var client9100 = new P9100();
            // This 1024-byte buffer is replaced by retVal on the Phoenix path, or handed by ref to
            // P9100.Send, which may replace it.
            var responseData = new byte[1024];
            client9100.ReadTimeout = 3000;
            var bConnect = false;
            // Up to CpjlSendRetryMaxCount (5) attempts are made. Each attempt checks Phoenix
            // support again, so one attempt can use Phoenix and the next port 9100. For example,
            // three failed sends followed by a successful fourth leave bConnect true and exit the
            // loop.
            for (int i = 0; i < CpjlSendRetryMaxCount; i++)
            {
                if (SendWithPhoenix.IsSupportedDataType(tmpAddress, DataType.Pjl))
                {
                    var (callBackResult, retVal) = SendWithPhoenix.SendAndReadFile(PjlSendData.PjlBrModelCode, DataType.Pjl, tmpAddress, deviceData.DevicePassword, true);
                    bConnect = callBackResult == CallbackResult.Success;
                    responseData = retVal;
                    if (!bConnect)
                    {
                        // Retry
                        continue;
                    }
                    break;
                }

                bConnect = client9100.Send(Contents.PjlSendData.PjlBrModelCode, ref responseData, tmpAddress, true);
                // This debug line is written after every port 9100 send, whether it succeeded or
                // not. The retry count starts at 0.
                Logger.Debug(LogCategory.Usb, $"P9100 Connection Error(ModelCode):Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial} Retry count = {i}");
                if (!bConnect)
                {
                    // Retry
                    continue;
                }
                break;
            }
            // Reached only when all five attempts failed.
            if (!bConnect)
            {
                Logger.Error(LogCategory.Usb, $"Connection Error(ModelCode):Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                return (CallbackResult.ErrNotFndMachine, new List<byte[]>());
            }

            // ModelCode確認
            var ConnectedModelLetter = PjlUtil.AnalysisDinquire(Encoding.UTF8.GetString(responseData));
            // The response is decoded as UTF-8 before the model letter is extracted. A mismatch
            // returns InvalidFileError, the same result as a malformed file.
            if (!CheckModelCode(ConnectedModelLetter))
            {
                Logger.Error(LogCategory.Usb, $"Device Not Match Error:Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                return (CallbackResult.InvalidFileError, new List<byte[]>());
            }

            // 再暗号化PJL取得
            var recryptPjl = new List<byte[]>();
            // The native library receives the challenge read over SNMP. If it fails, a new empty
            // list is returned, so any blocks collected before the failure are dropped.
            if (_rCpjlFile.ReCryptPjl(challenge, recryptPjl))
            {
                return (CallbackResult.Success, recryptPjl);
            }

            // CPJL の取得に失敗しました
            Logger.Error(LogCategory.Usb, $"Internal Error:Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
            return (CallbackResult.InternalError, new List<byte[]>());
        }

        /// <summary>
        /// 再暗号化pjlを取得する（USB接続）
        /// </summary>
        /// <param name="deviceData">対象デバイスデータ</param>
        public (CallbackResult, List<byte[]>) ReCryptPjlDataUsb(DeviceData deviceData)
        {
            // The same wrapper serves the challenge read, the model-code read and the status
            // write, so all three go to one USB device.
            PjlUsbWrapper pjlUsb = new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial);
            // Challengeキー取得
            (int result, List<PjlData> pDataList) = PjlUtil.GetWithOrWithoutDriver(new List<PjlIdContents.PjlId>() { PjlIdContents.PjlId.ChallengeKey }, deviceData, pjlUsb);
            // Any non-zero result from the PJL read counts as a connection failure.
            if (result != 0)
            {
                Logger.Error(LogCategory.Usb, $"Connection Error(ChallengeKey):Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                return (CallbackResult.ErrNotFndMachine, new List<byte[]>());
            }

            //ModelCode取得
            (int result_M, List<PjlData> pDataList_M) = PjlUtil.GetWithOrWithoutDriver(new List<PjlIdContents.PjlId>() { PjlIdContents.PjlId.ModelCode }, deviceData, pjlUsb);
            if (result_M != 0)
            {
                Logger.Error(LogCategory.Usb, $"Connection Error(ModelCode):Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                return (CallbackResult.ErrNotFndMachine, new List<byte[]>());
            }

            //ModelCode確認
            var ConnectedModelLetter = PjlUtil.AnalysisDinquire(pDataList_M[0].ResultData);
            if (!CheckModelCode(ConnectedModelLetter))
            {
                Logger.Error(LogCategory.Usb, $"Device Not Match Error:Model Name = {deviceData.ModelName} Serial Number = {deviceData.Serial}");
                return (CallbackResult.InvalidFileError, new List<byte[]>());
            }

            // A failed status write is only logged at debug level and does not stop the
            // re-encryption.
            if (!PjlUtil.WriteStatus(pjlUsb)) { Logger.Debug(LogCategory.Usb, $"WriteStatus error:(ModelName:{deviceData.ModelName}, Serial Number:{deviceData.Serial})"); }

            // 再暗号化PJL取得
            var dtaName = PjlUtil.AnalysisDinquire(pDataList[0].ResultData);
            var recryptPjl = new List<byte[]>();
            if (_rCpjlFile.ReCryptPjl(StringUtil.ConvBytes(dtaName), recryptPjl))
            {
                return (CallbackResult.Success, recryptPjl);
            }
            else
            {
                // The failure path returns a new empty list, so blocks collected before a native
                // failure are dropped.
                return (CallbackResult.InternalError, new List<byte[]>());
            }
        }

        /// <summary>
        /// 再暗号化pjlを取得する（USB AtomicDevice接続）
        /// </summary>
        /// <param name="modelName">対象デバイスModel名</param>
        /// <param name="serialNumber">対象デバイスSerial</param>
        public (CallbackResult, List<byte[]>) ReCryptPjlDataAds(string modelName, string serialNumber)
        {
            // When no device is found, the CallbackResult that GetAdsDevice sets through its out
            // parameter is returned unchanged.
            USBDevice device = AdsPjl.GetAdsDevice(modelName, serialNumber ,out CallbackResult result);
            // The finally block disposes the device on every return path. The null-conditional
            // call keeps the null-device case from throwing.
            try
            {
                if (device == null)
                {
                    Logger.Error(LogCategory.Usb, $"Device Open Error:Model Name = {modelName} Serial Number = {serialNumber}");
                    return (result, new List<byte[]>());
                }

                // Challengeキー取得
                string devCChallenge = AdsPjl.GetAdsDevicePjl(device, Contents.PjlSendData.PjlGetChallengeKey);
                // An empty string from the device is treated as an unreachable machine.
                if (devCChallenge.Length == 0)
                {
                    Logger.Error(LogCategory.Usb, $"Connection Error(ChallengeKey):Model Name = {modelName} Serial Number = {serialNumber}");
                    return (CallbackResult.ErrNotFndMachine, new List<byte[]>());
                }

                //ModelCode取得 & ModelCode確認
                string dtaModel = AdsPjl.GetAdsDevicePjl(device, Contents.PjlSendData.PjlBrModelCode);
                // The raw model-code reply is checked directly, without the AnalysisDinquire step
                // used on the network and USB paths.
                if (!CheckModelCode(dtaModel))
                {
                    Logger.Error(LogCategory.Usb, $"Device Not Match Error:Model Name = {modelName} Serial Number = {serialNumber}");
                    return (CallbackResult.InvalidFileError, new List<byte[]>());
                }

                // 再暗号化PJL取得
                List<byte[]> application = new List<byte[]>();
                // Unlike the other two paths, the failure result carries the same list, which can
                // still hold blocks added before the native failure.
                return _rCpjlFile.ReCryptPjl(StringUtil.ConvBytes(devCChallenge), application)
                    ? (CallbackResult.Success, application)
                    : (CallbackResult.InternalError, application);
            }
            finally
            {
                device?.Dispose();
            }
        }
    }
}
