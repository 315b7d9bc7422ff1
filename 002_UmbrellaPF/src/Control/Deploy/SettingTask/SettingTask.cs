/*
 * Serves as the base for one piece of setting work against one device, run by
 * ParallelTaskExecutor. The first ShouldBeDelayedAsync call checks whether the device can be
 * reached and, if it cannot, marks the task delayed. When the task is later started, a delayed
 * task first refreshes the device, then runs the subclass's work, then calls PostFunc with the
 * finished inner task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    public abstract class SettingTask
    {
        private bool _isDelayChecked;
        private bool _isDelayed;

        public Action<Task> PostFunc { get; set; }
        protected DeviceProfile TargetDevice { get; set; }
        protected SettingTask(DeviceProfile device)
        {
            TargetDevice = device;
        }

        public Task CreateAwaitableTaskAsync(CancellationToken token)
        {
            return Task.Run(async () =>
            {
                if (_isDelayed) { await ResolveDelayCauseAsync().ConfigureAwait(false); }
                // ContinueWith runs PostFunc whether the work succeeded, faulted or was cancelled.
                // The outer task then completes when PostFunc does, and a fault in the work is
                // visible only through the task passed to PostFunc.
                await CreateAwaitableTaskImplementationAsync(token)
                    .ContinueWith((t) => PostFunc?.Invoke(t), TaskScheduler.Default)
                    .ConfigureAwait(false);
            });
        }

        protected abstract Task CreateAwaitableTaskImplementationAsync(CancellationToken token);

        public virtual async Task<bool> ShouldBeDelayedAsync()
        {
            // Only the first call checks connectivity, and every later call returns false. This is
            // what keeps a task from being requeued more than once.
            if (_isDelayChecked) { return false; }

            _isDelayChecked = true;
            var isConnectable = await SettingUtils.CheckDeviceConnectivity(TargetDevice);
            _isDelayed = !isConnectable;

            return _isDelayed;
        }

        protected virtual async Task ResolveDelayCauseAsync()
        {
            // Refreshes the device profile before the delayed work runs; subclasses may override
            // this.
            await TargetDevice.UpdateAsync().ConfigureAwait(false);
        }

        protected async Task WriteDebugLogAsync(SettingLogger.LogLevel level, string log)
        {
            await SettingDebugger.Instance[TargetDevice].WriteLineAsync(level, log).ConfigureAwait(false);
        }
    }
}
