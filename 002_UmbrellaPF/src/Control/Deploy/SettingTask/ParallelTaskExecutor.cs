/*
 * Runs a queue of SettingTask objects with a bounded number running at once, and returns them in
 * the order they finish. Each pass fills free slots from the queue. A task that asks to be delayed
 * goes to the back of the queue; because a task asks this at most once, it starts on its next
 * turn. The loop then blocks until any running task completes, removes it and records it. It ends
 * when the queue is empty and nothing is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    public class ParallelTaskExecutor
    {
        public static readonly int PARALLEL_EXECUTION_COUNTS_MAX = 20;
        /// <summary>
        /// Max and default are both 20, so the limit never rises above 20.
        /// </summary>
        public static readonly int PARALLEL_EXECUTION_COUNTS_DEFAULT = 20;
        private int _parallelExecutionCounts = PARALLEL_EXECUTION_COUNTS_DEFAULT;
        public int ParallelExecutionCounts
        {
            get
            {
                // Each read recomputes the limit from the configured ConnectionMax, capped at 20
                // and written back to the field. For example, 8 gives 8, 50 gives 20, and 0 or a
                // negative value gives 20.
                _parallelExecutionCounts = Math.Min(
                    DeviceSearchSettings.Config.SectionPreferences.ConnectionMax,
                    PARALLEL_EXECUTION_COUNTS_MAX
                );
                if (_parallelExecutionCounts <= 0) { return PARALLEL_EXECUTION_COUNTS_DEFAULT; }
                return _parallelExecutionCounts;
            }
            set
            {
                // Values above 20 throw ArgumentException.
                if (value > PARALLEL_EXECUTION_COUNTS_MAX)
                {
                    throw new ArgumentException();
                }
                _parallelExecutionCounts = value;
            }
        }

        public async Task<List<TS>> RunTasksInParallel<TS>(
            Queue<TS> queue,
            CancellationToken token,
            LogCategory logCategory = LogCategory.Deploy)
            where TS : SettingTask
        {
            Logger.Debug(logCategory, $"[Session Information] ParallelExecutionCounts = {ParallelExecutionCounts}");

            var results = new List<TS>();
            var _processing = new List<Tuple<TS, Task>>();
            while (queue.Count > 0 || _processing.Count > 0)
            {
                if (queue.Count > 0)
                {
                    var current = _processing.Count;
                    // Fills up to the limit. For example, with a limit of 20 and 18 running, two
                    // more start. A requeued delayed task does not count toward the limit. The
                    // loop breaks once the queue is empty.
                    while (current < ParallelExecutionCounts)
                    {
                        var task = queue.Dequeue();
                        // A task whose device fails its first connectivity check goes to the back
                        // of the queue. On its next turn the check returns false, so it starts and
                        // refreshes the device before doing its work.
                        if (await task.ShouldBeDelayedAsync())
                        {
                            queue.Enqueue(task);
                            continue;
                        }

                        var awaitableTask = task.CreateAwaitableTaskAsync(token);
                        _processing.Add(new Tuple<TS, Task>(task, awaitableTask));
                        if (queue.Count == 0) { break; }
                        current++;
                    }
                }

                if (_processing.Count > 0)
                {
                    // Task.WaitAny blocks this thread and returns the index of one finished task.
                    // The array is built from _processing in the same order, so the index matches
                    // its entry. Faulted and cancelled tasks count as finished too.
                    var completedTaskIndex = Task.WaitAny(_processing.Select(e => e.Item2).ToArray());
                    if (completedTaskIndex >= 0)
                    {
                        var completedTask = _processing[completedTaskIndex];
                        _processing.Remove(completedTask);
                        results.Add(completedTask.Item1); // Add Completed task to Results
                    }
                }
                else
                {
                    // Sleeps 100 ms before looping again when nothing is running.
                    Task.Delay(100).Wait();
                }
            }
            // Results are in completion order, not queue order.
            return results;
        }
    }
}
