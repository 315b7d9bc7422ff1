/*
 * FilteringList for device rows; the property-name provider is optional, and without it every
 * public property is searched.
 */
using System;
using System.Collections.Generic;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.Models.Filtering
{
    public class DeviceFilterList : FilteringList<DeviceDataVm>
    {
        public DeviceFilterList(IEnumerable<DeviceDataVm> originalList, Func<List<string>> getAvailableProperties = null) : base(originalList, getAvailableProperties)
        {
        }
    }
}
