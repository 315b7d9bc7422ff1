/*
 * Holds the string keys that name device status attributes, as compile-time constants nested in
 * DeviceStatusConstants, so callers write NotificationConstants.DeviceStatusConstants.X instead of
 * repeating literals. The keys fall into two regions. Unstructured attributes cover identity,
 * contact, notification settings and the page counter. Structured attributes describe the
 * consumable parts and the error categories. Most structured keys follow one pattern: a part
 * prefix such as inktoner_bk, drum_c, belt or pfkit3, then a suffix for remaining life, device
 * status, application status or replacement count. Because these are const, each value is copied
 * into every assembly that uses it at build time, so a changed value only reaches callers that are
 * rebuilt.
 */
namespace Umbrella.Common.Data.Notification
{
    /// <summary>
    /// Static outer class with no members of its own; it only gives the nested constant group a
    /// scope.
    /// </summary>
    public static class NotificationConstants
    {
        /// <summary>
        /// Every member is a public const string, so nothing here needs an instance or any
        /// initialization order.
        /// </summary>
        public static class DeviceStatusConstants
        {
            #region Unstructured attributes
            /// <summary>
            /// The C# names do not always mirror the key text. For example, UStatusCode holds
            /// status_code, ModelName holds sys_modelname and BrNotificationGroup holds
            /// ntf_groupid, so search by the quoted value when tracing where a key is used.
            /// </summary>
            public const string SysName = "sys_name";
            /// <summary>
            /// The key ipaddress has no underscore, unlike sys_name and sys_contact, so the value
            /// must be used exactly as written.
            /// </summary>
            public const string IpAddress = "ipaddress";
            public const string SysContact = "sys_contact";
            public const string SysLocation = "sys_location";
            public const string SerialNumber = "serial_number";
            public const string UStatusCode = "status_code";
            public const string ModelName = "sys_modelname";
            /// <summary>
            /// The two notification keys share the ntf_ prefix, while the identity keys above use
            /// sys_.
            /// </summary>
            public const string BrNotificationGroup = "ntf_groupid";
            public const string NotifyBrMaintenance = "ntf_maintenance";
            /// <summary>
            /// page_count is the only counter in the unstructured group and carries no part prefix.
            /// </summary>
            public const string TotalPageCount = "page_count";
            #endregion

            #region Structured attributes
            /// <summary>
            /// status_string is the only structured key not tied to a part. The keys after it are
            /// grouped by suffix first, then by part.
            /// </summary>
            public const string PanelStatusString = "status_string";
            /// <summary>
            /// Colour parts add _bk, _c, _m or _y after the part name, as in inktoner_bk_remain.
            /// The drum also has a key with no colour, drum_remain, beside its four colour keys.
            /// </summary>
            public const string InkTonerBkRemain = "inktoner_bk_remain";
            public const string InkTonerCRemain = "inktoner_c_remain";
            public const string InkTonerMRemain = "inktoner_m_remain";
            public const string InkTonerYRemain = "inktoner_y_remain";
            public const string DrumRemain = "drum_remain";
            public const string DrumBkRemain = "drum_bk_remain";
            public const string DrumCRemain = "drum_c_remain";
            public const string DrumMRemain = "drum_m_remain";
            public const string DrumYRemain = "drum_y_remain";
            public const string BeltRemain = "belt_remain";
            public const string WasteBoxRemain = "wastebox_remain";
            public const string FuserRemain = "fuser_remain";
            public const string LaserRemain = "laser_remain";
            /// <summary>
            /// The pfkit keys run from 1 to 5 plus pfkitmp. Another numbered kit would need a new
            /// constant in each suffix group below.
            /// </summary>
            public const string Pfkit1Remain = "pfkit1_remain";
            public const string Pfkit2Remain = "pfkit2_remain";
            public const string Pfkit3Remain = "pfkit3_remain";
            public const string Pfkit4Remain = "pfkit4_remain";
            public const string Pfkit5Remain = "pfkit5_remain";
            public const string PfkitmpRemain = "pfkitmp_remain";
            public const string DeveloperRemain = "developer_remain";
            /// <summary>
            /// Device status keys repeat the parts of the remain block one for one, except that the
            /// waste box has two keys: wastebox_alert_devicestatus and wastebox_devicestatus.
            /// </summary>
            public const string InkTonerBkDeviceStatus = "inktoner_bk_devicestatus";
            public const string InkTonerCDeviceStatus = "inktoner_c_devicestatus";
            public const string InkTonerMDeviceStatus = "inktoner_m_devicestatus";
            public const string InkTonerYDeviceStatus = "inktoner_y_devicestatus";
            public const string DrumDeviceStatus = "drum_devicestatus";
            public const string DrumBkDeviceStatus = "drum_bk_devicestatus";
            public const string DrumCDeviceStatus = "drum_c_devicestatus";
            public const string DrumMDeviceStatus = "drum_m_devicestatus";
            public const string DrumYDeviceStatus = "drum_y_devicestatus";
            public const string BeltDeviceStatus = "belt_devicestatus";
            public const string WasteBoxAlertDeviceStatus = "wastebox_alert_devicestatus";
            public const string WasteBoxDeviceStatus = "wastebox_devicestatus";
            public const string FuserDeviceStatus = "fuser_devicestatus";
            public const string LaserDeviceStatus = "laser_devicestatus";
            public const string Pfkit1DeviceStatus = "pfkit1_devicestatus";
            public const string Pfkit2DeviceStatus = "pfkit2_devicestatus";
            public const string Pfkit3DeviceStatus = "pfkit3_devicestatus";
            public const string Pfkit4DeviceStatus = "pfkit4_devicestatus";
            public const string Pfkit5DeviceStatus = "pfkit5_devicestatus";
            public const string PfkitmpDeviceStatus = "pfkitmp_devicestatus";
            public const string DeveloperDeviceStatus = "developer_devicestatus";
            /// <summary>
            /// Application status keys put a state after the part. Every part in this group has an
            /// ended key. Only ink/toner, belt, waste box, waste tank and developer also have
            /// near_ended, and only the drums have stopped.
            /// </summary>
            public const string DrumAppStatusEnded = "drum_appstatus_ended";
            public const string DrumBkAppStatusEnded = "drum_bk_appstatus_ended";
            public const string DrumCAppStatusEnded = "drum_c_appstatus_ended";
            public const string DrumMAppStatusEnded = "drum_m_appstatus_ended";
            public const string DrumYAppStatusEnded = "drum_y_appstatus_ended";
            public const string DrumAppStatusStopped = "drum_appstatus_stopped";
            public const string DrumBkAppStatusStopped = "drum_bk_appstatus_stopped";
            public const string DrumCAppStatusStopped = "drum_c_appstatus_stopped";
            public const string DrumMAppStatusStopped = "drum_m_appstatus_stopped";
            public const string DrumYAppStatusStopped = "drum_y_appstatus_stopped";
            public const string InkTonerBkAppStatusNearEnded = "inktoner_bk_appstatus_near_ended";
            public const string InkTonerCAppStatusNearEnded = "inktoner_c_appstatus_near_ended";
            public const string InkTonerMAppStatusNearEnded = "inktoner_m_appstatus_near_ended";
            public const string InkTonerYAppStatusNearEnded = "inktoner_y_appstatus_near_ended";
            public const string InkTonerBkAppStatusEnded = "inktoner_bk_appstatus_ended";
            public const string InkTonerCAppStatusEnded = "inktoner_c_appstatus_ended";
            public const string InkTonerMAppStatusEnded = "inktoner_m_appstatus_ended";
            public const string InkTonerYAppStatusEnded = "inktoner_y_appstatus_ended";
            public const string BeltAppStatusNearEnded = "belt_appstatus_near_ended";
            public const string BeltAppStatusEnded = "belt_appstatus_ended";
            public const string WasteBoxAppStatusNearEnded = "wastebox_appstatus_near_ended";
            public const string WasteBoxAppStatusEnded = "wastebox_appstatus_ended";
            /// <summary>
            /// wastetank appears only in this pair of status keys; it has no remain, device status
            /// or replace count key.
            /// </summary>
            public const string WasteTankAppStatusNearEnded = "wastetank_appstatus_near_ended";
            public const string WasteTankAppStatusEnded = "wastetank_appstatus_ended";
            public const string FuserAppStatusEnded = "fuser_appstatus_ended";
            public const string LaserAppStatusEnded = "laser_appstatus_ended";
            public const string Pfkit1AppStatusEnded = "pfkit1_appstatus_ended";
            public const string Pfkit2AppStatusEnded = "pfkit2_appstatus_ended";
            public const string Pfkit3AppStatusEnded = "pfkit3_appstatus_ended";
            public const string Pfkit4AppStatusEnded = "pfkit4_appstatus_ended";
            public const string Pfkit5AppStatusEnded = "pfkit5_appstatus_ended";
            public const string PfkitmpAppStatusEnded = "pfkitmp_appstatus_ended";
            public const string DeveloperAppStatusNearEnded = "developer_appstatus_near_ended";
            public const string DeveloperAppStatusEnded = "developer_appstatus_ended";
            /// <summary>
            /// From here on, the application status keys name error categories rather than parts,
            /// so they carry no part prefix.
            /// </summary>
            public const string ConsumableWarningUserRepairableAppStatus = "consumable_warning_user_repairable_appstatus";
            public const string ConsumableErrorUserRepairableAppStatus = "consumable_error_user_repairable_appstatus";
            public const string ConsumableWarningRequiresServiceEngineerAppStatus = "consumable_warning_requires_service_engineer_appstatus";
            public const string ConsumableErrorRequiresServiceEngineerAppStatus = "consumable_error_requires_service_engineer_appstatus";
            public const string CoverOpenAppStatus = "cover_open_appstatus";
            public const string PaperJamsAppStatus = "paper_jams_appstatus";
            public const string MemoryErrorsAppStatus = "memory_errors_appstatus";
            public const string PaperInputErrorsAppStatus = "paper_input_errors_appstatus";
            public const string PaperOutputErrorsAppStatus = "paper_output_errors_appstatus";
            public const string InstallationErrorsAppStatus = "installation_errors_appstatus";
            public const string HardwareMechanicalErrorsAppStatus = "hardware_mechanical_errors_appstatus";
            public const string MiscellaneousErrorsAppStatus = "miscellaneous_errors_appstatus";
            /// <summary>
            /// Replace count keys put the part first, as in inktoner_bk_replacecount, while the C#
            /// names put the colour first, as in BkTonerInkReplaceCount, and drum names add Unit.
            /// </summary>
            public const string BkTonerInkReplaceCount = "inktoner_bk_replacecount";
            public const string CTonerInkReplaceCount = "inktoner_c_replacecount";
            public const string MTonerInkReplaceCount = "inktoner_m_replacecount";
            public const string YTonerInkReplaceCount = "inktoner_y_replacecount";
            public const string DrumUnitReplaceCount = "drum_replacecount";
            public const string DrumUnitBkReplaceCount = "drum_bk_replacecount";
            public const string DrumUnitCReplaceCount = "drum_c_replacecount";
            public const string DrumUnitMReplaceCount = "drum_m_replacecount";
            public const string DrumUnitYReplaceCount = "drum_y_replacecount";
            public const string BeltReplaceCount = "belt_replacecount";
            public const string FuserReplaceCount = "fuser_replacecount";
            public const string LaserReplaceCount = "laser_replacecount";
            public const string WasteBoxReplaceCount = "wastebox_replacecount";
            public const string Pfkit1ReplaceCount = "pfkit1_replacecount";
            public const string Pfkit2ReplaceCount = "pfkit2_replacecount";
            public const string Pfkit3ReplaceCount = "pfkit3_replacecount";
            public const string Pfkit4ReplaceCount = "pfkit4_replacecount";
            public const string Pfkit5ReplaceCount = "pfkit5_replacecount";
            public const string PfkimpReplaceCount = "pfkimp_replacecount";
            /// <summary>
            /// brInfoMaintenance1 and replaceCount are camelCase, unlike every other key here, and
            /// carry no part prefix, so lookups must match their exact case.
            /// </summary>
            public const string BrInfoMaintenance1 = "brInfoMaintenance1";
            public const string ReplaceCount = "replaceCount";

            #endregion
        }
    }
}
