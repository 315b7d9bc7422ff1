using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Represent miscellaneous configuration section.
    /// </summary>
    /// <seealso cref="Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionEtc : ConfigurationSectionBase
    {
    }
}
