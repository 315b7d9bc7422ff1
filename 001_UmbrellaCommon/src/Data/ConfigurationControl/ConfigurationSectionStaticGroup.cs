using System;
using System.Collections.Generic;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     One [StaticGroup] section: a named group and the devices in it.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionStaticGroup : ConfigurationSectionBase
    {
        [SectionKey(ConfigConstantsStaticGroup.Id, true)]
        [ValidationLength(0, 255)]
        public string Id { get; set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        [SectionKey(ConfigConstantsStaticGroup.GroupName, true)]
        [ValidationLength(0, 255)]
        public string GroupName { get; set; } = string.Empty;

        [SectionKey(ConfigConstantsStaticGroup.DeviceId)]
        public List<string> DeviceId { get; set; } = new List<string>();

        /// <summary>The Id of the group one level up (sub-groups only).</summary>
        [SectionKey(ConfigConstantsStaticGroup.ParentGroupId)]
        [ValidationLength(0, 255)]
        public string ParentGroupId { get; set; } = string.Empty;

        /// <summary>Whether the group's node is expanded in 014's group tree, "yes" or "no".</summary>
        [SectionKey("show_menu")]
        public string ShowMenu { get; set; } = "no";
    }
}
