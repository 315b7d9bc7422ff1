namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// Notification constants.
    /// </summary>
    public static class NotificationConstants
    {
        /// <summary>
        /// NotificationConstants class for device status.
        /// </summary>
        public static class DeviceStatusConstants
        {
            #region Basic device information

            /// <summary>
            /// The sys_name tag.
            /// </summary>
            public const string SysName = "sys_name";

            /// <summary>
            /// The ipaddress tag.
            /// </summary>
            public const string IpAddress = "ipaddress";

            /// <summary>
            /// The sys_contact tag.
            /// </summary>
            public const string SysContact = "sys_contact";

            /// <summary>
            /// The sys_location tag.
            /// </summary>
            public const string SysLocation = "sys_location";

            /// <summary>
            /// The serial_number tag.
            /// </summary> 
            public const string SerialNumber = "serial_number";

            /// <summary>
            /// The status_code tag.
            /// </summary>
            public const string UStatusCode = "status_code";

            /// <summary>
            /// The sys_modelname tag.
            /// </summary>
            public const string ModelName = "sys_modelname";

            /// <summary>
            /// The brNotificationGroup group tag.
            /// </summary>
            public const string BrNotificationGroup = "ntf_groupid";

            /// <summary>
            /// The Notify Br Maintenance tag.
            /// </summary>
            public const string NotifyBrMaintenance = "ntf_maintenance";

            /// <summary>
            /// The page_count tag.
            /// </summary>
            public const string TotalPageCount = "page_count";

            /// <summary>
            /// The status_string tag.
            /// </summary>
            public const string PanelStatusString = "status_string";
            #endregion

            #region Consumable Info

            /// <summary>
            /// The inktoner_bk_remain tag.
            /// </summary>
            public const string InkTonerBkRemain = "inktoner_bk_remain";

            /// <summary>
            /// The inktoner_c_remain tag.
            /// </summary>
            public const string InkTonerCRemain = "inktoner_c_remain";

            /// <summary>
            /// The inktoner_m_remain tag.
            /// </summary>
            public const string InkTonerMRemain = "inktoner_m_remain";

            /// <summary>
            /// The inktoner_y_remain tag.
            /// </summary>
            public const string InkTonerYRemain = "inktoner_y_remain";

            /// <summary>
            /// The drum_remain tag.
            /// </summary>
            public const string DrumRemain = "drum_remain";

            /// <summary>
            /// The drum_bk_remain tag.
            /// </summary>
            public const string DrumBkRemain = "drum_bk_remain";

            /// <summary>
            /// The drum_c_remain tag.
            /// </summary>
            public const string DrumCRemain = "drum_c_remain";

            /// <summary>
            /// The drum_m_remain tag.
            /// </summary>
            public const string DrumMRemain = "drum_m_remain";

            /// <summary>
            /// The drum_y_remain tag.
            /// </summary>
            public const string DrumYRemain = "drum_y_remain";

            /// <summary>
            /// The belt_remain tag.
            /// </summary>
            public const string BeltRemain = "belt_remain";

            /// <summary>
            /// The wastebox_remain tag.
            /// </summary>
            public const string WasteBoxRemain = "wastebox_remain";

            /// <summary>
            /// The fuser_remain tag.
            /// </summary>
            public const string FuserRemain = "fuser_remain";

            /// <summary>
            /// The laser_remain tag.
            /// </summary>
            public const string LaserRemain = "laser_remain";

            /// <summary>
            /// The pfkit1_remain tag.
            /// </summary>
            public const string Pfkit1Remain = "pfkit1_remain";

            /// <summary>
            /// The pfkit2_remain tag.
            /// </summary>
            public const string Pfkit2Remain = "pfkit2_remain";

            /// <summary>
            /// The pfkit3_remain tag.
            /// </summary>
            public const string Pfkit3Remain = "pfkit3_remain";

            /// <summary>
            /// The pfkit4_remain tag.
            /// </summary>
            public const string Pfkit4Remain = "pfkit4_remain";

            /// <summary>
            /// The pfkit5_remain tag.
            /// </summary>
            public const string Pfkit5Remain = "pfkit5_remain";

            /// <summary>
            /// The pfkitmp_remain tag.
            /// </summary>
            public const string PfkitmpRemain = "pfkitmp_remain";

            /// <summary>
            /// The developer_remain tag.
            /// </summary>
            public const string DeveloperRemain = "developer_remain";

            /// <summary>
            /// The inktoner_bk deviceStatus tag.
            /// </summary>
            public const string InkTonerBkDeviceStatus = "inktoner_bk_devicestatus";

            /// <summary>
            /// The inktoner_c deviceStatus tag.
            /// </summary>
            public const string InkTonerCDeviceStatus = "inktoner_c_devicestatus";

            /// <summary>
            /// The inktoner_m deviceStatus tag.
            /// </summary>
            public const string InkTonerMDeviceStatus = "inktoner_m_devicestatus";

            /// <summary>
            /// The inktoner_y deviceStatus tag.
            /// </summary>
            public const string InkTonerYDeviceStatus = "inktoner_y_devicestatus";

            /// <summary>
            /// The drum deviceStatus tag.
            /// </summary>
            public const string DrumDeviceStatus = "drum_devicestatus";

            /// <summary>
            /// The drum_bk deviceStatus tag.
            /// </summary>
            public const string DrumBkDeviceStatus = "drum_bk_devicestatus";

            /// <summary>
            /// The drum_c deviceStatus tag.
            /// </summary>
            public const string DrumCDeviceStatus = "drum_c_devicestatus";

            /// <summary>
            /// The drum_m deviceStatus tag.
            /// </summary>
            public const string DrumMDeviceStatus = "drum_m_devicestatus";

            /// <summary>
            /// The drum_y deviceStatus tag.
            /// </summary>
            public const string DrumYDeviceStatus = "drum_y_devicestatus";

            /// <summary>
            /// The belt deviceStatus tag.
            /// </summary>
            public const string BeltDeviceStatus = "belt_devicestatus";

            /// <summary>
            /// The wastebox_alert deviceStatus tag.
            /// </summary>
            public const string WasteBoxAlertDeviceStatus = "wastebox_alert_devicestatus";

            /// <summary>
            /// The wastebox deviceStatus tag.
            /// </summary>
            public const string WasteBoxDeviceStatus = "wastebox_devicestatus";

            /// <summary>
            /// The fuser deviceStatus tag.
            /// </summary>
            public const string FuserDeviceStatus = "fuser_devicestatus";

            /// <summary>
            /// The laser deviceStatus tag.
            /// </summary>
            public const string LaserDeviceStatus = "laser_devicestatus";

            /// <summary>
            /// The pfkit1 deviceStatus tag.
            /// </summary>
            public const string Pfkit1DeviceStatus = "pfkit1_devicestatus";

            /// <summary>
            /// The pfkit2 deviceStatus tag.
            /// </summary>
            public const string Pfkit2DeviceStatus = "pfkit2_devicestatus";

            /// <summary>
            /// The pfkit3 deviceStatus tag.
            /// </summary>
            public const string Pfkit3DeviceStatus = "pfkit3_devicestatus";

            /// <summary>
            /// The pfkit4 deviceStatus tag.
            /// </summary>
            public const string Pfkit4DeviceStatus = "pfkit4_devicestatus";

            /// <summary>
            /// The pfkit5 device status tag.
            /// </summary>
            public const string Pfkit5DeviceStatus = "pfkit5_devicestatus";

            /// <summary>
            /// The pfkitmp deviceStatus tag.
            /// </summary>
            public const string PfkitmpDeviceStatus = "pfkitmp_devicestatus";

            /// <summary>
            /// The developer deviceStatus tag.
            /// </summary>
            public const string DeveloperDeviceStatus = "developer_devicestatus";

            /// <summary>
            /// The drum_appstatus_ended tag.
            /// </summary>
            public const string DrumAppStatusEnded = "drum_appstatus_ended";

            /// <summary>
            /// The drum_bk_appstatus_ended tag.
            /// </summary>
            public const string DrumBkAppStatusEnded = "drum_bk_appstatus_ended";

            /// <summary>
            /// The drum_c_appstatus_ended tag.
            /// </summary>
            public const string DrumCAppStatusEnded = "drum_c_appstatus_ended";

            /// <summary>
            /// The drum_m_appstatus_ended tag.
            /// </summary>
            public const string DrumMAppStatusEnded = "drum_m_appstatus_ended";

            /// <summary>
            /// The drum_y_appstatus_ended tag.
            /// </summary>
            public const string DrumYAppStatusEnded = "drum_y_appstatus_ended";

            /// <summary>
            /// The drum_appstatus_stopped tag.
            /// </summary>
            public const string DrumAppStatusStopped = "drum_appstatus_stopped";

            /// <summary>
            /// The drum_bk_appstatus_stopped tag.
            /// </summary>
            public const string DrumBkAppStatusStopped = "drum_bk_appstatus_stopped";

            /// <summary>
            /// The drum_c_appstatus_stopped tag.
            /// </summary>
            public const string DrumCAppStatusStopped = "drum_c_appstatus_stopped";

            /// <summary>
            /// The drum_m_appstatus_stopped tag.
            /// </summary>
            public const string DrumMAppStatusStopped = "drum_m_appstatus_stopped";

            /// <summary>
            /// The drum_y_appstatus_stopped tag.
            /// </summary>
            public const string DrumYAppStatusStopped = "drum_y_appstatus_stopped";

            /// <summary>
            /// The inktoner_bk_appstatus_near_ended tag.
            /// </summary>
            public const string InkTonerBkAppStatusNearEnded = "inktoner_bk_appstatus_near_ended";

            /// <summary>
            /// The inktoner_c_appstatus_near_ended tag.
            /// </summary>
            public const string InkTonerCAppStatusNearEnded = "inktoner_c_appstatus_near_ended";

            /// <summary>
            /// The inktoner_m_appstatus_near_ended tag.
            /// </summary>
            public const string InkTonerMAppStatusNearEnded = "inktoner_m_appstatus_near_ended";

            /// <summary>
            /// The inktoner_y_appstatus_near_ended tag.
            /// </summary>
            public const string InkTonerYAppStatusNearEnded = "inktoner_y_appstatus_near_ended";

            /// <summary>
            /// The inktoner_bk_appstatus_ended tag.
            /// </summary>
            public const string InkTonerBkAppStatusEnded = "inktoner_bk_appstatus_ended";

            /// <summary>
            /// The inktoner_c_appstatus_ended tag.
            /// </summary>
            public const string InkTonerCAppStatusEnded = "inktoner_c_appstatus_ended";

            /// <summary>
            /// The inktoner_m_appstatus_ended tag.
            /// </summary>
            public const string InkTonerMAppStatusEnded = "inktoner_m_appstatus_ended";

            /// <summary>
            /// The inktoner_y_appstatus_ended tag.
            /// </summary>
            public const string InkTonerYAppStatusEnded = "inktoner_y_appstatus_ended";

            /// <summary>
            /// The belt_appstatus_near_ended tag.
            /// </summary>
            public const string BeltAppStatusNearEnded = "belt_appstatus_near_ended";

            /// <summary>
            /// The belt_appstatus_ended tag.
            /// </summary>
            public const string BeltAppStatusEnded = "belt_appstatus_ended";

            /// <summary>
            /// The wastebox_appstatus_near_ended tag.
            /// </summary>
            public const string WasteBoxAppStatusNearEnded = "wastebox_appstatus_near_ended";

            /// <summary>
            /// The wastebox_appstatus_ended tag.
            /// </summary>
            public const string WasteBoxAppStatusEnded = "wastebox_appstatus_ended";

            /// <summary>
            /// The wastetank_appstatus_near_ended tag.
            /// </summary>
            public const string WasteTankAppStatusNearEnded = "wastetank_appstatus_near_ended";

            /// <summary>
            /// The wastetank_appstatus_ended tag.
            /// </summary>
            public const string WasteTankAppStatusEnded = "wastetank_appstatus_ended";

            /// <summary>
            /// The fuser_appstatus_ended tag.
            /// </summary>
            public const string FuserAppStatusEnded = "fuser_appstatus_ended";

            /// <summary>
            /// The laser_appstatus_ended tag.
            /// </summary>
            public const string LaserAppStatusEnded = "laser_appstatus_ended";

            /// <summary>
            /// The pfkit1_appstatus_ended tag.
            /// </summary>
            public const string Pfkit1AppStatusEnded = "pfkit1_appstatus_ended";

            /// <summary>
            /// The pfkit2_appstatus_ended tag.
            /// </summary>
            public const string Pfkit2AppStatusEnded = "pfkit2_appstatus_ended";

            /// <summary>
            /// The pfkit3_appstatus_ended tag.
            /// </summary>
            public const string Pfkit3AppStatusEnded = "pfkit3_appstatus_ended";

            /// <summary>
            /// The pfkit4_appstatus_ended tag.
            /// </summary>
            public const string Pfkit4AppStatusEnded = "pfkit4_appstatus_ended";

            /// <summary>
            /// The pfkit5_appstatus_ended tag.
            /// </summary>
            public const string Pfkit5AppStatusEnded = "pfkit5_appstatus_ended";

            /// <summary>
            /// The pfkitmp_appstatus_ended tag.
            /// </summary>
            public const string PfkitmpAppStatusEnded = "pfkitmp_appstatus_ended";

            /// <summary>
            /// The developer_appstatus_near_ended tag.
            /// </summary>
            public const string DeveloperAppStatusNearEnded = "developer_appstatus_near_ended";

            /// <summary>
            /// The developer_appstatus_ended tag.
            /// </summary>
            public const string DeveloperAppStatusEnded = "developer_appstatus_ended";

            /// <summary>
            /// The consumable_warning_user_repairable_appstatus tag.
            /// </summary>
            public const string ConsumableWarningUserRepairableAppStatus = "consumable_warning_user_repairable_appstatus";

            /// <summary>
            /// The consumable_error_user_repairable_appstatus tag.
            /// </summary>
            public const string ConsumableErrorUserRepairableAppStatus = "consumable_error_user_repairable_appstatus";

            /// <summary>
            /// The consumable_warning_requires_service_engineer_appstatus tag.
            /// </summary>
            public const string ConsumableWarningRequiresServiceEngineerAppStatus = "consumable_warning_requires_service_engineer_appstatus";

            /// <summary>
            /// The consumable_error_requires_service_engineer_appstatus tag.
            /// </summary>
            public const string ConsumableErrorRequiresServiceEngineerAppStatus = "consumable_error_requires_service_engineer_appstatus";

            /// <summary>
            /// The cover_open_appstatus tag.
            /// </summary>
            public const string CoverOpenAppStatus = "cover_open_appstatus";

            /// <summary>
            /// The paper_jams_appstatus tag.
            /// </summary>
            public const string PaperJamsAppStatus = "paper_jams_appstatus";

            /// <summary>
            /// The memory_errors_appstatus tag.
            /// </summary>
            public const string MemoryErrorsAppStatus = "memory_errors_appstatus";

            /// <summary>
            /// The paper_input_errors_appstatus tag.
            /// </summary>
            public const string PaperInputErrorsAppStatus = "paper_input_errors_appstatus";

            /// <summary>
            /// The paper_output_errors_appstatus tag.
            /// </summary>
            public const string PaperOutputErrorsAppStatus = "paper_output_errors_appstatus";

            /// <summary>
            /// The installation_errors_appstatus tag.
            /// </summary>
            public const string InstallationErrorsAppStatus = "installation_errors_appstatus";

            /// <summary>
            /// The hardware_mechanical_errors_appstatus tag.
            /// </summary>
            public const string HardwareMechanicalErrorsAppStatus = "hardware_mechanical_errors_appstatus";

            /// <summary>
            /// The miscellaneous_errors_appstatus tag.
            /// </summary>
            public const string MiscellaneousErrorsAppStatus = "miscellaneous_errors_appstatus";

            /// <summary>
            /// The inktoner_bk_replacecount tag.
            /// </summary>
            public const string BkTonerInkReplaceCount = "inktoner_bk_replacecount";

            /// <summary>
            /// The inktoner_c_replacecount tag.
            /// </summary>
            public const string CTonerInkReplaceCount = "inktoner_c_replacecount";

            /// <summary>
            /// The inktoner_m_replacecount tag.
            /// </summary>
            public const string MTonerInkReplaceCount = "inktoner_m_replacecount";

            /// <summary>
            /// The inktoner_y_replacecount tag.
            /// </summary>
            public const string YTonerInkReplaceCount = "inktoner_y_replacecount";

            /// <summary>
            /// The drum_replacecount tag.
            /// </summary>
            public const string DrumUnitReplaceCount = "drum_replacecount";

            /// <summary>
            /// The drum_bk_replacecount tag.
            /// </summary>
            public const string DrumUnitBkReplaceCount = "drum_bk_replacecount";

            /// <summary>
            /// The drum_c_replacecount tag.
            /// </summary>
            public const string DrumUnitCReplaceCount = "drum_c_replacecount";

            /// <summary>
            /// The drum_m_replacecount tag.
            /// </summary>
            public const string DrumUnitMReplaceCount = "drum_m_replacecount";

            /// <summary>
            /// The drum_y_replacecount tag.
            /// </summary>
            public const string DrumUnitYReplaceCount = "drum_y_replacecount";

            /// <summary>
            /// The belt_replacecount tag.
            /// </summary>
            public const string BeltReplaceCount = "belt_replacecount";

            /// <summary>
            /// The fuser_replacecount tag.
            /// </summary>
            public const string FuserReplaceCount = "fuser_replacecount";

            /// <summary>
            /// The laser_replacecount tag.
            /// </summary>
            public const string LaserReplaceCount = "laser_replacecount";

            /// <summary>
            /// The wastebox_replacecount tag.
            /// </summary>
            public const string WasteBoxReplaceCount = "wastebox_replacecount";

            /// <summary>
            /// The pfkit1_replacecount tag.
            /// </summary>
            public const string Pfkit1ReplaceCount = "pfkit1_replacecount";

            /// <summary>
            /// The pfkit2_replacecount tag.
            /// </summary>
            public const string Pfkit2ReplaceCount = "pfkit2_replacecount";

            /// <summary>
            /// The pfkit3_replacecount tag.
            /// </summary>
            public const string Pfkit3ReplaceCount = "pfkit3_replacecount";

            /// <summary>
            /// The pfkit4_replacecount tag.
            /// </summary>
            public const string Pfkit4ReplaceCount = "pfkit4_replacecount";

            /// <summary>
            /// The pfkit5_replacecount tag.
            /// </summary>
            public const string Pfkit5ReplaceCount = "pfkit5_replacecount";

            /// <summary>
            /// The pfkimp_replacecount tag.
            /// </summary>
            public const string PfkimpReplaceCount = "pfkimp_replacecount";

            /// <summary>
            /// The brInfoMaintenance1 tag. It is used in case of notify error.
            /// </summary>
            public const string BrInfoMaintenance1 = "brInfoMaintenance1";

            /// <summary>
            /// The replaceCount tag. It can be used as a reference in notify text.
            /// </summary>
            public const string ReplaceCount = "replaceCount";
            #endregion
        }
    }
}
