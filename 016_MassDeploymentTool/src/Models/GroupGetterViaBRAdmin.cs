/*
 * Builds the group list from devices fetched through PlatformAccess. The list starts with an
 * all-devices group, followed by one group per saved smart filter and one per saved static group.
 * Every group is built from the same list of devices valid for this tool.
 */
using MassDeploymentTool.Properties;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.PF.Control.Deploy.Extensions;

namespace MassDeploymentTool.Models
{
    public class GroupGetterViaBRAdmin : IGroupGetter, IDisposable
    {
        public ReactiveCollection<Group> GroupList { get; } = new ReactiveCollection<Group>();

        public async Task UpdateAsync(Action OnCompleted, CancellationToken? token = null)
        {
            // Clears the list and the reused all-devices group first. A null fetch result
            // therefore leaves both empty, and the method returns without calling OnCompleted.
            GroupList.Clear();
            allDevicesOfDatabaseGroup.DeviceDatas.Clear();

            // The cast picks the overload that takes a list of strings.
            var deviceData = await PlatformAccess.Instance.GetDeviceAsync((System.Collections.Generic.List<string>)null).ConfigureAwait(true);
            if (deviceData == null)
            {
                return;
            }
            var devs = deviceData.Where(dev => dev.IsValidForMdt()).ToList();
            devs.ForEach(d => allDevicesOfDatabaseGroup.DeviceDatas.Add(d));

            GroupList.Add(allDevicesOfDatabaseGroup);

            var configurationControl = ApplicationService.Instance.ConfigurationControl;
            configurationControl.SectionSmartFilter.ForEach(f => GroupList.Add(new Group(f, devs)));
            configurationControl.SectionStaticGroup.ForEach(g => GroupList.Add(new Group(g, devs)));

            // The callback is checked only after the list is built, so a null OnCompleted throws
            // with GroupList already filled.
            if (OnCompleted == null)
            {
                throw new ArgumentNullException("OnCompleted");
            }
            OnCompleted();

        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    GroupList.Dispose();
                    allDevicesOfDatabaseGroup.Dispose();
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
        /// <summary>
        /// Created once per getter and refilled on each update rather than replaced.
        /// </summary>
        private Group allDevicesOfDatabaseGroup = new Group()
        {
            GroupName = Resources.ADD_DEVICE_DATABASE_ALL,
            Category = Group.CategoryType.All,
        };
    }
}
