/*
 * Wraps a ReaderWriterLockSlim so callers can hold a read or write lock inside a using block. Read
 * and Write enter the lock and return a Lock struct whose Dispose exits it. A thread that already
 * holds a suitable lock gets a shared no-op handle instead, so only the outermost scope releases
 * the lock.
 */
using System;
using System.Threading;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Bralenix.Models;

public class ReaderWriterLockSlimWrapper
{
    private readonly ReaderWriterLockSlim _lockSlim = new();

    public IDisposable Read()
    {
        // The lock is created with the default no-recursion policy, so entering it again on the
        // same thread would throw; a read inside an existing read or write scope gets the no-op
        // handle instead.
        if (_lockSlim.IsReadLockHeld || _lockSlim.IsWriteLockHeld) return Disposable.Empty;
        _lockSlim.EnterReadLock();
        return new Lock(_lockSlim, false);
    }

    public IDisposable Write()
    {
        if (_lockSlim.IsWriteLockHeld) return Disposable.Empty;
        // Read-to-write upgrade is not attempted: the call logs the error and returns the no-op
        // handle, and the caller runs without the write lock.
        if (_lockSlim.IsReadLockHeld)
        {
            Logger.Error(LogCategory.BradminUIInformation, "Cannot enter the write lock state in the read mode");
            return Disposable.Empty;
        }

        _lockSlim.EnterWriteLock();
        return new Lock(_lockSlim, true);
    }

    private readonly struct Lock : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock;
        private readonly bool _isWrite;
        
        public Lock(ReaderWriterLockSlim rwls, bool isWrite)
        {
            _lock = rwls;
            _isWrite = isWrite;
        }

        public void Dispose()
        {
            if(_isWrite)
            {
                if(_lock.IsWriteLockHeld) _lock.ExitWriteLock();
            }
            else
            {
                if(_lock.IsReadLockHeld) _lock.ExitReadLock();
            }
        }
    }
    
    private class Disposable : IDisposable
    {
        public static readonly Disposable Empty = new Disposable();
        
        public void Dispose()
        {
        }
    }
}
