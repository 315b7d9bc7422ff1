using System;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionAzureConnect
    /// </summary>
    /// <seealso cref="ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionAzureConnect : ConfigurationSectionBase
    {
        /// <summary>
        ///     Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [SectionKey("mode", true)]
        [JsonProperty(PropertyName = "mode")]
        public ModeFilter Mode { get; set; }

        /// <summary>Whether this PC is the master of the Azure connection (used by 014).</summary>
        public bool IsAzureMasterMode() => Mode == ModeFilter.Master;
    }
}
