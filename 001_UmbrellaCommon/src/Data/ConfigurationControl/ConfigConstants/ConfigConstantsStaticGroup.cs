namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Static Group constant.
    /// </summary>
    public static class ConfigConstantsStaticGroup
    {
        /// <summary>
        /// ID
        /// </summary>
        public const string Id = "id";

        /// <summary>
        /// Group name
        /// It must not be modified.
        /// </summary>
        public const string GroupName = "group_name";

        /// <summary>
        /// Device ID
        /// It must not be modified.
        /// </summary>
        public const string DeviceId = "device_id";

        public const string ParentGroupId = "parent_group_id";
    }
}
