using System;
using System.Collections.Generic;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionDeviceListProfile
    /// </summary>
    /// <seealso cref="ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionDeviceListProfile : ConfigurationSectionBase
    {
        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="ConfigurationSectionDeviceListProfile" /> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        [SectionKey("active", true)]
        public bool Active { get; set; } = true;

        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [SectionKey("id", true)]
        [ValidationLength(0, 255)]
        public string Id { get; private set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>The name.</value>
        [SectionKey("name", true)]
        [ValidationLength(0, 255)]
        public string Name { get; private set; } = "Send Device List";

        /// <summary>
        ///     Gets the email to.
        /// </summary>
        /// <value>The email to.</value>
        [SectionKey("email.to")]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(5, 255)]
        public List<string> EmailTo
        {
            // EmailTo has no backing field of its own; it reads and writes the private _emailTo
            // list, which starts as an empty list, so a profile with no recipients gives an empty
            // list rather than null. Each address is checked against the e-mail pattern and must
            // be 5 to 255 characters long, so a value such as "a@b" fails on length even though it
            // looks like an address.
            get => _emailTo;
            // The setter is private, so outside code can change recipients only by changing the
            // list in place, for example with Add or Clear. Assigning null here would make the
            // getter return null, and callers that loop over EmailTo would then fail on that null.
            private set => _emailTo = value;
        }

        /// <summary>
        ///     Gets or sets the email from.
        /// </summary>
        /// <value>The email from.</value>
        [SectionKey("email.from", true)]
        [ValidationRegEx(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z0-9-]+\z")]
        [ValidationLength(0, 255)]
        public string EmailFrom { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the email subject.
        /// </summary>
        /// <value>The email subject.</value>
        [SectionKey("email.subject", true)]
        [ValidationRegEx(@"^[\x20-\x7E\s]+$")]
        [ValidationLength(0, 255)]
        public string EmailSubject { get; set; } = "Devices List";

        /// <summary>
        ///     Gets or sets a value indicating whether [output email].
        /// </summary>
        /// <value><c>true</c> if [output email]; otherwise, <c>false</c>.</value>
        [SectionKey("output.email", true)]
        public bool OutputEmail { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether [output file].
        /// </summary>
        /// <value><c>true</c> if [output file]; otherwise, <c>false</c>.</value>
        [SectionKey("output.file", true)]
        public bool OutputFile { get; set; }

        /// <summary>
        ///     Gets or sets the filename.
        /// </summary>
        /// <value>The filename.</value>
        [SectionKey("filename", true)]
        [ValidationLength(0, 128)]
        public string FileName { get; set; } = "DevicesList";

        /// <summary>
        ///     Gets or sets the folder.
        /// </summary>
        /// <value>The folder.</value>
        [SectionKey("folder", true)]
        [ValidationLength(0, 234)]
        public string Folder { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the email to.
        /// </summary>
        /// <value>The email to.</value>
        private List<string> _emailTo { get; set; } = new List<string>();

        /// <summary>
        ///     Gets or sets the section device list schedule.
        /// </summary>
        /// <value>The section device list schedule.</value>
        [SubSectionName("DeviceList.Profile.Schedule", false)]
        public List<ConfigurationSchedule> SectionDeviceListSchedule { get; set; } = new List<ConfigurationSchedule>();
    }
}
