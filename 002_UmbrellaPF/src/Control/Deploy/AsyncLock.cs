/*
 * Provides a mutual-exclusion lock that works with await. LockAsync waits on a single-slot
 * semaphore and yields a shared releaser whose Dispose frees the slot, so disposing the result,
 * for example in a using block, ends the critical section.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Class for adapt using with await.
/// </summary>
namespace Umbrella.PF.Control.Deploy
{
    public sealed class AsyncLock
    {
        private readonly Task<IDisposable> _rel;

        private readonly SemaphoreSlim _sem = new SemaphoreSlim(1, 1);

        public AsyncLock()
        {
            _rel = Task.FromResult((IDisposable)new Releaser(this));
        }

        public Task<IDisposable> LockAsync()
        {
            var wait = _sem.WaitAsync();
            // When the wait has already finished, the cached completed task is returned with no
            // new allocation; otherwise a continuation that runs synchronously on completion hands
            // back the same releaser.
            return (wait.IsCompleted ? _rel :
                wait.ContinueWith((_, state) => (IDisposable)state,
                    _rel.Result, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default));
        }

        private sealed class Releaser : IDisposable
        {
            private readonly AsyncLock _toRelease;

            internal Releaser(AsyncLock toRelease)
            {
                _toRelease = toRelease;
            }

            public void Dispose()
            {
                _toRelease._sem.Release();
            }
        }
    }
}
