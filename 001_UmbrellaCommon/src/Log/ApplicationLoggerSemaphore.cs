using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Umbrella.Common.Log
{
    /// <summary>
    ///     Uses a system semaphore for single instance of an application (file)
    /// </summary>
    public class ApplicationLoggerSemaphore : IDisposable
    {
        private readonly Semaphore _sem;

        private bool _held;

        /// <summary>
        ///     Only one instance of the semaphore object will be created
        /// </summary>
        public ApplicationLoggerSemaphore(string semaphoreName)
        {
            // create a security SID for everyone (there is no authentication so everyone is a valid user account)
            var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            // create a security semaphore
            var ss = new SemaphoreSecurity();

            // the a security access rule for everyone, allowing full access to the semaphore object
            // if not added, a read error will occur
            ss.AddAccessRule(new SemaphoreAccessRule(sid, SemaphoreRights.FullControl, AccessControlType.Allow));


            // create a semaphore with initial count to one (one person at any given point in time, 
            // and the maxium count to 1
            // named (must be named)
            // a new semaphore
            _sem = new Semaphore(1, 1, semaphoreName, out var _createdNew, ss);
        }

        /// <summary>
        ///     Claim exclusive access
        /// </summary>
        public void Lock()
        {
            // A semaphore has no owner, so if a process exits while holding the claim, the count
            // stays at zero and this waits indefinitely.
            _sem.WaitOne();
            _held = true;
        }

        /// <summary>
        ///     Remove claim of exclusive access
        /// </summary>
        public void Unlock()
        {
            _sem.Release();
            _held = false;
        }


        /// <summary>
        ///     wait until a claim on the system semaphore gets released;
        ///     unconditionally when trywait is set, otherwise for at most 100 ms
        /// </summary>
        public bool TryWait(bool trywait)
        {
            if (trywait)
                return _held = _sem.WaitOne();

            // Returns false after 100 ms without a claim; call Unlock only when this returned
            // true.
            return _held = _sem.WaitOne(new TimeSpan(0, 0, 0, 0, 100), false);
        }

        #region Destructors

        /// <summary>
        ///     Destructor
        /// </summary>
        ~ApplicationLoggerSemaphore()
        {
            // Passing false means the finalizer never releases, so a claim still held when the
            // object is collected without Dispose stays taken for every process.
            Dispose(false);
        }

        /// <summary>
        ///     The basic dispose method tidies up
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Releases only a claim this instance still holds; with a maximum count of one,
            // releasing while the count is already one throws SemaphoreFullException.
            if (disposing && _held)
            {
                _sem.Release();
                _held = false;
            }
        }


        /// <summary>
        ///     Tidy up exclusive access
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
