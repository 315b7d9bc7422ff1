/*
 * Registers the target device with a registration server by sending it the decrypted contents of
 * an .edpk settings package. ExecuteAsync runs the whole sequence on a pool thread: read and
 * decrypt the package, open an HTTPS port on the device, get an approval token, submit the
 * registration, poll the job until it ends, then delete the job and the token. Each step reports a
 * MupRegisterProgress through the caller's callback, and every outcome is turned into a
 * MupRegisterResult instead of an exception. All logging goes through WriteDebugLogAsync to the
 * debugger kept for the target device.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Device;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// センサーをMUP(UP Registration Server) に登録するコントローラ
    /// </summary>
    public class MupRegisterController
    {

        /// <summary>
        /// Device that receives the registration; it also selects which debug log the messages go
        /// to.
        /// </summary>
        private readonly DeviceProfile _targetDevice;
        /// <summary>
        /// Encrypted package whose Exists, FullName and Contents are read once at the start of
        /// ExecuteAsync.
        /// </summary>
        private readonly SettingFileData _settingFileData;
        /// <summary>
        /// Supplies the package password and the session id for the port, and is copied into every
        /// result returned.
        /// </summary>
        private readonly MupRegisterOptions _options;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="device">対象デバイス</param>
        /// <param name="settingFileData">.edpk ファイルデータ</param>
        /// <param name="options">MUP登録オプション</param>
        public MupRegisterController(DeviceProfile device, SettingFileData settingFileData, MupRegisterOptions options)
        {
            // The arguments are stored without checks, so a null settings file fails at its first
            // use in ExecuteAsync, which is before any result-mapping try block.
            this._targetDevice = device;
            this._settingFileData = settingFileData;
            this._options = options;
        }

        /// <summary>
        /// MUP登録処理を実行する。
        /// </summary>
        /// <param name="stateCallback">状態遷移通知先</param>
        /// <param name="ct">キャンセル発生源</param>
        /// <returns>MUP登録処理結果</returns>
        public async Task<MupRegisterResult> ExecuteAsync(Action<MupRegisterProgress> stateCallback, CancellationToken ct)
        {
            // The lambda returns a MupRegisterResult on every path inside it, so the awaited
            // Task.Run result is passed straight back to the caller.
            return await Task.Run(async () =>
            {
                await this.WriteDebugLogAsync(SettingLogger.LogLevel.Information, "**** Start UP Register Task ****")
                    .ConfigureAwait(false);

                // Declared outside the try so that the finally block can see how far the sequence
                // got: a null value means that step was never reached and needs no cleanup.
                IBrNewPhoenixControl ctrlPhnx = null;
                String approvalToken = null, authToken = null;

                stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.Started));
                // This check and the two file checks below come before the try, so a cancellation
                // here escapes as an exception, and the finally block, with its Finished notice
                // and end log, does not run.
                ct.ThrowIfCancellationRequested();

                // シリアライズされたMUP登録内容.edpkデータを準備する
                if (!this._settingFileData.Exists)
                {
                    await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[File Check] {this._settingFileData.FullName} is not found.")
                        .ConfigureAwait(false);
                    return new MupRegisterResult(CallbackResult.MupRegister_SourceFilePathError, this._options);
                }

                string serializedContent;                          // シリアライズされたMUP登録内容
                try
                {
                    // The package bytes are decrypted with the AES model and the password from the
                    // options, then decoded as UTF-8; any failure, such as a wrong password, is
                    // mapped to the decrypt error result.
                    serializedContent = Encoding.UTF8.GetString(FilePackager.DecryptEdpkData(this._settingFileData.Contents, new FilePackager.EncryptInfo(FilePackager.Model.AESCrypto) { Password = this._options.SourcePackagePassword }));
                }
                catch (Exception)
                {
                    await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[File Decrypt] Failed to decrypt {this._settingFileData.FullName}.")
                        .ConfigureAwait(false);
                    return new MupRegisterResult(CallbackResult.MupRegister_SourceFileEnctyptError, this._options);
                }

                // MUP登録用に HTTPS ポートを開く
                try
                {
                    // Item1 of the returned tuple holds the opened port, or null when it could not
                    // be opened.
                    var openedPort = (await PhoenixPortController.CreatePhoenixPortController(this._options.PhoenixSessionId, this._targetDevice, "admin")
                            .ConfigureAwait(false)).Item1;

                    // Ncp Us 接続確認
                    if (openedPort == null)
                    {
                        await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Data Send] HTTPS Port could not be opened.")
                            .ConfigureAwait(false);
                        return new MupRegisterResult(CallbackResult.MupRegister_NcpUsOpenPortError, this._options);
                    }

                    // From here on ctrlPhnx is non-null, which lets the finally block call the
                    // delete methods.
                    ctrlPhnx = openedPort.Controller;

                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.Connected));
                    ct.ThrowIfCancellationRequested();

                    // The approval token obtained here is needed by every later call, including
                    // both cleanup calls in the finally block.
                    var approveResult = await ctrlPhnx.GetApprovalTokenAsync().ConfigureAwait(false);

                    if (!approveResult.success)
                    {
                        await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Send] Failed to GetApprovalTokenAsync. error_code : {approveResult.error_code}")
                            .ConfigureAwait(false);
                        return new MupRegisterResult(CallbackResult.MupRegister_NcpUsApproveError, this._options);
                    }

                    // Setting approvalToken is what makes the finally block delete it later, even
                    // if a later step fails.
                    approvalToken = approveResult.approvalToken;
                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.GotApprovalToken));
                    ct.ThrowIfCancellationRequested();


                    // The decrypted package text is sent as the registration payload; a success
                    // returns an authToken that identifies the job.
                    var registerResult = await ctrlPhnx.PutAzureRegistrationTokenAsync(approvalToken, serializedContent).ConfigureAwait(false);
                    if (!registerResult.success)
                    {
                        await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Send] Failed to PutAzureRegistrationTokenAsync. error_code : {registerResult.error_code}")
                            .ConfigureAwait(false);

                        // The server's error codes -1 to -5 each map to a distinct "already
                        // exists" result; any other code falls back to the approval error result.
                        switch (registerResult.error_code)
                        {
                            case -1:
                                return new MupRegisterResult(CallbackResult.MupRegister_NcpUsErrorAlreadyExist, this._options);
                            case -2:
                                return new MupRegisterResult(CallbackResult.MupRegister_NcpUsErrorAlreadyExistDiffAppId, this._options);
                            case -3:
                                return new MupRegisterResult(CallbackResult.MupRegister_NcpUsErrorAlreadyExistAppIdNotSpecified, this._options);
                            case -4:
                                return new MupRegisterResult(CallbackResult.MupRegister_NcpUsErrorAlreadyExistDiffProvision, this._options);
                            case -5:
                                return new MupRegisterResult(CallbackResult.MupRegister_NcpUsErrorAlreadyExistOther, this._options);

                            default:
                                return new MupRegisterResult(CallbackResult.MupRegister_NcpUsApproveError, this._options);
                        }

                    }


                    // From this point authToken is non-null, so the finally block will delete the
                    // job whatever happens next.
                    authToken = registerResult.authToken;
                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.Requested));
                    ct.ThrowIfCancellationRequested();

                    int status;
                    while (true)
                    {
                        // Each poll uses both tokens and keeps the last status, which is read
                        // after the loop ends.
                        var jobResult = await ctrlPhnx.GetJobStatusAsync(approvalToken, authToken).ConfigureAwait(false);
                        status = jobResult.status;

                        // 成功 or エラー終了
                        if (jobResult.errorCode == 2)
                        {
                            // The loop ends only when errorCode equals 2; any other value leads to
                            // another poll, with no limit on the number of rounds.
                            break;
                        }

                        stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.Polling));
                        ct.ThrowIfCancellationRequested();
                        // Blocks the pool thread for 10 * 1000 = 10000 ms between polls; because
                        // cancellation is checked only before and after the sleep, a cancel
                        // request can take up to 10 seconds to be noticed.
                        Thread.Sleep(10 * 1000);
                        ct.ThrowIfCancellationRequested();
                    }

                    // Once the loop ends, status 0 means success; any other value becomes the
                    // error result built below.
                    if (status != 0)
                    {
                        await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Send] Failed to GetJobStatusAsync. error_code : {status}")
                            .ConfigureAwait(false);
                        // A non-zero job status is negated and cast straight to
                        // ZenleVikRegistrationError, so a status of 3 yields the enum value -3; the
                        // enum's values must stay the negatives of the server's status codes.
                        return new MupRegisterResult((ZenleVikRegistrationError)(-status), this._options);
                    }

                    // 登録処理トランザクション完了
                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.Registered));
                    ct.ThrowIfCancellationRequested();
                    // Success is returned only after the Registered notice and a last cancellation
                    // check.
                    return new MupRegisterResult(CallbackResult.Success, this._options);

                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation inside the try, including the checks in the polling loop, is
                    // reported as ConnectionError rather than as a separate cancelled result.
                    await this.WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ex.GetType()}] {ex}")
                        .ConfigureAwait(false);
                    return new MupRegisterResult(CallbackResult.ConnectionError, this._options);
                }
                catch (BrSerioIOException ex)
                {
                    await this.WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ex.GetType()}] {ex}")
                        .ConfigureAwait(false);

                    // Unauthorized maps to a device authentication error and Forbidden to a locked
                    // admin account; every other I/O error type is treated as a port-open failure.
                    switch (ex.getErrorType())
                    {
                        case BrSerioIOException.ErrorType.Unauthorized:
                            return new MupRegisterResult(CallbackResult.MupRegister_DeviceAuthError, this._options);
                        case BrSerioIOException.ErrorType.Forbidden:
                            return new MupRegisterResult(CallbackResult.AdminAccountLocked, this._options);
                        default:
                            return new MupRegisterResult(CallbackResult.MupRegister_NcpUsOpenPortError, this._options);
                    }
                }
                catch (Exception ex)
                {
                    // An AggregateException is flattened so that each inner exception gets its own
                    // log line instead of one nested dump.
                    if (ex is AggregateException aex)
                    {
                        foreach (var e in aex.Flatten().InnerExceptions)
                        {
                            await this.WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e}")
                                .ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await this.WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ex.GetType()}] {ex}")
                            .ConfigureAwait(false);
                    }

                    // Every exception not handled above ends as the generic failure result.
                    return new MupRegisterResult(CallbackResult.MupRegister_Failed, this._options);
                }
                finally
                {
                    // The job is deleted before the approval token because deleting the job also
                    // needs that token.
                    if (authToken != null && ctrlPhnx != null)
                    {
                        // A failed delete is only logged; the result already chosen by the try or
                        // catch block is kept.
                        var deleteJobIdResult = await ctrlPhnx.DeleteJobIdAsync(approvalToken, authToken).ConfigureAwait(false);
                        if (!deleteJobIdResult.success)
                        {
                            await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Send] Failed to DeleteJobIdAsync. status_code : {deleteJobIdResult.statusCode}")
                                .ConfigureAwait(false);
                        }
                    }
                    // This notice is sent even when no job was created and nothing was deleted.
                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.DeletedJobId));
                    
                    // The approval token is deleted whenever it was obtained, even when the
                    // registration request itself failed.
                    if (approvalToken != null && ctrlPhnx!=null)
                    {
                        var deleteApprovalTokenResult = await ctrlPhnx.DeleteApprovalTokenAsync(approvalToken).ConfigureAwait(false);
                        if (!deleteApprovalTokenResult.success)
                        {
                            await this.WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[Data Send] Failed to DeleteApprovalTokenAsync. status_code : {deleteApprovalTokenResult.statusCode}")
                                .ConfigureAwait(false);
                        }
                    }
                    // These last notices are sent on every exit that passed through the try, so
                    // callers can count on Finished after any attempt to open the port.
                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.DeletedApprovalToken));
                    stateCallback(new MupRegisterProgress(MupRegisterProgress.MupRegisterState.Finished));

                    await this.WriteDebugLogAsync(SettingLogger.LogLevel.Information, "**** End UP Register Task ****")
                        .ConfigureAwait(false);
                }

            }).ConfigureAwait(false);
        }


        /// <summary>
        /// ログをファイルに出力する。
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="log">ログメッセージ</param>
        /// <returns>非同期タスク</returns>
        private async Task WriteDebugLogAsync(SettingLogger.LogLevel level, string log)
        {
            // Messages go to the debugger instance indexed by the target device, so logs from
            // different devices stay separate.
            await SettingDebugger.Instance[this._targetDevice].WriteLineAsync(level, log)
                .ConfigureAwait(false);
        }

    }

}
