/*
 * Holds the settings of one smart filter as a serializable section. Each persisted property is
 * tied both to a dotted section key and to a JSON name, while the mode flags and the two check-box
 * properties are kept out of JSON. The string lists for the model, node, address, serial,
 * location, contact and client filters can only be replaced from inside the class, and each starts
 * empty. The Network and USB check-box properties store nothing themselves: they read and write
 * ConditionsTargetFilter and ConditionsTargetLocal together through one private helper, so those
 * two stored values must always be read as a pair.
 */
namespace Umbrella.Common.Data.ConfigurationControl
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Configuration Section Smart Filter.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionSmartFilter : ConfigurationSectionBase
    {
        /// <summary>The smart filter dialog's inputs (014): whether the program is the Azure master, and whether an active Azure profile exists. Not written to the file.</summary>
        [JsonIgnore]
        public bool IsMasterMode { get; set; }

        [JsonIgnore]
        public bool HasActiveAzureProfile { get; set; }

        /// <summary>
        /// An unassigned value is All, the first enum member, so a new instance, whose
        /// ConditionsTargetLocal starts true, reports both Network and USB as checked.
        /// </summary>
        [SectionKey("conditions.target_filter", needCreate: true)]
        [JsonProperty("conditions_target_filter")]
        public TargetFilter ConditionsTargetFilter { get; set; }

        /// <summary>
        /// Left unassigned, this is AND, the first member of ConditionType.
        /// </summary>
        [SectionKey("conditions.condition_type", needCreate: true)]
        [JsonProperty("conditions_condition_type")]
        public ConditionType ConditionsConditionType { get; set; }

        [SectionKey("conditions.case_sensitive", needCreate: true)]
        [JsonProperty("conditions_case_sensitive")]
        public bool ConditionsCaseSensitive { get; set; }

        // filter.<key>
        [SectionKey("filter.model_name")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_model_name")]
        public List<string> FilterModelName {
            get { return _filterModelName; }
            private set { _filterModelName = value; }
        }

        /// <summary>
        /// The backing list is created with the instance, so FilterModelName is not null on a new
        /// object; because its setter is private, callers add to this list in place.
        /// </summary>
        private List<string> _filterModelName { get; set; } = new List<string>();

        [SectionKey("filter.node_name")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_node_name")]
        public List<string> FilterNodeName {
            get { return _filterNodeName; }
            private set { _filterNodeName = value; }
        }

        private List<string> _filterNodeName { get; set; } = new List<string>();

        /// <summary>
        /// The JSON name filter_ip_addr differs from the section key filter.ip_address, so a rename
        /// must keep both names, since each names a separate stored form.
        /// </summary>
        [SectionKey("filter.ip_address")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_ip_addr")]
        public List<string> FilterIpAddr {
            get { return _filterIPAddress; }
            private set { _filterIPAddress = value; }
        }

        private List<string> _filterIPAddress { get; set; } = new List<string>();

        [SectionKey("filter.serial")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_serial")]
        public List<string> FilterSerial {
            get { return _filterSerial; }
            private set { _filterSerial = value; }
        }

        private List<string> _filterSerial { get; set; } = new List<string>();

        /// <summary>
        /// The same split applies here: the section key is filter.mac_address and the JSON name is
        /// filter_mac_addr.
        /// </summary>
        [SectionKey("filter.mac_address")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_mac_addr")]
        public List<string> FilterMacAddr {
            get { return _filterMacAddress; }
            private set { _filterMacAddress = value; }
        }

        private List<string> _filterMacAddress { get; set; } = new List<string>();

        [SectionKey("filter.location")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_location")]
        public List<string> FilterLocation {
            get { return _filterLocation; }
            private set { _filterLocation = value; }
        }

        private List<string> _filterLocation { get; set; } = new List<string>();

        [SectionKey("filter.contact")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_contact")]
        public List<string> FilterContact {
            get { return _filterContact; }
            private set { _filterContact = value; }
        }

        private List<string> _filterContact { get; set; } = new List<string>();

        [SectionKey("id", needCreate: true)]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("id")]
        public string Id { get; private set; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        [SectionKey("group_name", needCreate: true)]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("group_name")]
        public string GroupName { get; private set; } = string.Empty;

        /// <summary>The dialog's Network and USB check boxes (014), read from and written to conditions.target_filter (both is All) and conditions.target_local (neither).</summary>
        [JsonIgnore]
        public bool ConditionsTargetNetwork
        {
            // This is true only when local targets are on and the filter is not USB-only; for
            // example, Filter=Network with Local=true gives Network true and USB false.
            get => ConditionsTargetLocal && ConditionsTargetFilter != TargetFilter.USB;
            // The current USB state is read before anything changes, so flipping one box keeps the
            // other. For example, starting from All with Local true, setting Network false calls
            // SetConditionsTarget(false, true), which leaves USB checked and Local true.
            set => SetConditionsTarget(value, ConditionsTargetUsb);
        }

        [JsonIgnore]
        public bool ConditionsTargetUsb
        {
            get => ConditionsTargetLocal && ConditionsTargetFilter != TargetFilter.Network;
            set => SetConditionsTarget(ConditionsTargetNetwork, value);
        }

        private void SetConditionsTarget(bool network, bool usb)
        {
            // Equal inputs map to All whether both are true or both false. When both are false,
            // only the next line's Local=false makes the getters report neither box, so the two
            // assignments must stay together.
            ConditionsTargetFilter = network == usb ? TargetFilter.All : network ? TargetFilter.Network : TargetFilter.USB;
            ConditionsTargetLocal = network || usb;
        }

        /// <summary>Whether the network and USB devices are targets at all (false when only clients or cloud-connected devices are).</summary>
        [SectionKey("conditions.target_local", needCreate: true)]
        [JsonProperty("conditions_target_local")]
        public bool ConditionsTargetLocal { get; set; } = true;

        /// <summary>In master mode: whether the devices of the Azure clients, and the cloud-connected devices, are targets.</summary>
        [SectionKey("conditions.target_client", needCreate: true)]
        [JsonProperty("conditions_target_client")]
        public bool ConditionsTargetClient { get; set; }

        [SectionKey("conditions.target_cloud_connection", needCreate: true)]
        [JsonProperty("conditions_target_cloud_connection")]
        public bool ConditionsTargetCloudConnection { get; set; }

        [SectionKey("filter.client")]
        [ValidationLength(minLen: 0, maxLen: 255)]
        [JsonProperty("filter_client")]
        public List<string> FilterClient {
            get { return _filterClient; }
            private set { _filterClient = value; }
        }

        /// <summary>
        /// This list starts empty, like the other filter lists.
        /// </summary>
        private List<string> _filterClient { get; set; } = new List<string>();

        #region Enum
        /// <summary>
        /// Each member's EnumKeyValInfo text equals its name, and the member order makes All the
        /// default.
        /// </summary>
        public enum TargetFilter
        {
            [EnumKeyValInfo("All")]
            All,

            [EnumKeyValInfo("Network")]
            Network,

            [EnumKeyValInfo("USB")]
            USB,
        }

        /// <summary>
        /// Only AND and OR exist here; AND, as the first member, is the default.
        /// </summary>
        public enum ConditionType
        {
            [EnumKeyValInfo("AND")]
            AND,

            [EnumKeyValInfo("OR")]
            OR,
        }
        #endregion
    }
}
