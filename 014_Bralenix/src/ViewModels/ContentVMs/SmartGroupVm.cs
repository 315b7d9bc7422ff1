/*
 * A smart-filter group node: the base group starts with no devices, and the filter setting it came
 * from is kept so it can be read back or replaced.
 */
using Bralenix.Models;
using NLog;
using Reactive.Bindings;
using System.Collections.Generic;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// スマートグループ
    /// </summary>
    public class SmartGroupVm : GroupVm
    {
        private ConfigurationSectionSmartFilter SmartFilter { get; set; }

        public SmartGroupVm(ConfigurationSectionSmartFilter smartFilter, List<string> allDeviceIds, bool isSelected = false) : base(smartFilter.GroupName, new List<string>(), allDeviceIds, smartFilter.Id, isSelected)
        {
            SmartFilter = smartFilter.DeepCopy();
        }

        public ConfigurationSectionSmartFilter GetFilterInfo()
        {
            // Returns the stored instance itself, so changes the caller makes reach this node's
            // filter.
            return SmartFilter;
        }

        public void UpdateFilterInfo(ConfigurationSectionSmartFilter smartFilter)
        {
            SmartFilter = smartFilter.DeepCopy();
            GroupName.Value = SmartFilter.GroupName;
        }
    }
}
