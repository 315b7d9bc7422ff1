/*
 * Holds one client's uploaded configuration sections and its version, and turns them into a
 * ConfigurationControl. ToConfigurationControl starts from a newly constructed configuration and
 * puts in each section only when the matching property is non-null, so a null section leaves
 * whatever the new configuration already holds.
 */
using Umbrella.Common.Data.ConfigurationControl;
using System.Collections.Generic;


namespace Umbrella.Common.Data.Azure
{
    public class ClientSetting
    {
        public ConfigurationSectionPreferences SectionPreference { get; set; }

        public ConfigurationSectionDeviceTarget SectionDeviceTarget { get; set; }

        public ConfigurationSectionSNMP SectionSnmp { get; set; }

        public ConfigurationSectionProxy SectionProxy { get; set; }

        public List<ConfigurationSchedule> SectionDeviceTargetSchedule { get; set; }

        /// <summary>The product version of the client that uploaded these settings.</summary>
        public string ClientVersion { get; set; }

        /// <summary>A configuration holding these sections (the others at their defaults), for editing.</summary>
        public ConfigurationControl.ConfigurationControl ToConfigurationControl()
        {
            var config = new ConfigurationControl.ConfigurationControl();
            // The singular SectionPreference property here fills the configuration's plural
            // SectionPreferences.
            config.SectionPreferences = SectionPreference ?? config.SectionPreferences;
            config.SectionDeviceTarget = SectionDeviceTarget ?? config.SectionDeviceTarget;
            config.SectionSnmp = SectionSnmp ?? config.SectionSnmp;
            config.SectionProxy = SectionProxy ?? config.SectionProxy;
            // A null schedule list keeps the configuration's own list rather than clearing it.
            config.SectionDeviceTargetSchedule = SectionDeviceTargetSchedule ?? config.SectionDeviceTargetSchedule;
            return config;
        }
    }
}
