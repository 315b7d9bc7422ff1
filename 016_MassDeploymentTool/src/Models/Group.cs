/*
 * A named set of devices shown in the group list, tagged with the kind of group it came from. One
 * constructor fills it from a saved static group by matching device IDs. The other fills it from a
 * saved smart filter by running that filter over the given devices. The parameterless constructor
 * leaves it empty for callers to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.SmartFilter;


namespace MassDeploymentTool.Models
{
    public class Group : IDisposable
    {
        public enum CategoryType { SearchResult, All, Smart, Normal }

        public CategoryType Category { get; set; } = CategoryType.Normal;
        public string GroupName { get; set; }
        public ReactiveCollection<DeviceData> DeviceDatas { get; } = new ReactiveCollection<DeviceData>();

        public Group() { }

        public Group(ConfigurationSectionStaticGroup csStaticGroup, List<DeviceData> allDeviceDatas)
        {
            if (csStaticGroup == null)
            {
                throw new ArgumentNullException(nameof(csStaticGroup));
            }

            Category = CategoryType.Normal;
            GroupName = csStaticGroup.GroupName;
            // The inner join on MachineId keeps the order of allDeviceDatas. IDs with no matching
            // device are dropped, and an ID listed twice adds its device twice.
            allDeviceDatas.Join(csStaticGroup.DeviceId, deviceData => deviceData.MachineId, id => id, (deviceData, id) => deviceData)
                .ToList().ForEach(d => DeviceDatas.Add(d));
        }

        public Group(ConfigurationSectionSmartFilter csSmartFilter, List<DeviceData> allDeviceDatas)
        {
            if (csSmartFilter == null)
            {
                throw new ArgumentNullException(nameof(csSmartFilter));
            }

            Category = CategoryType.Smart;
            GroupName = csSmartFilter.GroupName;
            SmartFilter.DoSmartFilter(csSmartFilter, allDeviceDatas, true)
                .ToList().ForEach(d => DeviceDatas.Add(d));
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes only the DeviceDatas collection, and only on the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DeviceDatas.Dispose();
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
}
