/*
 * Restores device settings from a list of profiles by checking each device against its profile's
 * setting file and re-applying the file wherever they differ. Execute splits the profiles into
 * batches of at most 100 and runs each batch through ExecuteImpl one after another. Within a
 * batch, check tasks run first, apply tasks only for mismatches, then one shared wait for device
 * readiness, then finalize tasks. PostFunc callbacks on the check, apply and finalize tasks route
 * each result into CompleteCheckTask, which writes that device's log record and raises
 * SettingRecoveryProcessed. The deploy options and the single file logger are shared by every task
 * built here.
 */
extern alias Ix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.PF.Control.Deploy.Extensions;
using static Ix::System.Linq.EnumerableEx;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Recover settings.
    /// </summary>
    public class SettingRecoveryCommander : SettingCommander
    {
        /// <summary>
        /// Floor for the device-ready wait in milliseconds: waitMsec starts here and is only raised
        /// by a larger per-task WaitMsec before CalculateWaitTimeForDeviceReady is called.
        /// </summary>
        private static readonly int WaitTimeBase = 5000;
        /// <summary>
        /// Batch size for Execute; 250 profiles run as batches of 100, 100 and 50, and each batch
        /// finishes all its stages before the next starts.
        /// </summary>
        private static readonly int SettingProfileDivideCount = 100;
        /// <summary>
        /// Source of both the retrieve options for check tasks and the apply options for apply
        /// tasks, so every task in a run shares the same deploy options.
        /// </summary>
        private readonly BusinessLogic.Deploy.DeployOptions _formatAndPortOptions;

        /// <summary>SettingRecoveryProcessing event.</summary>
        public event EventHandler<SettingRecoveryCommandProcessingEventArgs> SettingRecoveryProcessing;
        /// <summary>SettingRecoveryProcessed event.</summary>
        public event EventHandler<SettingRecoveryCommandProcessedEventArgs> SettingRecoveryProcessed;

        /// <summary>SettingRecoveryCommander instance.</summary>
        public SettingRecoveryCommander(BusinessLogic.Deploy.DeployOptions deployOptions = null)
        {
            // A null argument falls back to default options, so the field is never null.
            this._formatAndPortOptions = deployOptions ?? new BusinessLogic.Deploy.DeployOptions();
        }

        /// <summary>execute.</summary>
        public async Task Execute(List<SettingProfile> profiles, CancellationToken cancelToken, string logFilePath)
        {
            // Only the directory of logFilePath is created here when it is missing; a path with no
            // directory part is left alone.
            var file = new System.IO.FileInfo(logFilePath);
            if (file.Directory != null && !file.Directory.Exists)
            {
                file.Directory.Create();
            }
            // One logger writes to a file under the RecoveryOperation category with timestamps,
            // and every task in every batch writes through it.
            var logger = SettingLogger.CreatePartialLogger(new SettingLogger.LogOption(Common.Data.Log.LogCategory.RecoveryCommand) { Output = new SettingLogger.LogOutput(Common.Data.Log.LogCategory.RecoveryCommand) { Target = SettingLogger.OutputTarget.FILE, Category = Common.Data.Log.LogCategory.RecoveryOperation }, WithDateTime = true }, false);
            await logger.WriteBaseInformationAsync().ConfigureAwait(false);
            await logger.WriteLineAsync(SettingLogger.LogLevel.Information, "Recovery Start").ConfigureAwait(false);

            // The session maintainer stays alive across all batches and is disposed only after the
            // last batch ends.
            using (new PhoenixSessionManager.PhoenixSessionManagerMaintainer(CommunicationMode))
            using (var cancelTokenSource = new CancellationTokenSource())
            {
                // Buffer comes from Ix's EnumerableEx and yields lists of up to 100 items; an
                // empty profile list yields no batches, so only the start lines get logged.
                var chunkedProfiles = profiles.Buffer(SettingProfileDivideCount);
                foreach (var chunkedProfile in chunkedProfiles)
                {
                    // Each batch is awaited before the next, so at most one batch's tasks run at a
                    // time.
                    await ExecuteImpl(chunkedProfile.ToList(), logger, cancelToken);
                }
            }
        }

        /// <summary>
        /// Runs one batch through check, apply and finalize; per-device outcomes come out through
        /// PostFunc callbacks rather than as a return value.
        /// </summary>
        private async Task ExecuteImpl(List<SettingProfile> profiles, SettingLogger logger, CancellationToken cancelToken)
        {
            // Check tasks run in parallel, and the returned tasks carry RetrieveID, the profile's
            // UniqueID as a string, which the lookups below use to find the matching profile.
            var checkTasks = new Queue<SettingTask.SettingCheckTask>(profiles.Select(e => CreateCheckTask(e, logger)));
            var checkResults = await this.TaskExcecutor.RunTasksInParallel(checkTasks, cancelToken, Common.Data.Log.LogCategory.RecoveryOperation);

            var applyTasks = new Queue<SettingTask.ApplySettingTask>();
            foreach (var checkTask in checkResults)
            {
                // The ID match ignores case; if no profile matches, checkProfile is null and the
                // null-conditional uses below give an empty password and a null ApplyID.
                var checkProfile = profiles.FirstOrDefault(e => e.UniqueID.ToString().Equals(checkTask.RetrieveOptions.RetrieveID, StringComparison.InvariantCultureIgnoreCase));
                // Only Unmatch moves on to apply; Match, Error and Canceled were already reported
                // by the check task's own PostFunc.
                if (checkTask.Result.Result == SettingTask.SettingCheckResult.ResultType.Unmatch)
                {
                    // Each device gets fresh apply options with its own recorder, so its log lines
                    // stay separate from the other devices running in parallel.
                    var options = _formatAndPortOptions.ToApplyOptions();
                    options.SourcePackagePassword = checkProfile?.SettingPassword ?? string.Empty;
                    options.Logger = logger;
                    options.Recorder = new SettingLogger.SessionRecorder();
                    options.ApplyID = checkProfile?.UniqueID.ToString();
                    SettingDebugger.Instance.RegisterDebuggerForDevice(checkProfile?.DeviceInformation);
                    // Apply progress goes only into the recorder as trace lines; no
                    // SettingRecoveryProcessing event is raised during apply.
                    var applySettingTask = checkTask.CreateApplySettingTask(options, progress =>
                    {
                        options.Recorder.RecordLine(SettingLogger.LogLevel.Trace, $"State: {progress.State.ToString()}");
                    });
                    // Only failed or canceled applies are reported here; successful ones are
                    // reported after their finalize task runs.
                    applySettingTask.PostFunc = t =>
                    {
                        if (applySettingTask.Result.Result == ApplyResult.ResultType.Error || applySettingTask.Result.Result == ApplyResult.ResultType.Canceled)
                        {
                            CompleteCheckTask(checkProfile, checkTask.Result, applySettingTask.Result);
                        }
                    };
                    applyTasks.Enqueue(applySettingTask);
                }
            }

            // Times the apply phase so that this time can be subtracted from the required
            // device-ready wait.
            var st = new Stopwatch();
            st.Start();
            var applyTaskResults = await this.TaskExcecutor.RunTasksInParallel(applyTasks, cancelToken, Common.Data.Log.LogCategory.RecoveryOperation);
            var needWaitTime = false;
            var sendDataLength = 0;
            var waitMsec = SettingRecoveryCommander.WaitTimeBase;
            
            var finalizeTasks = new Queue<SettingTask.FinalizeApplyTask>();
            foreach (var task in applyTaskResults ) 
            {
                // Profile and check result are found again by ApplyID so that the finalize
                // callback can report both the check outcome and the finalize outcome.
                var applyProfile = profiles.FirstOrDefault(e => e.UniqueID.ToString().Equals(task.ApplyOptions.ApplyID, StringComparison.InvariantCultureIgnoreCase));
                var applyCheckTask = checkResults.FirstOrDefault(e => string.Equals(e.RetrieveOptions.RetrieveID, task.ApplyOptions.ApplyID, StringComparison.InvariantCultureIgnoreCase));
                // Any apply result other than Error or Canceled counts as sent and gets a finalize
                // task.
                if (task.Result.Result != ApplyResult.ResultType.Error && task.Result.Result != ApplyResult.ResultType.Canceled)
                {
                    // Takes the maximum over the batch: apply tasks with WaitMsec 3000 and 8000
                    // give waitMsec 8000, and the largest SendDataLength is kept, so one wait
                    // covers every device.
                    sendDataLength = Math.Max(sendDataLength, task.SendDataLength);
                    waitMsec = Math.Max(waitMsec, (int)task.ApplyOptions.WaitMsec);

                    var finalizeApplyTask = task.CreateFinalizeApplyTask(false);
                    finalizeApplyTask.PostFunc = t =>
                    {
                        // Passes the original check result together with the finalize result,
                        // which sends CompleteCheckTask down its apply branch.
                        CompleteCheckTask(applyProfile, applyCheckTask.Result, finalizeApplyTask.Result);
                    };
                    finalizeTasks.Enqueue(finalizeApplyTask);
                    // Once any task needs the wait, later tasks cannot clear the flag again.
                    if (!needWaitTime)
                    {
                        needWaitTime = task.NeedWaitTime;
                    }
                }
            }

            // Wait for the device ready.
            st.Stop();
            // Waits only for the part not already used up by the apply phase: a required wait of
            // 12000 ms with 4500 ms elapsed sleeps 7500 ms. No sleep happens if the apply phase
            // took longer or no task needs the wait. Thread.Sleep blocks the current thread.
            var waitTime = SettingUtils.CalculateWaitTimeForDeviceReady(sendDataLength, waitMsec);
            if ((st.ElapsedMilliseconds < waitTime) && needWaitTime)
            {
                Thread.Sleep(waitTime - (int)st.ElapsedMilliseconds);
            }
            // The finalize results are not read here; each task's PostFunc reports its device.
            await this.TaskExcecutor.RunTasksInParallel(finalizeTasks, cancelToken, Common.Data.Log.LogCategory.RecoveryOperation);
        }

        /// <summary>
        /// Builds one device's check task, which compares that device's settings with the profile's
        /// setting file.
        /// </summary>
        private SettingTask.SettingCheckTask CreateCheckTask(SettingProfile profile, SettingLogger logger)
        {
            var options = _formatAndPortOptions.ToRetrieveOptions();
            options.SourcePackagePassword = profile.SettingPassword ?? string.Empty;
            options.Logger = logger;
            options.Recorder = new SettingLogger.SessionRecorder();
            options.RetrieveID = profile.UniqueID.ToString();
            // The device's own password is used for the retrieved package, and the profile's
            // setting password for the source package.
            options.RetrievedPackagePassword = profile.DeviceInformation.DevicePassword;
            // The same device is registered with the debugger again if its check leads to an
            // apply.
            SettingDebugger.Instance.RegisterDebuggerForDevice(profile.DeviceInformation);
            var settingCheckTask = new SettingTask.SettingCheckTask(profile.DeviceInformation, profile.SettingFileData, options, progress =>
            {
                var state = progress.State;
                // Trace recording and the event both depend on a SettingRecoveryProcessing
                // subscriber, and only the Started state raises the event.
                if (this.SettingRecoveryProcessing != null)
                {
                    options.Recorder.RecordLine(SettingLogger.LogLevel.Trace, $"State: {state.ToString()}");
                    switch (state)
                    {
                        case SettingTask.CheckProgress.CheckState.Started:
                            this.SettingRecoveryProcessing.Invoke(this, new SettingRecoveryCommandProcessingEventArgs(RecoveryProgress.RecoveryState.Started) { Profile = profile});
                            break;
                    }
                }
            }, options.SourcePackagePassword) ;
            // Error, Canceled and Match end the profile's run here; Unmatch is left for
            // ExecuteImpl to turn into an apply task.
            settingCheckTask.PostFunc = t =>
            {
                if (settingCheckTask.Result.Result == SettingTask.SettingCheckResult.ResultType.Error || settingCheckTask.Result.Result == SettingTask.SettingCheckResult.ResultType.Canceled || settingCheckTask.Result.Result == SettingTask.SettingCheckResult.ResultType.Match)
                {
                    CompleteCheckTask(profile, settingCheckTask.Result);
                }
            };
            return settingCheckTask;
        }

        /// <summary>
        /// With no applyResult it reports a check-only outcome; otherwise it reports the apply or
        /// finalize outcome and adds the check's comparison errors to the log as context.
        /// </summary>
        private void CompleteCheckTask(SettingProfile profile, SettingTask.SettingCheckResult settingCheckResult, ApplyResult applyResult = null)
        {
            // Removes the session object stored under this profile's RetrieveID before anything is
            // logged.
            PhoenixSessionManager.Instance.RemoveSessionObject(settingCheckResult.RequestedOptions.RetrieveID);
            if (applyResult == null)
            {
                settingCheckResult.RequestedOptions.Recorder.RecordLine(settingCheckResult.Result == SettingTask.SettingCheckResult.ResultType.Error ? SettingLogger.LogLevel.Error : SettingLogger.LogLevel.Information, $"Setting check result: {settingCheckResult.Result.ToString()}");
                if (settingCheckResult.Result == SettingTask.SettingCheckResult.ResultType.Error)
                {
                    settingCheckResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "errors:");
                    settingCheckResult.Errors.ForEach(e => settingCheckResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, $"  type: { e.Type.ToString()}, message: { e.Message}"));
                }

                // Wait() blocks on each async write, so the device line is written before the
                // recorder contents that follow it.
                settingCheckResult.RequestedOptions.Logger.WriteLineAsync(SettingLogger.LogLevel.Information, SettingUtils.MakeDeviceProfileString(profile.DeviceInformation)).Wait();
                // The output level is set to Information just before the recorder is written out.
                settingCheckResult.RequestedOptions.Recorder.OutputLevel = SettingLogger.LogLevel.Information;
                settingCheckResult.RequestedOptions.Logger.WriteObjectAsync(settingCheckResult.RequestedOptions.Recorder, SettingLogger.LogLevel.Information, profile.DeviceInformation).Wait();
                RecoveryResult.ResultType result;
                // Match maps to NoChange; any value without a case here is reported as Error, with
                // an error entry added so the event listener sees why.
                switch (settingCheckResult.Result)
                {
                    case SettingTask.SettingCheckResult.ResultType.Match:
                        result = RecoveryResult.ResultType.NoChange;
                        break;
                    case SettingTask.SettingCheckResult.ResultType.Error:
                        result = RecoveryResult.ResultType.Error;
                        break;
                    case SettingTask.SettingCheckResult.ResultType.Canceled:
                        result = RecoveryResult.ResultType.Canceled;
                        break;
                    default:
                        settingCheckResult.Errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, $"Check result is unexpected."));
                        result = RecoveryResult.ResultType.Error;
                        break;
                }
                this.SettingRecoveryProcessed?.Invoke(this, new SettingRecoveryCommandProcessedEventArgs(new RecoveryResult(result, settingCheckResult.Errors)) { Profile = profile});
            }
            else
            {
                applyResult.RequestedOptions.Recorder.RecordLine(settingCheckResult.Result == SettingTask.SettingCheckResult.ResultType.Error ? SettingLogger.LogLevel.Error : SettingLogger.LogLevel.Information, $"Setting check result: {settingCheckResult.Result.ToString()}");
                // The first ten comparison errors are recorded at Warning level; from the eleventh
                // on, a note line is written once and the rest drop to Debug. With 13 errors that
                // gives 10 warnings, one note and 3 debug lines.
                if (settingCheckResult.Errors.Where(error => error.Type == SettingErrorInfo.ErrorType.ComparisonError).Count() > 0)
                {
                    // ComparisonError があった場合 = 設定不一致の場合
                    applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Warning, $"Comparison error count: {settingCheckResult.Errors.Where(error => error.Type == SettingErrorInfo.ErrorType.ComparisonError).Count()}");
                    var i = 0;
                    var logger = SettingLogger.LogLevel.Warning;
                    foreach (var error in settingCheckResult.Errors.Where(error => error.Type == SettingErrorInfo.ErrorType.ComparisonError))
                    {
                        if (i == 10)
                        {
                            applyResult.RequestedOptions.Recorder.RecordLine(logger, $"Comparison error message: You can see more lines in debug log.");
                            logger = SettingLogger.LogLevel.Debug;
                        }
                        applyResult.RequestedOptions.Recorder.RecordLine(logger, $"Comparison error message: {error.Message}");
                        i += 1;
                    }
                    applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Information, "Setting recovery was executed because settings do not match.");
                }
                
                applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Information, $"Recovery result: {applyResult.Result.ToString()}");
                // Errors that are not comparison errors are always recorded at Error level;
                // comparison errors follow the same limit of ten before switching to Debug.
                if (applyResult.Result == ApplyResult.ResultType.Error)
                {
                    applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "errors:");
                    var i = 0;
                    var logger = SettingLogger.LogLevel.Error;
                    foreach (var error in applyResult.Errors)
                    {
                        if (error.Type != SettingErrorInfo.ErrorType.ComparisonError)
                        {
                            applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, $"  type: {error.Type.ToString()}, message: {error.Message}");
                        }
                        else
                        {
                            if (i == 10)
                            {
                                applyResult.RequestedOptions.Recorder.RecordLine(logger, $"Comparison error message: You can see more lines in debug log.");
                                logger = SettingLogger.LogLevel.Debug;
                            }
                            applyResult.RequestedOptions.Recorder.RecordLine(logger, $"  type: {error.Type.ToString()}, message: {error.Message}");
                            i += 1;
                        }
                    }
                    // The hint about unsupported items is added only when at least one comparison
                    // error came back from the apply.
                    if (i > 0)
                    {
                        applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "If you get errors, please check if the item (value/format/range) in the setting file is supported by the target device.");
                    }
                }

                applyResult.RequestedOptions.Logger.WriteLineAsync(SettingLogger.LogLevel.Information, SettingUtils.MakeDeviceProfileString(profile.DeviceInformation)).Wait();
                applyResult.RequestedOptions.Recorder.OutputLevel = SettingLogger.LogLevel.Information;
                applyResult.RequestedOptions.Logger.WriteObjectAsync(applyResult.RequestedOptions.Recorder, SettingLogger.LogLevel.Information, profile.DeviceInformation).Wait();

                RecoveryResult.ResultType result;
                // Only Done counts as Modified; Canceled stays Canceled, and every other apply
                // result maps to Error.
                switch (applyResult.Result)
                {
                    case ApplyResult.ResultType.Done:
                        result = RecoveryResult.ResultType.Modified;
                        break;
                    case ApplyResult.ResultType.Canceled:
                        result = RecoveryResult.ResultType.Canceled;
                        break;
                    default:
                        result = RecoveryResult.ResultType.Error;
                        break;
                }
                this.SettingRecoveryProcessed?.Invoke(this, new SettingRecoveryCommandProcessedEventArgs( new RecoveryResult(result, applyResult.Errors)) { Profile = profile});
            }
        }

        /// <inheritdoc/>
        protected override Task<object> CreateExecutionTask(SettingProfile profile, SettingLogger logger, CancellationToken cancelToken)
        {
            // Returns an already finished task holding null; the recovery work is driven through
            // Execute instead.
            return Task.FromResult<object>(default);
        }

        /// <inheritdoc/>
        protected override void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> item)
        {
        }

        /// <summary>SettingRecoveryCommandProcessingEventArgs</summary>
        public class SettingRecoveryCommandProcessingEventArgs : SettingCommandEventArgs
        {
             /// <summary>State linking to the device</summary>
            public RecoveryProgress.RecoveryState State => (RecoveryProgress.RecoveryState)this.CommandState;
            /// <summary>SettingRecoveryCommandProcessingEventArgs constructor.</summary>
            public SettingRecoveryCommandProcessingEventArgs(object state) : base(state) { }
        }

        /// <summary>RecorveryProgress.</summary>
        public class RecoveryProgress
        {
            /// <summary>
            /// Of these states, only Started is raised by the check progress callback in this
            /// class.
            /// </summary>
            public enum RecoveryState
            {
                /// <summary>Started</summary>
                Started,
                /// <summary>Checking</summary>
                Checking,
                /// <summary>Applying</summary>
                Applying,
                /// <summary>Finished</summary>
                Finished
            }
            /// <summary>RecoveryProgress</summary>
            public RecoveryProgress(RecoveryState state)
            {
                this.State = state;
            }

            /// <summary>Recovery.State linking to the device</summary>
            public RecoveryState State { get; }
        }

        /// <summary>SettingRecoveryCommandProcessedEventArgs</summary>
        public class SettingRecoveryCommandProcessedEventArgs : SettingCommandEventArgs
        {
            /// <summary>Detail of RecoveryResult.</summary>
            public RecoveryResult Detail => this.CommandState as RecoveryResult;
            /// <summary>SettingRecoveryCommandProcessedEventArgs constructor.</summary>
            public SettingRecoveryCommandProcessedEventArgs(object state) : base(state) { }
        }

        /// <summary>RecoveryResult.</summary>
        public class RecoveryResult
        {
            /// <summary>ResultType.</summary>
            public enum ResultType
            {
                /// <summary>The setting is no change.</summary>
                NoChange,
                /// <summary>The setting is modified.</summary>
                Modified,
                /// <summary>There is an error while recovering the setting.</summary>
                Error,
                /// <summary>Recovery is canceled by framework.</summary>
                Canceled,
            }

            /// <summary>RecoveryResult constructor.</summary>
            public RecoveryResult(ResultType result, List<SettingErrorInfo> errors)
            {
                this.Result = result;
                this.Errors = errors;
            }

            /// <summary>Result.</summary>
            public ResultType Result { get; }
            /// <summary>Errors.</summary>
            public List<SettingErrorInfo> Errors { get; }
        }
    }
}
