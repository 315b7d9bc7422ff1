using System;
using System.Threading;

namespace Bralenix.Models
{
    /// <summary>
    /// Guards a list that the UI thread and the service's notices share: many readers at once,
    /// one writer alone. Read() and Write() hand back the lock to release with using.
    /// </summary>
    public class ReadWriteLock
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public IDisposable Read()
        {
            _lock.EnterReadLock();
            return new Releaser(_lock.ExitReadLock);
        }

        public IDisposable Write()
        {
            _lock.EnterWriteLock();
            return new Releaser(_lock.ExitWriteLock);
        }

        public void Write(Action action)
        {
            using (Write())
            {
                action();
            }
        }

        /// <summary>Waits until every reader and writer that holds the lock has let it go.</summary>
        public void LockWriteAndSave()
        {
            using (Write())
            {
            }
        }

        private sealed class Releaser : IDisposable
        {
            private Action _release;
            public Releaser(Action release) => _release = release;
            public void Dispose()
            {
                _release?.Invoke();
                _release = null;
            }
        }
    }
}
