using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Base of the batch runners: one execution task per profile, at most
    /// ParallelTaskExecutor.PARALLEL_EXECUTION_COUNTS_MAX at a time, each completed in the order it ends.
    /// </summary>
    public abstract class SettingCommander
    {
        /// <summary>
        /// New commanders use the session-manager mode unless told otherwise.
        /// </summary>
        public SettingCommunicationMode CommunicationMode { get; set; } = SettingCommunicationMode.PhoenixSessionManagerMode;

        /// <summary>Runs a commander's check, apply and finalize tasks, several devices at a time.</summary>
        protected SettingTask.ParallelTaskExecutor TaskExcecutor { get; } = new SettingTask.ParallelTaskExecutor();

        /// <summary>How many devices its executor runs at once (the mass deployment tool sets it).</summary>
        public int ParallelExecutionCounts { get => TaskExcecutor.ParallelExecutionCounts; set => TaskExcecutor.ParallelExecutionCounts = value; }

        protected abstract Task<object> CreateExecutionTask(SettingProfile profile, SettingLogger logger, CancellationToken cancelToken);

        protected abstract void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> item);

        protected async Task ExecuteAsTasks(List<SettingProfile> profiles, CancellationToken cancelToken, string logFilePath)
        {
            var logger = CreateLogger(logFilePath);
            var waiting = new Queue<SettingProfile>(profiles);
            var running = new List<Tuple<SettingProfile, Task<object>>>();
            // An empty profile list skips the loop and returns at once.
            while (waiting.Count > 0 || running.Count > 0)
            {
                // Queued profiles are started until the running count reaches the cap, so with 10
                // profiles and a cap of 4, six wait.
                while (waiting.Count > 0 && running.Count < SettingTask.ParallelTaskExecutor.PARALLEL_EXECUTION_COUNTS_MAX)
                {
                    var profile = waiting.Dequeue();
                    // Task.Run unwraps the returned Task<object>. The stored task therefore ends
                    // when the execution ends, not when it is merely created.
                    running.Add(Tuple.Create(profile, Task.Run(() => CreateExecutionTask(profile, logger, cancelToken))));
                }
                // A faulted or canceled task also wins here. Its exception is not thrown by this
                // loop and is handed to CompleteExecutionTask inside the task.
                var done = await Task.WhenAny(running.Select(e => (Task)e.Item2)).ConfigureAwait(false);
                // The match is by task reference, so duplicate profiles each keep their own entry.
                var item = running.First(e => e.Item2 == done);
                running.Remove(item);
                // Completion runs before the next profile starts, in the order tasks end rather
                // than the order of the list.
                CompleteExecutionTask(item);
            }
        }

        private static SettingLogger CreateLogger(string logFilePath)
        {
            // With no path, the shared logger is used.
            if (string.IsNullOrEmpty(logFilePath))
            {
                return SettingLogger.Instance;
            }
            // The log file's folder is created before the logger writes to it.
            var dir = new FileInfo(logFilePath).Directory;
            if (dir != null && !dir.Exists)
            {
                dir.Create();
            }
            return SettingLogger.CreatePartialLogger(new SettingLogger.LogOption(LogCategory.Deploy)
            {
                Output = new SettingLogger.LogOutput(LogCategory.Deploy) { Target = SettingLogger.OutputTarget.FILE },
            });
        }
    }
}
