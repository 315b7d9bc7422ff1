/*
 * Fills a single search-result group with devices found by network discovery. UpdateAsync empties
 * the group, starts a discovery through DiscoveryDevices and subscribes to it. Devices are added
 * as they arrive, and the caller's callback runs when discovery completes or fails.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Device;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.Control.Deploy.Extensions;

namespace MassDeploymentTool.Models
{
    public class GroupGetterForSearch : IGroupGetter, IDisposable
    {
        public ReactiveCollection<Group> GroupList { get; } = new ReactiveCollection<Group>();

        /// <summary>
        /// This one group object is kept for the life of the getter and is the only entry in
        /// GroupList.
        /// </summary>
        Group SearchResultGroup = new Group() { Category = Group.CategoryType.SearchResult };

        public GroupGetterForSearch()
        {
            GroupList.Add(SearchResultGroup);
        }

        /// <summary>
        /// The awaited task ends once the subscription is set up, not when discovery ends, so
        /// callers must rely on OnCompleted. A null token becomes CancellationToken.None, which
        /// cannot cancel the search.
        /// </summary>
        public async Task UpdateAsync(Action OnCompleted, CancellationToken? token = null)
        {
            try
            {
                await Task.Run(() =>
                {
                    SearchResultGroup.DeviceDatas.Clear();
                    // A discovery error also ends in OnCompleted, so the callback cannot tell
                    // failure from normal completion.
                    new DiscoveryDevices().Search(token.GetValueOrDefault()).Subscribe(deviceData =>
                    {
                        if (deviceData.IsValidForMdt())
                        {
                            SearchResultGroup.DeviceDatas.Add(deviceData);
                        }
                    }, ex => OnCompleted?.Invoke(), () => OnCompleted?.Invoke());
                }).ConfigureAwait(true);
            }
            catch
            {
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes the group list and the search-result group, once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    GroupList.Dispose();
                    SearchResultGroup.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    internal class DiscoveryDevices : IDiscoveryDevices
    {
        /// <summary>
        /// A ReplaySubject is returned before discovery runs, so a subscriber that attaches late
        /// still receives every device found so far.
        /// </summary>
        public IObservable<DeviceData> Search(CancellationToken cancelToken)
        {
            var subject = new ReplaySubject<DeviceData>();

            Task.Run(async () =>
            {
                try
                {
                    var c = new Discovery();
                    await c.DiscoverDeviceAsync(deviceData =>
                    {
                        if (deviceData.IsValidForMdt())
                        {
                            subject.OnNext(deviceData);
                        }
                    }, ApplicationService.Instance.ConfigurationControl, cancelToken).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    subject.OnError(ex);
                    return;
                }

                // Completion is signalled only after discovery finishes; if discovery throws, the
                // observable reports the error instead.
                subject.OnCompleted();
            });
            return subject;
        }
    }
}
