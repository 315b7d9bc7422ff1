using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Class for config to send empty strings to the device.
    /// </summary>
    public class SendingEmptyStringToDeviceSettings
    {
        /// <summary>
        /// Gets Settings files to send empty strings to device.
        /// </summary>
        /// <returns>Settings Files.</returns>
        public IEnumerable<ItemOfSettingFileType> GetSendEmptyStringItems()
        {
            // Every true public bool property is mapped through its SettingTypeValue attribute,
            // and Default results are dropped. For example, Contact and Location set true give
            // Contact and Location. A true bool property without the attribute makes
            // GetSettingType throw. The query runs lazily, so it reflects the values at the time
            // it is enumerated.
            return GetType().GetProperties()
                    .Where(p => p.PropertyType == typeof(bool)
                    && (bool)p.GetValue(this))
                    .Select(GetSettingType)
                    .Where(p => p != ItemOfSettingFileType.Default);
        }

        /// <summary>
        /// Gets the item to send empty strings.
        /// </summary>
        /// <param name="pi">info.</param>
        /// <returns>ItemOfSettingFileType.</returns>
        public ItemOfSettingFileType GetSettingType(PropertyInfo pi) => ((SettingTypeValueAttribute[])pi.GetCustomAttributes(typeof(SettingTypeValueAttribute), false))[0].Value;

        /// <summary>
        /// Gets or sets a value indicating whether to send empty string to Lan Node Name of the device.
        /// </summary>
        [SettingTypeValue(ItemOfSettingFileType.LanNodeName)]
        [JsonProperty("lan_nodename")]
        public bool LanNodeName { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether to send empty string to Wireless Lan Node Name of the device.
        /// </summary>
        [JsonProperty("wlan_nodename")]
        [SettingTypeValue(ItemOfSettingFileType.WLanNodeName)]

        public bool WLanNodeName { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether to send empty string to Contact of the device.
        /// </summary>
        [JsonProperty("contact")]
        [SettingTypeValue(ItemOfSettingFileType.Contact)]
        public bool Contact { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether to send empty string to Location of the device.
        /// </summary>
        [JsonProperty("location")]
        [SettingTypeValue(ItemOfSettingFileType.Location)]
        public bool Location { get; set; } = false;
    }
}
