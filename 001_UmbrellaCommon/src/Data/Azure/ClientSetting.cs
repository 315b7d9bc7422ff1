using Umbrella.Common.Data.ConfigurationControl;
using System.Collections.Generic;


namespace Umbrella.Common.Data.Azure
{
    /// <summary>
    /// Every section defaults to null unless a caller sets it.
    /// </summary>
    public class ClientSetting
    {
        public ConfigurationSectionPreferences SectionPreference { get; set; }

        public ConfigurationSectionDeviceTarget SectionDeviceTarget { get; set; }

        public ConfigurationSectionSNMP SectionSnmp { get; set; }

        public ConfigurationSectionProxy SectionProxy { get; set; }

        /// <summary>
        /// Stays null until assigned, because no empty list is created here.
        /// </summary>
        public List<ConfigurationSchedule> SectionDeviceTargetSchedule { get; set; }

        public string ClientVersion { get; set; }
    }
}
