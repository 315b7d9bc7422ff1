using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Represent Installation configuration section.
    /// </summary>
    /// <seealso cref="Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionInstallation : ConfigurationSectionBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether [no GUI].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [no GUI]; otherwise, <c>false</c>.
        /// </value>
        [SectionKey("nogui", true)]
        public bool NoGui { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show eula].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show eula]; otherwise, <c>false</c>.
        /// </value>
        [SectionKey("show_eula")]
        public bool ShowEula { get; set; } = true;
        /// <summary>
        /// Gets the install folder.
        /// </summary>
        /// <value>
        /// The install folder.
        /// </value>
        [SectionKey("install_folder", true)]
        [ValidationLength(0, 200)]
        public string InstallFolder { get; private set; } = string.Empty;
        /// <summary>
        /// Gets the data folder.
        /// </summary>
        /// <value>
        /// The data folder.
        /// </value>
        [SectionKey("data_folder", true)]
        [ValidationLength(0, 200)]
        public string DataFolder { get; private set; } = string.Empty;
        /// <summary>
        /// Gets the usb location.
        /// </summary>
        /// <value>
        /// The usb location.
        /// </value>
        [SectionKey("usb.location", true)]
        [ValidationLength(0, 255)]
        public string UsbLocation { get; private set; } = string.Empty;
        /// <summary>
        /// Gets the usb contact.
        /// </summary>
        /// <value>
        /// The usb contact.
        /// </value>
        [SectionKey("usb.contact", true)]
        [ValidationLength(0, 255)]
        public string UsbContact { get; private set; } = string.Empty;
        /// <summary>
        /// Gets or sets a value indicating whether [discover device].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [discover device]; otherwise, <c>false</c>.
        /// </value>
        [SectionKey("discover_device", true)]
        public bool DiscoverDevice { get; set; } = true;
    }
}
