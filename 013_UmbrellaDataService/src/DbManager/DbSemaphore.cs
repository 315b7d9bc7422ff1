/*
 * Holds one named, system-wide semaphore with a count of one, so every process using this name
 * takes turns on the database. The access rule lets every account open it, and if the semaphore
 * already exists, the existing one is opened. The static initializer of Instance is what assigns
 * _sem before any static method reaches it.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Umbrella.DataService.DbManager
{
    public class DbSemaphore
    {
        private static Semaphore _sem;

        private DbSemaphore()
        {
            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var semaphoreSecurity = new SemaphoreSecurity();
            semaphoreSecurity.AddAccessRule
            (
                new SemaphoreAccessRule(securityIdentifier, SemaphoreRights.FullControl, AccessControlType.Allow)
            );

            _sem = new Semaphore(1, 1, @"Global\BraleNixPro4.Db", out _, semaphoreSecurity);
        }

        public static DbSemaphore Instance { get; } = new DbSemaphore();

        public static void WaitOne()
        {
            _sem.WaitOne();
        }

        public static void Release()
        {
            _sem.Release();
        }

        public void Wait()
        {
            _sem.WaitOne();
        }

        /// <summary>
        /// With false it waits at most 100 ms and returns whether the lock was taken; with true it
        /// blocks until the lock is taken and returns true.
        /// </summary>
        public bool TryWait(bool tryWait)
        {
            if (tryWait == false)
            {
                return _sem.WaitOne(new System.TimeSpan(0, 0, 0, 0, 100));
            }
            else
            {
                return _sem.WaitOne();
            }
        }

        public bool WaitTime(System.TimeSpan waitTime)
        {
            return _sem.WaitOne(waitTime);
        }
    }
}
