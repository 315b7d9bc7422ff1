using System;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionAzureProfile
    /// </summary>
    /// <seealso cref="ConfigurationSectionBase" />
    [Serializable]
    public class ConfigurationSectionAzureProfile : ConfigurationSectionBase
    {
        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="ConfigurationSectionAzureProfile" /> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        [SectionKey("active", true)]
        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; } = true;

        /// <summary>
        ///     Gets or sets the name of the profile.
        /// </summary>
        /// <value>The name of the profile.</value>
        [SectionKey("name", true)]
        [JsonProperty(PropertyName = "name")]
        public string ProfileName { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the profile identifier.
        /// </summary>
        /// <value>The profile identifier.</value>
        [SectionKey("id", true)]
        [JsonProperty(PropertyName = "id")]
        public string ProfileId { get; set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        /// <summary>
        ///     Gets or sets the BLOB URI.
        /// </summary>
        /// <value>The BLOB URI.</value>
        [SectionKey("sas.blob.uri")]
        [ValidationLength(0, 255)]
        [CipherKey("AZURE_PROFILE_CIPHER_KEY")]
        [JsonProperty(PropertyName = "sas.blob.uri")]
        public string BlobUri { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the table URI.
        /// </summary>
        /// <value>The table URI.</value>
        [SectionKey("sas.table.uri")]
        [ValidationLength(0, 255)]
        [CipherKey("AZURE_PROFILE_CIPHER_KEY")]
        [JsonProperty(PropertyName = "sas.table.uri")]
        public string TableUri { get; set; } = string.Empty;

        /// <summary>
        ///     Gets the mode client name.
        /// </summary>
        /// <value>The mode client name.</value>
        [SectionKey("client_name", true)]
        [ValidationLength(0, 255)]
        [JsonProperty(PropertyName = "client_name")]
        public string ModeClientName { get; private set; } = string.Empty;

        /// <summary>
        ///     Gets the mode client identifier.
        /// </summary>
        /// <value>The mode client identifier.</value>
        [SectionKey("client_id", true)]
        [ValidationLength(0, 255)]
        [JsonProperty(PropertyName = "client_id")]
        public string ModeClientId { get; private set; } = string.Empty;

        /// <summary>
        ///     Gets or sets the connection log interval.
        /// </summary>
        /// <value>The connection log interval.</value>
        [SectionKey("connection.log.interval", true)]
        [ValidationValue(1, 3600)]
        public int ConnectionLogInterval { get; set; } = 300;

        /// <summary>
        ///     Gets or sets the client network interval.
        /// </summary>
        /// <value>The client network interval.</value>
        [SectionKey("client.network.interval", true)]
        [ValidationValue(1, 3600)]
        public int ClientNetworkInterval { get; set; } = 5;

        /// <summary>
        ///     Gets or sets the client usb interval.
        /// </summary>
        /// <value>The client usb interval.</value>
        [SectionKey("client.usb.interval", true)]
        [ValidationValue(1, 3600)]
        public int ClientUsbInterval { get; set; } = 60;

        /// <summary>
        ///     Gets or sets the connection polling interval.
        /// </summary>
        /// <value>The connection polling interval.</value>
        [SectionKey("connection.polling.interval", true)]
        [ValidationValue(1, 3600)]
        public int ConnectionPollingInterval { get; set; } = 1;

        /// <summary>Whether the settings of this profile are locked behind the setting-lock password (014).</summary>
        [SectionKey("setting.lock", true)]
        public bool IsSettingLockMode { get; set; }

        /// <summary>Hash of the setting-lock password (014).</summary>
        [SectionKey("setting.lock.password", true)]
        public string SettingLockPasswordHash { get; set; } = string.Empty;

        /// <summary>Whether the profile's node is expanded in the group tree (014).</summary>
        [SectionKey("show.menu", true)]
        public bool ShowMenu { get; set; }
    }
}
