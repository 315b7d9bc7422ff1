/*
 * Configuration section with one boolean, bound to get_force_activated_functions both as a section
 * key and as its JSON name; it defaults to false.
 */
using System;
using Newtonsoft.Json;
using Umbrella.Common.Data.ConfigurationControl.ConfigConstants;
using Umbrella.Common.Util;
using log4net;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [Serializable]
    public class ConfigurationSectionActivateSolutions : ConfigurationSectionBase
    {
        [SectionKey("get_force_activated_functions", true)]
        [JsonProperty("get_force_activated_functions")]
        public bool GetForceActivatedFunctions { get; set; }
    }
}
