using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    /// <summary>
    /// Applies one setting file (json, dpk or edpk) to one device: over the web API's dpk port
    /// where the device has it, else as a PJL frame over the print port. The device's answer is
    /// checked (wrong password, a file for another model, busy...); reading the settings back and
    /// the reboot are left to the FinalizeApplyTask it creates.
    /// </summary>
    public class ApplySettingTask : SettingTask
    {
        private readonly SettingFileData _settingFileData;
        private readonly Action<ApplyProgress> _stateCallback;
        private readonly bool _shouldUpdateDeviceProfile;
        /// <summary>
        /// Set only once conversion has succeeded; until then it is false and NeedWaitTime is true.
        /// </summary>
        private bool _skipVerify;

        public ApplyOptions ApplyOptions { get; }

        public ApplyResult Result { get; private set; }

        public SettingData ApplyingSettingData { get; private set; }

        /// <summary>
        /// Stays 0 until the request is built. The finalize task receives it to size its wait for
        /// the device.
        /// </summary>
        public int SendDataLength { get; private set; }

        /// <summary>
        /// Becomes true only on the way to a Done result.
        /// </summary>
        public bool RebootRequired { get; private set; }

        public SettingCommunicationPort CommunicationPort { get; private set; }

        /// <summary>With SkipVerify nothing is read back, so no wait for the device is needed.</summary>
        public bool NeedWaitTime => !_skipVerify;

        public ApplySettingTask(DeviceProfile device, SettingFileData settingFileData, ApplyOptions option, Action<ApplyProgress> stateCallback, bool shouldUpdateDeviceProfile = true)
            : base(device)
        {
            _settingFileData = settingFileData;
            ApplyOptions = option;
            // A null callback is replaced by a no-op, so neither this task nor the finalize task
            // has to check for it.
            _stateCallback = stateCallback ?? (_ => { });
            _shouldUpdateDeviceProfile = shouldUpdateDeviceProfile;
        }

        protected override Task CreateAwaitableTaskImplementationAsync(CancellationToken token)
        {
            // Created outside Task.Run so the continuation can publish it even after a failure.
            // ApplyingSettingData may then hold partly loaded data.
            var settingData = new SettingData();
            return Task.Run(async () =>
            {
                await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "**** Start Apply Task ****").ConfigureAwait(false);
                var errors = new List<SettingErrorInfo>();

                async Task<ApplyResult> Error(SettingErrorInfo.ErrorType type, string category, string msg)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Trace, $"[{category}] {msg}").ConfigureAwait(false);
                    // TargetDevice is appended so that each message names the device.
                    errors.Add(new SettingErrorInfo(type, msg + " " + TargetDevice));
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }

                try
                {
                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Started));
                    token.ThrowIfCancellationRequested();

                    // A missing file is reported before any network work starts.
                    if (_settingFileData == null || !_settingFileData.Exists)
                    {
                        return await Error(SettingErrorInfo.ErrorType.FileNotFound, "File Check", $"{_settingFileData?.FullName} is not found.").ConfigureAwait(false);
                    }

                    if (_shouldUpdateDeviceProfile)
                    {
                        // Same refresh and serial check as in retrieve. An empty serial in the
                        // profile accepts any device found.
                        var (updateResult, updateError) = SettingUtils.UpdateDeviceProfile(TargetDevice, out DeviceProfile updatedDevice, token);
                        if (updateResult == SettingUtils.UpdateResult.NoSearchKey)
                        {
                            return await Error(SettingErrorInfo.ErrorType.Other, "DeviceProfile Update", "No search key.").ConfigureAwait(false);
                        }
                        if (updatedDevice == null)
                        {
                            var (type, message) = Utility.ErrorTypeToMessage.GetUpdateDeviceCommonErrorTypeAndMessage(updateError);
                            return await Error(type, "DeviceProfile Update", message).ConfigureAwait(false);
                        }
                        if (!string.IsNullOrEmpty(TargetDevice.SerialNumber) && updatedDevice.SerialNumber != TargetDevice.SerialNumber)
                        {
                            return await Error(SettingErrorInfo.ErrorType.MismatchSerialNumber, "DeviceProfile Update",
                                $"Mismatch serial number : updatedDevice.SerialNumber = {updatedDevice.SerialNumber}, TargetDevice.SerialNumber = {TargetDevice.SerialNumber}").ConfigureAwait(false);
                        }
                        TargetDevice.Update(updatedDevice, false);
                    }

                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Converting));
                    // SetData has already recorded the reason in errors, so nothing is added here.
                    if (!settingData.SetData(_settingFileData.Contents, DeployData.GetDataType(_settingFileData.FullName), ref errors, ApplyOptions.SourcePackagePassword))
                    {
                        return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                    }
                    // A package sent to a device that has a password goes encrypted with it.
                    settingData.PackageEncryptPassword = TargetDevice.DevicePassword;
                    var converter = new SettingNativeConverter(ApplyOptions.ConvertOptions) { DeviceForDebug = TargetDevice };
                    settingData.Converter = converter;
                    // The port is chosen after the encryption password is set, and recorded on the
                    // device's interface.
                    CommunicationPort = await SettingUtils.CheckCommunicationPort(TargetDevice, token, ApplyOptions.CommunicationMode).ConfigureAwait(false);
                    TargetDevice.Interface.CommunicationPort = CommunicationPort;
                    var request = converter.ConvertForApply(settingData, CommunicationPort, ref errors);
                    // Any error from conversion stops the apply before anything is sent.
                    if (request == null || errors.Count > 0)
                    {
                        return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                    }
                    SendDataLength = request.Length;
                    // Copied only here, so an apply that fails before this point keeps _skipVerify
                    // false.
                    _skipVerify = ApplyOptions.SkipVerify;
                    token.ThrowIfCancellationRequested();

                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Transmitting));
                    if (CommunicationPort == SettingCommunicationPort.PhoenixSettingPort)
                    {
                        var (phoenix, _) = await PhoenixPortController.CreatePhoenixPortController(ApplyOptions.ApplyID, TargetDevice).ConfigureAwait(false);
                        if (phoenix == null)
                        {
                            return await Error(SettingErrorInfo.ErrorType.AuthenticationError, "Data Transfer", "The device's web API session could not be opened.").ConfigureAwait(false);
                        }
                        // The type must agree with how the request was packaged: EDPK exactly when
                        // the device password set above is non-empty.
                        var type = string.IsNullOrEmpty(settingData.PackageEncryptPassword) ? BrDPKSettingType.DPK : BrDPKSettingType.EDPK;
                        await phoenix.Controller.ExecuteApplySetting(phoenix.SessionObject, new BrDPKSettingData { SettingType = type, SettingData = new MemoryStream(request) }).ConfigureAwait(false);
                        _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Applying));
                        // The status is read once, right after sending. A null status or
                        // Processing counts as accepted; otherwise CanProceed decides and fills
                        // errors.
                        var status = await phoenix.Controller.ExecuteGetStatus(phoenix.SessionObject).ConfigureAwait(false);
                        if (status != null && status.Status != BrDPKStatusType.Processing && !PhoenixPortController.CanProceed(status, ref errors))
                        {
                            return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                        }
                    }
                    else
                    {
                        // The same request-and-reply call as retrieve sends the apply frame and
                        // waits up to WaitMsec for the answer.
                        var reply = await new SettingCommunicator((int)ApplyOptions.WaitMsec).Retrieve(TargetDevice, request, token).ConfigureAwait(false);
                        if (reply.Bytes == null)
                        {
                            return await Error(SettingErrorInfo.ErrorType.TransferError, "Data Transfer", "Communication Error").ConfigureAwait(false);
                        }
                        _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Applying));
                        // The reply is decoded with the device password. A null result fails the
                        // apply only when errors were also recorded.
                        if (converter.GetContentDataFromRetrievedData(reply.Bytes, CommunicationPort, ref errors, TargetDevice.DevicePassword) == null && errors.Count > 0)
                        {
                            return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                        }
                    }
                    // Settings sent natively take effect on a restart (FinalizeApplyTask reboots).
                    RebootRequired = true;
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"[Device Reboot] rebootRequired : {RebootRequired} (with SettingData)").ConfigureAwait(false);
                    return new ApplyResult(ApplyResult.ResultType.Done, errors, ApplyOptions);
                }
                catch (OperationCanceledException oce)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{oce.GetType()}] {oce.Message}").ConfigureAwait(false);
                    return new ApplyResult(ApplyResult.ResultType.Canceled, errors, ApplyOptions);
                }
                catch (BrSerioIOException bsioe)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{bsioe.GetType()}] {bsioe}").ConfigureAwait(false);
                    // Unauthorized and Forbidden map as in retrieve; anything else maps to
                    // TransferError.
                    var type = bsioe.getErrorType() == BrSerioIOException.ErrorType.Unauthorized ? SettingErrorInfo.ErrorType.AuthenticationError
                        : bsioe.getErrorType() == BrSerioIOException.ErrorType.Forbidden ? SettingErrorInfo.ErrorType.PasswordLock
                        : SettingErrorInfo.ErrorType.TransferError;
                    errors.Add(new SettingErrorInfo(type, bsioe.Message));
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }
                catch (Exception ex)
                {
                    foreach (var e in ex is AggregateException ae ? ae.Flatten().InnerExceptions : (IEnumerable<Exception>)new[] { ex })
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e}").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                    }
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }
                finally
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, "**** End Apply Task ****").ConfigureAwait(false);
                }
            }).ContinueWith(t =>
            {
                // Result and ApplyingSettingData are published only here, after the body ends, so
                // reading them before the returned task completes gives null. If the body faulted,
                // t.Result rethrows, the returned task faults and Result stays unset.
                ApplyingSettingData = settingData;
                Result = t.Result;
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// The step after the apply: reading back, comparing and rebooting. With
        /// needToWaitForDeviceReady it first waits for the device as long as the data sent asks.
        /// </summary>
        public FinalizeApplyTask CreateFinalizeApplyTask(bool needToWaitForDeviceReady)
        {
            // Call this only after the apply task has completed. It reads ApplyingSettingData,
            // SendDataLength, _skipVerify and CommunicationPort, all of which are set during the
            // apply.
            return needToWaitForDeviceReady
                ? new FinalizeApplyTaskWithDeviceWait(TargetDevice, ApplyingSettingData, SendDataLength, _skipVerify, CommunicationPort, ApplyOptions, _stateCallback)
                : new FinalizeApplyTask(TargetDevice, ApplyingSettingData, SendDataLength, _skipVerify, CommunicationPort, ApplyOptions, _stateCallback);
        }

        private class FinalizeApplyTaskWithDeviceWait : FinalizeApplyTask
        {
            public FinalizeApplyTaskWithDeviceWait(DeviceProfile device, SettingData data, int sendDataLength, bool skipVerify, SettingCommunicationPort port, ApplyOptions options, Action<ApplyProgress> stateCallback)
                : base(device, data, sendDataLength, skipVerify, port, options, stateCallback)
            {
            }

            /// <summary>
            /// Forces the wait that the base FinalizeApplyTask decides through this override.
            /// </summary>
            protected override bool NeedToWaitForDeviceReady() => true;
        }
    }
}
