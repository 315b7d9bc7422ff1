namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Smart Filter constant.
    /// </summary>
    public static class ConfigConstantsSmartFilter
    {
        /// <summary>
        /// ID
        /// </summary>
        public const string Id = "id";

        /// <summary>
        /// Group name
        /// </summary>
        public const string GroupName = "group_name";

        /// <summary>
        /// Whether the target filter is enabled.
        /// </summary>
        public const string ConditionsTargetFilter = "conditions.target_filter";

        /// <summary>
        /// Condition type
        /// </summary>
        public const string ConditionsConditionType = "conditions.condition_type";

        /// <summary>
        /// Case sensitive
        /// </summary>
        public const string ConditionsCaseSensitive = "conditions.case_sensitive";

        /// <summary>
        /// Filter/ModelName
        /// </summary>
        public const string FilterModelName = "filter.model_name";

        /// <summary>
        /// Filter/NodeName
        /// </summary>
        public const string FilterNodeName = "filter.node_name";

        /// <summary>
        /// Filter/IpAddress
        /// </summary>
        public const string FilterIpAddress = "filter.ip_address";

        /// <summary>
        /// Filter/SerialNumber
        /// </summary>
        public const string FilterSerial = "filter.serial";

        /// <summary>
        /// Filter/MacAddress
        /// </summary>
        public const string FilterMacAddress = "filter.mac_address";

        /// <summary>
        /// Filter/Location
        /// </summary>
        public const string FilterLocation = "filter.location";

        /// <summary>
        /// Filter/Contact
        /// </summary>
        public const string FilterContact = "filter.contact";
    }
}
