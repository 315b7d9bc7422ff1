/*
 * Runs the last stage of applying settings to a device. It can read the settings back from the
 * device and compare them with what was sent, then it decides whether the device must restart and
 * asks for that restart. Progress goes out through a callback, and the outcome is stored as an
 * ApplyResult. Before the stage runs, ShouldBeDelayedAsync polls a Phoenix-port device for its
 * package status and keeps that status in a field, which the read-back options carry later. All
 * device calls use a serialized copy of the device profile, so the admin-password changes made
 * here touch the copy and not the caller's profile. They also touch the shared SettingData, whose
 * package passwords and encrypted contents can be rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Snmp;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    /// <summary>
    /// Final step of an apply run, scheduled through the SettingTask base, which can ask
    /// ShouldBeDelayedAsync whether to hold the step back.
    /// </summary>
    public class FinalizeApplyTask : SettingTask
    {
        private readonly SettingData _settingData;
        private readonly Action<ApplyProgress> _stateCallback;
        /// <summary>
        /// Size of the data sent earlier; used only to work out a wait length before verification,
        /// and only when NeedToWaitForDeviceReady returns true.
        /// </summary>
        private readonly int _sendDataLength;
        /// <summary>
        /// When true, nothing is read back or compared, and the restart decision comes from the
        /// setting data alone.
        /// </summary>
        private readonly bool _skipVerify;
        /// <summary>
        /// Set only by ShouldBeDelayedAsync on the Phoenix port when the device is not Processing;
        /// otherwise it stays null. It reaches the read-back as RetrieveOptions.DPKStatus.
        /// </summary>
        private BrDPKStatus _dpkStatus;
        private readonly SettingCommunicationPort _communicationPort;
        /// <summary>
        /// Copy made by CloneDevice that every device call in this class goes through; its
        /// DevicePassword is replaced whenever the settings carry a new admin password.
        /// </summary>
        private readonly DeviceProfile _clonedDevice;

        /// <summary>
        /// Applyの結果
        /// </summary>
        public ApplyResult Result { get; private set; }
        public bool RebootRequired { get; private set; }
        public ApplyOptions ApplyOptions { get; }


        public FinalizeApplyTask(
            DeviceProfile device,
            SettingData data,
            int sendDataLength,
            bool skipVerify,
            SettingCommunicationPort port,
            ApplyOptions options,
            Action<ApplyProgress> stateCallback)
            : base(device)
        {
            this._sendDataLength = sendDataLength;
            this._settingData = data;
            this.ApplyOptions = options;
            this._stateCallback = stateCallback;
            this._skipVerify = skipVerify;
            this._communicationPort = port;
            // The copy is made before the password update below, so the update never reaches the
            // caller's DeviceProfile.
            _clonedDevice = CloneDevice(device);

            // The value is read with "as string", so a non-string admin setting leaves the copy
            // with a null password.
            if (this._settingData.Settings.ContainsKey(SettingData.ADMIN_SETTING))
            {
                var devicePasswordNew = this._settingData.Settings[SettingData.ADMIN_SETTING] as string;
                this._clonedDevice.DevicePassword = devicePasswordNew;
            }
        }

        /// <summary>
        /// Runs the whole finalize sequence on a thread-pool task and returns the continuation, so
        /// awaiting the returned task also waits for Result to be set. Each path inside produces an
        /// ApplyResult of Done, Error or Canceled. The Finished progress state is only sent on the
        /// normal path, not after the early error return or an exception.
        /// </summary>
        protected override Task CreateAwaitableTaskImplementationAsync(CancellationToken token)
        {
            return Task.Run(async () =>
            {
                await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "**** Start Finalize Task ****").ConfigureAwait(false);

                // Gathers read-back errors, comparison mismatches, a failed restart and exception
                // messages; every ApplyResult built here is given this list.
                List<SettingErrorInfo> errors = new List<SettingErrorInfo>();

                try
                {
                    token = CancellationToken.None;

                    // Starting restart flag; it survives only when the converter is neither native
                    // nor PJL.
                    var rebootRequired = _settingData.IsRebootRequired;
                    // Stays null while nothing has failed; a null at the end means success and is
                    // turned into a Done result.
                    ApplyResult finallyResult2 = null;

                    if (!_skipVerify)
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] Start verifing...").ConfigureAwait(false);

                        if (NeedToWaitForDeviceReady())
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[Verification] BaseWaitTime : {ApplyOptions.WaitMsec} ms").ConfigureAwait(false);
                            var waitTime = SettingUtils.WaitAlongWithDataSize(this._sendDataLength, (int)ApplyOptions.WaitMsec);
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"[Verification] {waitTime} (ms) has been waited to start.").ConfigureAwait(false);
                        }

                        // リトライ時の残骸対策
                        await new SettingCommunicator((int)this.ApplyOptions.WaitMsec).EmptyBuffer(this._clonedDevice, token).ConfigureAwait(false);

                        await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[Verification] RetriveOption.SourcePackagePassword : {(!string.IsNullOrEmpty(ApplyOptions.SourcePackagePassword) ? "******" : "(null or empty)")}").ConfigureAwait(false);

                        // ベリファイモードの時はApplyOptions.SourcePackagePasswordにパスワードが設定されている保証がないので、
                        // 事前にデバイスから取得したパスワードをRetrieveOptionsに注入する。
                        // このパスワードは暗号化パッケージに対して使われる
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[Verification] RetriveOption.RetrievedPackagePassword : {(!string.IsNullOrEmpty(_clonedDevice.DevicePassword) ? "******" : "(null or empty)")}").ConfigureAwait(false);
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[Verification] RetriveOption.WaitMsec : {ApplyOptions.WaitMsec} ms").ConfigureAwait(false);

                        // Merges the apply options with the copy's password, turning a null device
                        // password into an empty string. DPKStatus is whatever
                        // ShouldBeDelayedAsync stored, or null if no status was stored.
                        var optiton = new RetrieveOptions
                        {
                            ConvertOptions = ApplyOptions.ConvertOptions,
                            Logger = ApplyOptions.Logger,
                            SourcePackagePassword = ApplyOptions.SourcePackagePassword,
                            RetrievedPackagePassword = _clonedDevice.DevicePassword ?? string.Empty,
                            WaitMsec = this.ApplyOptions.WaitMsec,
                            CommunicationMode = this.ApplyOptions.CommunicationMode,
                            DPKStatus = this._dpkStatus,
                            RetrieveID = this.ApplyOptions.ApplyID
                        };

                        await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] SettingData has password. RetriveOptions.RetrivePackagePassword is updated by it.").ConfigureAwait(false);
                        // A new admin password changes which passwords the read-back uses. The
                        // print port replaces only the retrieved-package password. The Phoenix
                        // port replaces both, and it also rewrites the package passwords stored in
                        // SettingData.
                        if (_settingData.Settings.ContainsKey(SettingData.ADMIN_SETTING))
                        {
                            if (this._communicationPort == SettingCommunicationPort.PrintPort)
                            {
                                var devicePasswordNew = _settingData.Settings[SettingData.ADMIN_SETTING] as string;
                                optiton.RetrievedPackagePassword = devicePasswordNew;
                            }
                            else if (this._communicationPort == SettingCommunicationPort.PhoenixSettingPort)
                            {
                                var devicePasswordNew = _settingData.Settings[SettingData.ADMIN_SETTING] as string;
                                // The old decrypt password is taken before PackageDecryptPassword
                                // is overwritten below, because it is still needed to open the
                                // encrypted contents.
                                var devicePasswordOld = _settingData.PackageDecryptPassword;
                                var packagePasswordNew = _settingData.Settings[SettingData.ADMIN_SETTING] as string;
                            optiton.SourcePackagePassword = devicePasswordNew;
                            optiton.RetrievedPackagePassword = devicePasswordNew;
                                // そもそもedpkは、デバイスをかませる前提にはないので、復号していいものかどうか迷うところ。
                                // 一応、パッケージのパスワードを取得するためのパスワードも、アンチロックされるので、
                                // edpkかつパスワードが変更されるならSettingDataのPackagePasswordは再設定しておきたい。
                                var dpkData = _settingData.Type;
                                // Only encrypted raw data is re-packed. It is decrypted with the
                                // old password and encrypted again with the new one, so the
                                // contents match the updated PackageDecryptPassword.
                                if (dpkData == Umbrella.Common.Data.Deploy.DeployData.DataType.RawDataEncrypted)
                                {
                                    var entry = FilePackager.DecryptEdpkData(_settingData.SettingFileData.Contents, new FilePackager.EncryptInfo { Password = devicePasswordOld });
                                    _settingData.SettingFileData.Contents = FilePackager.EncryptDpkData(entry, new FilePackager.EncryptInfo { Password = packagePasswordNew });
                                }
                                _settingData.PackageDecryptPassword = packagePasswordNew;
                                _settingData.PackageEncryptPassword = packagePasswordNew;
                            }
                        }

                        await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] Call SettingRetrieveController.").ConfigureAwait(false);
                        // Reads the settings back through the device copy, using the stored
                        // setting file and the options built above; each progress state is only
                        // written to the log at Trace level.
                        var retrieveTask = new SettingRetrieveController(this._clonedDevice, this._settingData.SettingFileData, optiton, true);
                        var retrieveResult = await retrieveTask.Execute(async delegate (RetrieveProgress progress)
                        {
                            await WriteLogAsync(SettingLogger.LogLevel.Trace, "Retrieve State: " + progress.State.ToString()).ConfigureAwait(false);
                        }, token);

                        // Read-back errors are kept in the list, and they end the task only in the
                        // case handled below.
                        errors.AddRange(retrieveResult.Errors);
                        if (errors.Count > 0)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] SettingRetriveController.Execute has failed").ConfigureAwait(false);
                            foreach (var err in errors)
                            {
                                await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[Verification] Error : Type = {err.Type}, Message = {err.Message}").ConfigureAwait(false);
                            }

                            // Returns an Error result at once only for an error type outside the
                            // listed set of invalid device, file not found, invalid setting file,
                            // access denied and transfer error. A lone TransferError, for example,
                            // lets the flow go on to comparison.
                            foreach (var err in errors)
                            {
                                if (err.Type != SettingErrorInfo.ErrorType.InvalidDevice && err.Type != SettingErrorInfo.ErrorType.FileNotFound && err.Type != SettingErrorInfo.ErrorType.InvalidSettingFile &&
                                 err.Type != SettingErrorInfo.ErrorType.AccessDenied && err.Type != SettingErrorInfo.ErrorType.InvalidSettingFile && err.Type != SettingErrorInfo.ErrorType.TransferError)
                                {
                                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                                }
                            }
                        }
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] Complete").ConfigureAwait(false);

                        // Writes the read-back settings as JSON to the debug dump for this device,
                        // before they are compared.
                        if (retrieveResult.Setting != null)
                        {
                            DumpData("result.json", retrieveResult.Setting.ToJson());
                        }
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Comparing] Start result comparing").ConfigureAwait(false);
                        _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Comparing));

                        // When nothing was read back, the result is an Error holding whatever
                        // errors were gathered, and the flow still goes on to the restart
                        // decision.
                        if (retrieveResult.Setting == null)
                        {
                            finallyResult2 = new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                        }
                        else if (!SettingComparator.CompareSettings(
                                    _settingData.Settings,
                                    retrieveResult.Setting.Settings,
                                    SettingPjlConvertHelper.LoadPjlTable(this.ApplyOptions.ConvertOptions),
                                    ref errors,
                                    _settingData.Converter.NoVerifyPaths).AreIdentical)
                        {
                            // CompareSettings received errors by ref, so the mismatches it found,
                            // outside NoVerifyPaths, are now in the list. A mismatch gives an
                            // Error result, but the restart decision and request still follow.
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Comparing] Compared result is not same.").ConfigureAwait(false);
                            foreach (var error in errors)
                            {
                                await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[Comparing] Error : Type = {error.Type}, Message = {error.Message}").ConfigureAwait(false);
                            }
                            await WriteLogAsync(SettingLogger.LogLevel.Debug, "comparison error count: " + errors.Count);
                            finallyResult2 = new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                        }

                        // Native-converter data always needs a restart. PJL data takes its restart
                        // flag from the settings read back from the device, not from the data that
                        // was sent.
                        if (_settingData.Converter is SettingNativeConverter)
                        {
                            rebootRequired = true;
                        }
                        else if (_settingData.Converter is SettingPjlConverter)
                        {
                            rebootRequired = retrieveResult.Setting.IsRebootRequired;
                        }
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"[Device DeviceReboot] rebootRequired : {rebootRequired} (with retrieve result)").ConfigureAwait(false);
                    }
                    else
                    {
                        // Without verification the same rule applies, except that the PJL flag is
                        // worked out from the sent setting data by
                        // SettingUtils.IsDeviceRebootRequired.
                        if (_settingData.Converter is SettingNativeConverter)
                        {
                            rebootRequired = true;
                        }
                        else if (_settingData.Converter is SettingPjlConverter)
                        {
                            rebootRequired = SettingUtils.IsDeviceRebootRequired(this._settingData);
                        }
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"[Device DeviceReboot] rebootRequired : {rebootRequired} (with setting data)").ConfigureAwait(false);
                    }

                    // リブートリクエスト。失敗してもリカバリーしない、ただしエラーは返却する
                    if (rebootRequired && !ApplyOptions.NoReboot)
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Device DeviceReboot] Start DeviceReboot requesting...").ConfigureAwait(false);
                        // Skipped when ApplyOptions.NoReboot is set. A failed request adds a
                        // TransferError. If an earlier step already built an Error result, the
                        // errors are added to that result instead of creating a new one.
                        var success = await DeviceRebootAsync(token);
                        if (!success)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Device DeviceReboot] DeviceReboot request has failed").ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, $"Device reboot has failed."));

                            if (finallyResult2 == null)
                            {
                                finallyResult2 = new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                            }
                            else
                            {
                                finallyResult2.Errors.AddRange(errors);
                            }
                        }

                    }
                    // A Done result can still carry errors, such as read-back errors of the
                    // tolerated types.
                    if (finallyResult2 == null)
                    {
                        // 正常
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "Apply has successfully completed.").ConfigureAwait(false);
                        finallyResult2 = new ApplyResult(ApplyResult.ResultType.Done, errors, ApplyOptions);
                    }

                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Finished));

                    return finallyResult2;
                }
                catch (OperationCanceledException ex)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ex.GetType()}] {ex.Message}").ConfigureAwait(false);
                    // The Canceled result carries whatever errors were gathered before the
                    // cancellation.
                    return new ApplyResult(ApplyResult.ResultType.Canceled, errors, ApplyOptions);
                }
                catch (Exception ex)
                {
                    // An AggregateException is flattened so that each inner exception becomes its
                    // own Other error; an aggregate holding two inner exceptions adds two entries.
                    if (ex is AggregateException agg)
                    {
                        foreach (var ae in agg.Flatten().InnerExceptions)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ae.GetType()}] {ae.Message}").ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ae.Message));
                        }
                    }
                    else
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ex.GetType()}] {ex.Message}").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ex.Message));
                    }
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }
                finally
                {
                    // Runs on every path, including the early error return and both catch blocks.
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** End Finalize Task ****").ConfigureAwait(false);
                }
            }).ContinueWith((e) =>
            {
                // Result is set only here, after the background work ends, which is why callers
                // read it after awaiting the returned task.
                this.Result = e.Result;
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// USB devices get the restart request from SettingUtils with true. Network devices are
        /// first asked over SNMP, and only a non-zero SNMP return leads to the SettingUtils request
        /// with false. A zero SNMP return counts as success with no second request.
        /// </summary>
        private async Task<bool> DeviceRebootAsync(CancellationToken token)
        {
            bool rebootSuccess = true;
            if (this._clonedDevice.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                rebootSuccess = await SettingUtils.RequestDeviceRebootAsync(this._clonedDevice, token, true).ConfigureAwait(false);
            }
            else if (await SnmpApplication.DeviceRebootAsync(this._clonedDevice.Interface.IPAddress, SnmpApplicationSettings.SnmpConfig) != 0)
            {
                rebootSuccess = await SettingUtils.RequestDeviceRebootAsync(this._clonedDevice, token, false).ConfigureAwait(false);
            }
            return rebootSuccess;
        }

        /// <summary>
        /// The base returns false, so verification starts with no size-based wait; a subclass can
        /// override this to turn the wait on.
        /// </summary>
        protected virtual bool NeedToWaitForDeviceReady()
        {
            return false;
        }

        /// <summary>
        /// Returns true only when a Phoenix-port device reports Processing, meaning this step
        /// should wait; otherwise it stores the status for the read-back and returns false.
        /// Bypass-converter data on other ports is never delayed, and every other case is left to
        /// the base class.
        /// </summary>
        public override async Task<bool> ShouldBeDelayedAsync()
        {
            if (this._communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                try
                {
                    BrDPKStatus status = null;
                    if (this._settingData.Settings.ContainsKey(SettingData.ADMIN_SETTING))
                    {
                        var devicePasswordNew = this._settingData.Settings[SettingData.ADMIN_SETTING] as string;
                        // With a new admin password, the status is asked for three times, with a
                        // one-second pause between tries, each time through a fresh controller set
                        // to the new password. A failed query is caught and the loop goes on. The
                        // loop never ends early, so status holds the last successful reply, or
                        // null if every try failed.
                        for (int i = 0; i < 3; i++)
                        {
                            if (i != 0)
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, "[Verification] SettingData has password. RetriveOptions.RetrivePackagePassword is updated by it.").ConfigureAwait(false);
                            this._clonedDevice.DevicePassword = devicePasswordNew;
                            var (obj3, _) = await PhoenixPortController.CreatePhoenixPortController(this.ApplyOptions.ApplyID, this._clonedDevice, "admin").ConfigureAwait(false);
                            obj3.Controller.GetConfig().setPassword(devicePasswordNew);
                            obj3.SessionObject.GetConfig().setPassword(devicePasswordNew);
                            try
                            {
                                status = await obj3.Controller.ExecuteGetStatus(obj3.SessionObject).ConfigureAwait(false);
                            }
                            catch (Exception exception)
                            {
                                var err = exception.InnerException as BrPhoenixIOException;
                                if (err?.getErrorCode() == 401)
                                {
                                    var info = exception.StackTrace;
                                }
                            }
                        }
                        // A null status means no try succeeded; it counts as not processing, and
                        // null is stored.
                        if ((status != null) && (status.Status == BrDPKStatusType.Processing))
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "[FinalyzeApplyTask] Phoenix is now processing.").ConfigureAwait(false);
                            return true;
                        }
                        this._dpkStatus = status;
                        return false;
                    }
                    else
                    {
                        // Without a new admin password, one attempt is made with the copy's
                        // current password. A failure here goes to the outer catch, which logs it
                        // and lets the step go ahead without delay.
                        var (obj3, _) = await PhoenixPortController.CreatePhoenixPortController(this.ApplyOptions.ApplyID, this._clonedDevice, "admin").ConfigureAwait(false);
                        status = await obj3.Controller.ExecuteGetStatus(obj3.SessionObject).ConfigureAwait(false);
                        if (status.Status == BrDPKStatusType.Processing)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "[FinalyzeApplyTask] Phoenix is now processing.").ConfigureAwait(false);
                            return true;
                        }
                        this._dpkStatus = status;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[FinalyzeApplyTask] Failed to get dpk status. : {ex}").ConfigureAwait(false);
                }

                // Reached only after the catch, so a status error never delays the step and
                // _dpkStatus keeps its earlier value.
                await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "[FinalyzeApplyTask] Phoenix is now ready to proceed.").ConfigureAwait(false);
                return false;
            }
            else if (this._settingData.Converter is SettingBypassConverter)
            {
                return false;
            }

            return await base.ShouldBeDelayedAsync();
        }

        protected override async Task ResolveDelayCauseAsync()
        {
            // In Identify mode the delay cause is left unresolved and the base handling is
            // skipped.
            if (this.ApplyOptions.CommunicationMode == SettingCommunicationMode.Identify)
            {
                return;
            }

            await base.ResolveDelayCauseAsync();
        }

        /// <summary>
        /// The Recorder takes priority over the Logger, and a line is dropped when neither is set.
        /// </summary>
        protected async Task WriteLogAsync(SettingLogger.LogLevel level, string log)
        {
            if (this.ApplyOptions.Recorder != null)
            {
                this.ApplyOptions.Recorder.RecordLine(level, log);
            }
            else if (this.ApplyOptions.Logger != null)
            {
                await this.ApplyOptions.Logger.WriteLineAsync(level, log).ConfigureAwait(false);
            }
        }

        private void DumpData(string fileName, string data)
        {
            // Dumps are grouped under the device copy, which SettingDebugger's indexer is given.
            SettingDebugger.Instance[this._clonedDevice].DumpString(fileName, data);
        }

        /// <summary>
        /// Makes a deep copy by a binary serialize and deserialize round trip, so DeviceProfile and
        /// everything it references must be serializable or Serialize throws.
        /// </summary>
        public DeviceProfile CloneDevice(DeviceProfile device)
        {
            object clone;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(memoryStream, device);
                // Rewinds the stream so that Deserialize reads from the start of what was just
                // written.
                memoryStream.Position = 0;
                clone = formatter.Deserialize(memoryStream);
            }
            return (DeviceProfile)clone;
        }
    }
}
