using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionOperationMode
    /// </summary>
    /// <seealso cref="ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionOperationMode : ConfigurationSectionBase
    {
        /// <summary>
        ///     Gets or sets a value indicating whether [advanced mode enable].
        /// </summary>
        /// <value><c>true</c> if [advanced mode enable]; otherwise, <c>false</c>.</value>
        [SectionKey("advanced_mode.enable")]
        public bool AdvancedModeEnable { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [crypt PJL].
        /// </summary>
        /// <value><c>true</c> if [crypt PJL]; otherwise, <c>false</c>.</value>
        [SectionKey("crypt_pjl")]
        public bool CryptPjl { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [custom UI].
        /// </summary>
        /// <value><c>true</c> if [custom UI]; otherwise, <c>false</c>.</value>
        [SectionKey("custom_ui")]
        public bool CustomUi { get; set; }
    }
}
