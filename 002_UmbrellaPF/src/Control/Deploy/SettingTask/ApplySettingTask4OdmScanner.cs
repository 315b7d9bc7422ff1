/*
 * Applies a setting file to a scanner over the print port and reports the outcome as an
 * ApplyResult. The asynchronous task checks the file, refreshes the device profile and compares
 * manufacturer, serial number and model info. It then encrypts the file contents and wraps them in
 * an "APLY" packet with a length field and an end marker. It sends the packet, reads back a
 * two-byte response and turns its error code into a SettingErrorInfo. When the task ends, the
 * locals it worked on are copied into the base class state, where CreateFinalizeApplyTask reads
 * ApplyingSettingData and CommunicationPort to build the follow-up task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.PF.Control.Send;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    /// <summary>
    /// 一括設定（共通部分）
    /// </summary>
    public class ApplySettingTask4OdmScanner : ApplySettingCommonTask
    {
        /// <summary>
        /// Forwards the device, setting file, options, progress callback and needUserDataProcess to
        /// the base class.
        /// </summary>
        public ApplySettingTask4OdmScanner(DeviceProfile device, Common.Data.Deploy.SettingFileData settingFileData, ApplyOptions option, Action<ApplyProgress> stateCallback,
            bool shouldUpdateDeviceProfile = true, bool needUserDataProcess = false) : base(device, settingFileData, option, stateCallback, needUserDataProcess)
        {
        }

        /// <summary>
        /// Builds the end-of-response test handed to the sender: a read counts as complete once
        /// exactly two bytes have arrived and the first is 0x01, so {0x01, 0x80} ends the read; the
        /// sent buffer is not looked at.
        /// </summary>
        private Func<byte[], byte[], bool> ReadDataEndCheckFuncForAds4Cds3()
        {
            return (received, sent) =>
            {
                // BraleNixでは設定ファイルはプリントポートに送信される想定のみのため、プリントポート送信時のレスポンス確認のロジックのみが定義されています
                return received.Length == 2 && received[0] == 0x01;
            };
        }

        /// <summary>
        /// 実行コマンド生成
        /// </summary>
        /// <returns>実行コマンド</returns>
        private (bool, byte[]) CreateApplyCommand()
        {
            // 送信先機器の種類によって設定情報をカスタマイズ

            List<byte> command = new List<byte>();

            // Encryption targets the CDS3 model and uses the target device's password.
            var encryptInfo = new Common.Util.Deploy.FilePackager.EncryptInfo(Common.Util.Deploy.FilePackager.Model.CDS3)
            {
                Password = TargetDevice.DevicePassword,
            };
            var contents = Common.Util.Deploy.FilePackager.EncryptDpkData(_settingFileData.Contents, encryptInfo);
            // A null result from EncryptDpkData means encryption failed; the caller turns (false,
            // null) into an "Data encryption failed." error.
            if (contents == null)
            {
                return (false, null);
            }

            byte[] settingData = contents;
            byte[] eof = new byte[] { 0xF0, 0xF0 };

            byte[] avoidMultiSend = new byte[] { 0x41, 0x50, 0x4C, 0x59 }; // "APLY" (Apply)
            byte[] sendLength = new byte[4];
            // The length field counts the whole packet: 4 marker bytes, 4 length bytes, the
            // encrypted payload and 2 end bytes, so a 100-byte payload gives 110 = 0x6E. GetBytes
            // follows machine byte order, and the Reverse gives {0x00, 0x00, 0x00, 0x6E} on a
            // little-endian host. The first byte[4] only supplies the length 4 used in this sum.
            sendLength = BitConverter.GetBytes(avoidMultiSend.Length + sendLength.Length + settingData.Length + eof.Length).Reverse().ToArray();
            command.AddRange(avoidMultiSend); // 宛先指定    4バイト 実行コマンド命令前に付ける文字。
            command.AddRange(sendLength); // 送信データ長   4バイト 全設定データ送信時のバイト数
            byte[] commandFormatHeader = command.ToArray();
            command.Clear();
            command.AddRange(commandFormatHeader);
            command.AddRange(settingData); // 設定情報
            command.AddRange(eof); // 設定情報終了を示す文字

            // Final layout: "APLY" (4 bytes), total length (4 bytes), encrypted setting data, then
            // 0xF0 0xF0.
            byte[] sendData = command.ToArray();
            command.Clear();

            return (true, sendData);

        }

        /// <summary>
        /// Sends the packet without a separate response read; the end of the response is found by
        /// timeout (10, with up to 3 wait rounds) or by the two-byte check above.
        /// </summary>
        private async Task<(Common.Data.Result.CallbackResult, byte[])> SendData(byte[] sendBuf, Send.DataType dataType)
        {
            var resp = await new Send.Send().SendBytesAndReadResponseAsync(
                TargetDevice.ToDeviceData(),
                sendBuf,
                dataType,
                SnmpApplicationSettings.SnmpConfig,
                readResponse: false,
                endDetectByTimeout: true,
                timeout: 10,
                readResponseWaitTimeoutCountMax: 3,
                serialPortPolling: false,   // シリアルポートのポーリングを無効にする
                readResponseEndCheckFunc: ReadDataEndCheckFuncForAds4Cds3()
                ).ConfigureAwait(continueOnCapturedContext: false);

            // A non-two-byte or null reply is dropped even when the status is Success, so the
            // caller gets (Success, null), which ParseResponse reports as "Retrieved data is
            // invalid."
            if (resp.Item1 != Common.Data.Result.CallbackResult.Success ||
                resp.Item2 == null || resp.Item2.Length != 2)
            {
                return (resp.Item1, null);
            }
            return resp;
        }

        /// <summary>
        /// レスポンス判定
        /// </summary>
        /// <param name="response">レスポンスデータ</param>
        /// <returns>エラー有無</returns>
        private (SettingErrorInfo.ErrorType, string)? ParseResponse(byte[] response)
        {
            // A null reply or a first byte other than 0x01 means the reply is not a valid
            // acknowledgement. SendData only passes on two-byte replies, so reading index 1 below
            // stays in range.
            if (response == null || response[0] != (byte)0x01)
            {
                return (SettingErrorInfo.ErrorType.Other, "Retrieved data is invalid.");
            }

            // The second byte is the device status: 0x00 means applied and makes the method return
            // null, meaning no error.
            byte errorCode = response[1];
            if (0x00 != errorCode)
            {
                (SettingErrorInfo.ErrorType, string) result;
                // Known codes: 0x80 wrong password, 0x81 rejected setting data, 0x90 device busy,
                // 0x91 memory full. Any other nonzero code is reported as invalid data.
                switch (errorCode)
                {
                    case 0x80:
                        result = (SettingErrorInfo.ErrorType.AuthenticationError, "Password Incorrect");
                        break;
                    case 0x81:
                        result = (SettingErrorInfo.ErrorType.InvalidSettingFile, "Setting data is invalid.");
                        break;
                    case 0x90:
                        result = (SettingErrorInfo.ErrorType.DeviceBusy, "Device is busy.");
                        break;
                    case 0x91:
                        result = (SettingErrorInfo.ErrorType.DeviceInternalError, "Device memory is full.");
                        break;
                    default:
                        result = (SettingErrorInfo.ErrorType.Other, "Retrieved data is invalid.");
                        break;
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Runs the whole apply flow on a pool thread. It keeps its results in locals and publishes
        /// them in one continuation, and that continuation is the task handed back to the caller.
        /// </summary>
        protected override Task CreateAwaitableTaskImplementationAsync(CancellationToken token)
        {
            bool skipVerify = false;
            int sendDataLength = 0;
            bool rebootRequired = false;
            SettingData settingData = new SettingData();

            // The async lambda yields Task<ApplyResult>. Each early return goes through
            // CreateErrorTask, so validation failures come back as an Error result, not as
            // exceptions.
            var task = Task.Run(async () =>
            {
                await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** Start Apply Task ****").ConfigureAwait(false);

                var errors = new List<SettingErrorInfo>();

                try
                {
                    // step1 適用開始
                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Started));
                    // Cancellation is checked here, after the profile update and before sending.
                    // The OperationCanceledException handler below turns it into a Canceled
                    // result.
                    token.ThrowIfCancellationRequested();

                    // Step2-1: ファイル存在チェック
                    if (!_settingFileData.Exists)
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.FileNotFound, "File Check", $"{_settingFileData.FullName} is not found.").ConfigureAwait(false);
                    }

                    // Step2-2: 拡張子がサポートされているかチェック：サポートされていないファイルだったらエラー
                    // 対応拡張子以外はDeviceDataのTypeDBから外れてしまう
                    if (Common.Data.Deploy.DeployData.DataType.Ssf != Common.Data.Deploy.DeployData.GetDataType(_settingFileData.FullName))
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.InvalidDevice, "File Check", $"{_settingFileData.FullName} is not supported.").ConfigureAwait(false);
                    }

                    // Step2-3: 対象端末と同じデータが指定されているかチェック：異なるプロダクトのファイルだったらエラー
                    var dataType = System.Text.Encoding.ASCII.GetString(_settingFileData.Contents, 0, 3);
                    // The file must begin with the ASCII text "SSF". A file shorter than three
                    // bytes makes GetString throw, and the general catch reports that as an Other
                    // error.
                    if (dataType != "SSF")
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.InvalidSettingFile, "File Check", $"Unmatch data type : dataType = {dataType}").ConfigureAwait(false);
                    }
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[DeviceProfile Update] Start DeviceProfile updating...").ConfigureAwait(false);

                    // Logging Old Device Info
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[DeviceProfile Update] Old Device Info : {TargetDevice}").ConfigureAwait(false);

                    // Step3-2: デバイスプロファイルの更新：設定ファイルに規定されているexportsettingsコマンドを実行。応答の機器情報に更新。
                    var (result, errorType) = SettingUtils.UpdateDeviceProfile(TargetDevice, out DeviceProfile updatedDevice, token);
                    // NoSearchKey is checked before the null profile because it has its own
                    // message; any other failure is mapped from errorType.
                    if (result == SettingUtils.UpdateResult.NoSearchKey)
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.Other, "DeviceProfile Update", $"No search key.").ConfigureAwait(false);
                    }

                    if (updatedDevice == null)
                    {
                        (var type, var message) = Utility.ErrorTypeToMessage.GetUpdateDeviceCommonErrorTypeAndMessage(errorType);
                        return await CreateErrorTask(type, "DeviceProfile Update", message).ConfigureAwait(false);
                    }

                    // The device must report a manufacturer containing "Brother" or be a supported
                    // OEM for its JSON schema version. An empty manufacturer is always rejected.
                    if (string.IsNullOrEmpty(updatedDevice.Manufacturer) ||
                        (!updatedDevice.Manufacturer.Contains("Brother") && !VendorInfoManager.IsDeploySupportedOemDevice(updatedDevice.Manufacturer, updatedDevice.JsonSchemaVersion)))
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.InvalidDevice, "DeviceProfile Update", $"Other manufacturer.").ConfigureAwait(false);
                    }

                    // Step3-3: 最終判定用シリアルの更新
                    if (updatedDevice.SerialNumber != TargetDevice.SerialNumber)
                    {
                        // The refreshed profile must belong to the same unit as the target, so a
                        // device found at the same address with another serial number is refused
                        // before anything is sent.
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.MismatchSerialNumber, "DeviceProfile Update", $"Mismatch serial number : updatedDevice.SerialNumber = {updatedDevice.SerialNumber}, TargetDevice.SerialNumber = {TargetDevice.SerialNumber}").ConfigureAwait(false);
                    }

                    // The target profile is only updated after the serial check passes, so a
                    // mismatching device leaves it untouched.
                    await TargetDevice.UpdateAsync().ConfigureAwait(false);

                    // デバイスプロファイルが更新されたのを機に、設定ファイルの機種情報と比較
                    var ssfModelInfo = BitConverter.ToString(_settingFileData.Contents, 4, 7).Replace("-", string.Empty);                    
                    // The model info is the 7 file bytes at offset 4 as 14 hex digits with no
                    // dashes: bytes 0A 1B ... give "0A1B...". The comparison ignores case, so
                    // "0a1b..." in the profile also matches.
                    if (ssfModelInfo.Equals(TargetDevice.ModelInfo, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.InvalidSettingFile, "Sending Data Check", $"Unmatch model info : Device = {TargetDevice.ModelInfo}, SSF File = {ssfModelInfo}").ConfigureAwait(false);
                    }

                    await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[DeviceProfile Update] Updated Device Info : {TargetDevice}").ConfigureAwait(false);
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[DeviceProfile Update] Complete").ConfigureAwait(false);


                    token.ThrowIfCancellationRequested();

                    // skipVerify is copied to _skipVerify in the continuation, so the later stages
                    // see verification as skipped for this device.
                    skipVerify = true;
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"[Verification] skipVerify : {skipVerify}").ConfigureAwait(false);

                    // The packet is always sent through the print port. This port is also copied
                    // to CommunicationPort afterwards and handed on to the finalize task.
                    TargetDevice.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;
                    var (enc, sendBuf) = CreateApplyCommand();
                    if (!enc)
                    {
                        return await CreateErrorTask(SettingErrorInfo.ErrorType.Other, "Conversion", $"Data encryption failed.").ConfigureAwait(false);
                    }

                    // The packet size is kept here and published as SendDataLength when the task
                    // ends.
                    sendDataLength = sendBuf.Length;

                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Transfer] Start data sending...").ConfigureAwait(false);
                    token.ThrowIfCancellationRequested();

                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Transmitting));
                    var (sendResult, retrieve) = await SendData(sendBuf, SendDataType.GetDataType(_settingFileData.FullName)).ConfigureAwait(false);

                    // A failed transfer status is mapped to an error type by SettingUtils, and any
                    // partial reply is only logged by its length.
                    if (sendResult != Common.Data.Result.CallbackResult.Success)
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[Data Transfer] Retrieve Data Length : {retrieve?.Length}").ConfigureAwait(false);
                        var transferErrorType = SettingUtils.ConvertCallbackResultToErrorType(sendResult);

                        return await CreateErrorTask(transferErrorType, "Data Transfer", "SettingCommunicator.SendFileToDeviceEx has failed.").ConfigureAwait(false);
                    }
                    // Step5-7 Q-4：設定情報送信完了のコマンド還元確認(0x01 0x00)
                    // wait responseは何もしない                     
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Apply Result Conversion] Start converting...").ConfigureAwait(false);
                    // The reply is parsed only after a Success status; a null reply from SendData
                    // still yields an error here.
                    var error = ParseResponse(retrieve);
                    // Step5-8 レスポンスの確認
                    if (error.HasValue)
                    {
                        (var type, var message) = error.Value;
                        return await CreateErrorTask(type, "Data Retrieve", message).ConfigureAwait(false);
                    }

                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Transfer] Completed").ConfigureAwait(false);
                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Applying));

                    // StepX 再起動を有効にする
                    rebootRequired = false;
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"[Device Reboot] rebootRequired : {RebootRequired} (with SettingData)").ConfigureAwait(false);

                    // Reaching here means the device accepted the data, and the result is Done
                    // with an empty error list.
                    return new ApplyResult(ApplyResult.ResultType.Done, errors, ApplyOptions);

                }
                catch (OperationCanceledException ct)
                {
                    // Cancellation from any of the ThrowIfCancellationRequested checks, or from
                    // the profile update's token, ends here as Canceled.
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ct.GetType()}] {ct}").ConfigureAwait(false);
                    return new ApplyResult(ApplyResult.ResultType.Canceled, errors, ApplyOptions);
                }
                catch (Exception ex)
                {
                    // Exceptions are sorted in order: AggregateException is flattened into one
                    // Other error per inner exception, BrSerioIOException is mapped by its own
                    // error type, and anything else becomes a single Other error.
                    var ae = ex as AggregateException;
                    var bsioe = ex as Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio.BrSerioIOException;
                    if (ae != null)
                    {
                        foreach (var e in ae.Flatten().InnerExceptions)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e}").ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                        }
                    }
                    else if (bsioe != null)
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{bsioe.GetType()}] {bsioe}").ConfigureAwait(false);
                        SettingErrorInfo.ErrorType type;

                        // Unauthorized maps to an authentication error and Forbidden to a password
                        // lock; every other serial I/O failure counts as a transfer error.
                        switch (bsioe.getErrorType())
                        {
                            case BrSerioIOException.ErrorType.Unauthorized:
                                type = SettingErrorInfo.ErrorType.AuthenticationError;
                                break;
                            case BrSerioIOException.ErrorType.Forbidden:
                                type = SettingErrorInfo.ErrorType.PasswordLock;
                                break;
                            default:
                                type = SettingErrorInfo.ErrorType.TransferError;
                                break;
                        }

                        errors.Add(new SettingErrorInfo(type, bsioe.Message));
                    }
                    else
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ex.GetType()}] {ex}").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ex.Message));
                    }

                    // Whatever the exception, the result is Error and carries every error gathered
                    // in the list.
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }
                finally
                {
                    // Runs on every exit, including early returns through CreateErrorTask and the
                    // exception paths, so each run logs its end marker.
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** End Apply Task ****").ConfigureAwait(false);
                }

                // Local helper shared by all validation failures: it logs at Trace, adds the
                // message with the device's text form to the same errors list, and returns an
                // Error result.
                async Task<ApplyResult> CreateErrorTask(SettingErrorInfo.ErrorType type, string category, string msg)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[{category}] {msg}").ConfigureAwait(false);
                    errors.Add(new SettingErrorInfo(type, (msg + " " + TargetDevice?.ToString())));
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }

            }).ContinueWith(e =>
            {
                // The copy is made on the default scheduler after the apply task finishes. Because
                // the caller gets this continuation, awaiting it means these properties already
                // hold the run's values.
                ApplyingSettingData = settingData;
                RebootRequired = rebootRequired;
                _skipVerify = skipVerify;
                Result = e.Result;
                SendDataLength = sendDataLength;
                CommunicationPort = TargetDevice.Interface.CommunicationPort;

            }, TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// 事後処理作成
        /// </summary>
        /// <param name="needToWaitForDeviceReady">デバイス再接続を待つかどうか</param>
        /// <returns>事後処理</returns>
        public override FinalizeApplyCommonTask CreateFinalizeApplyTask(bool needToWaitForDeviceReady, bool needUserDataProcess = false)
        {
            // With needToWaitForDeviceReady set, the variant that waits for the device to come
            // back is built. Both variants get the device, applied data, port and options stored
            // by the apply task.
            if (needToWaitForDeviceReady)
            {
                var param = new FinalizeApplyTaskWithDeviceWait4OdmScanner(TargetDevice, ApplyingSettingData, CommunicationPort, ApplyOptions, _stateCallback, needUserDataProcess);
                return param;
            }
            else
            {
                var param = new FinalizeApplyTask4OdmScanner(TargetDevice, ApplyingSettingData, CommunicationPort, ApplyOptions, _stateCallback, needUserDataProcess);
                return param;
            }
        }
    }
}
