/*
 * Adapts SettingRetrieveCommander's events into an IObservable stream of SettingState. The
 * constructor creates the commander and subscribes to its two events. Each progress event becomes
 * a state with the converted UI state and profile, and each completion event becomes a Finished
 * state with the result type and detail. ExecuteAsync forwards the profiles, log path and token,
 * and subscribers receive states on whatever thread raises the event.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    public class SettingRetrieveCommanderWrapper : ISettingRetrieveCommanderWrapper, IDisposable
    {
        public IObservable<SettingState> Observable => subject;
        private SettingRetrieveCommander commander;

        /// <summary>
        /// Passes straight through to the commander; no value is stored here.
        /// </summary>
        public int ParallelExecutionCounts { get => commander.ParallelExecutionCounts; set => commander.ParallelExecutionCounts = value; }

        private Subject<SettingState> subject { get; } = new Subject<SettingState>();

        public SettingRetrieveCommanderWrapper()
        {
            commander = new SettingRetrieveCommander(null);
            commander.RetrieveProcessing += Commander_CommandProcessing;
            commander.RetrieveProcessed += Commander_CommandProcessed;
        }

        void Commander_CommandProcessing(object sender, SettingRetrieveCommander.SettingRetrieveCommandProcessingEventArgs e)
        {
            subject.OnNext(new SettingState() { UIState = UIStateConverter.ToUIState(e.State), SettingProfile = e.Profile });
        }

        void Commander_CommandProcessed(object sender, SettingRetrieveCommander.SettingRetrieveCommandProcessedEventArgs e)
        {
            subject.OnNext(new SettingState() { UIState = UIState.Finished, ResultType = e.Detail.Result.ToResultType(), SettingProfile = e.Profile, CommandState = e.Detail});
        }

        public Task ExecuteAsync(List<SettingRetrieveProfile> profiles, string logFilePath, CancellationToken cancelToken)
        {
            return commander.Execute(profiles, cancelToken, logFilePath);
        }

        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// リソースの解放
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the subject is released; an event raised after disposal would call OnNext on a
            // disposed subject, which throws, so dispose once execution has finished.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // マネージドリソースの解放
                    subject.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
