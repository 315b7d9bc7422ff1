using System;
using System.Collections.Concurrent;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Keeps the web API sessions of a run by task id, so that the steps of one task (retrieve,
    /// apply, status, verify) share a session. A PhoenixSessionManagerMaintainer marks a run: when
    /// it ends, the sessions left are released.
    /// </summary>
    public class PhoenixSessionManager
    {
        public static PhoenixSessionManager Instance { get; } = new PhoenixSessionManager();

        private readonly ConcurrentDictionary<string, IBrSessionControl> _sessions = new ConcurrentDictionary<string, IBrSessionControl>();

        public IBrSessionControl GetSessionObject(string taskId)
        {
            return taskId != null && _sessions.TryGetValue(taskId, out var session) ? session : null;
        }

        public void AddSessionObject(string taskId, IBrSessionControl session)
        {
            if (taskId != null)
            {
                _sessions[taskId] = session;
            }
        }

        public void RemoveSessionObject(string taskId)
        {
            if (taskId != null && _sessions.TryRemove(taskId, out var session))
            {
                (session as IDisposable)?.Dispose();
            }
        }

        private void Clear()
        {
            foreach (var taskId in _sessions.Keys)
            {
                RemoveSessionObject(taskId);
            }
        }

        /// <summary>
        /// Scope of one run; disposing it releases the sessions the run left behind.
        /// </summary>
        public class PhoenixSessionManagerMaintainer : IDisposable
        {
            public SettingCommunicationMode Mode { get; }

            public PhoenixSessionManagerMaintainer(SettingCommunicationMode mode)
            {
                Mode = mode;
            }

            public void Dispose()
            {
                Instance.Clear();
            }
        }
    }
}
