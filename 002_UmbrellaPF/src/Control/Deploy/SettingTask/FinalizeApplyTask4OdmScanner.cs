using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    /// <summary>
    /// Finalize apply task. When it is executed, verify setting, cancel auth and comfirm result of apply.
    /// </summary>
    /// <remarks>
    /// Perform operations to clear user authentication information before and after data transfer.
    /// Also, operations to confirm whether the data was properly set will be performed.
    /// In addition, this task executes reboot processing as necessary.
    /// </remarks>
    public class FinalizeApplyTask4OdmScanner : FinalizeApplyCommonTask
    {
        /// <summary>
        /// FinalizeApplyTask4OdmScanner Constructor
        /// </summary>
        /// <param name="device">Device profile</param>
        /// <param name="data">Setting data set by user</param>
        /// <param name="port">Communication port to use</param>
        /// <param name="options">Application option</param>
        /// <param name="stateCallback">State change notification callback</param>
        /// <param name="needUserDataProcess">Process to confirm that UserData has been reflected in the device for ODM device. False when dealing with StandardUtility's model.</param>
        public FinalizeApplyTask4OdmScanner(DeviceProfile device, SettingData data, SettingCommunicationPort port, ApplyOptions options, Action<ApplyProgress> stateCallback, bool needUserDataProcess = false)
            : base(device, data, port, options, stateCallback)
        {
        }

        /// <summary>
        /// Start Finalize Task
        /// </summary>
        /// <param name="token">Cancellation token</param>
        /// <returns>Task result</returns>
        protected override Task CreateAwaitableTaskImplementationAsync(CancellationToken token)
        {
#pragma warning disable CS1591
            // The work runs on the thread pool, and the continuation copies its return value into
            // Result. Awaiting the returned task therefore guarantees that Result is set.
            return Task.Run<ApplyResult>(async () =>
            {
                await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** Start Finalize Task ****").ConfigureAwait(false);

                List<SettingErrorInfo> errors = new List<SettingErrorInfo>();
                ApplyResult ret = null!;

                try
                {
                    // This task performs no verification. It always reports Done with an empty
                    // error list unless logging or the callback throws.
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"Apply has successfully completed.").ConfigureAwait(false);
                    ret = new ApplyResult(ApplyResult.ResultType.Done, errors, ApplyOptions);

                    // The Finished state is reported only on the success path. Cancelled and
                    // failed runs never call back.
                    _stateCallback(new ApplyProgress(ApplyProgress.ApplyState.Finished));

                }
                catch (OperationCanceledException e)
                {
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                    // Cancellation produces a Canceled result with no error entries.
                    ret = new ApplyResult(ApplyResult.ResultType.Canceled, errors, ApplyOptions);
                }
                catch (Exception e)
                {
                    if (e is AggregateException ae)
                    {
                        // Flatten unwraps nested aggregates, so each leaf exception gets its own
                        // log line and error entry.
                        foreach (var ie in ae.Flatten().InnerExceptions)
                        {
                            await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{ie.GetType()}] {ie.Message}").ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ie.Message));
                        }
                    }
                    else
                    {
                        await WriteDebugLogAsync(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                    }

                    ret = new ApplyResult(ApplyResult.ResultType.Error, errors, ApplyOptions);
                }
                finally
                {
                    // The end marker is logged on every path, including errors.
                    await WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** End Finalize Task ****").ConfigureAwait(false);
                }

                // ret is always assigned by the try block or one of the catch blocks before this
                // point.
                return ret;

            }).ContinueWith(e => { Result = e.Result; }, TaskScheduler.Default);
#pragma warning restore CS1591
        }

    }
}
