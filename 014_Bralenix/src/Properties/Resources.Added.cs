namespace Bralenix.Properties {
    // Strings the code names that the designer files do not hold; the texts are plain English from the keys.
    public partial class Resources {
        /// <summary>
        /// Each property looks its string up on every read, in resourceCulture or in the current UI
        /// culture when that is null. A key the resources lack gives null, not an exception.
        /// </summary>
        public static string TaskActionDetailUserControl_ListViewItem_ExportLogToFile => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_ExportLogToFile", resourceCulture);
        /// <summary>
        /// Titles of the smart filter dialog when it creates a filter and when it edits one.
        /// </summary>
        public static string SmartFilterDlg_Title_New => ResourceManager.GetString("SmartFilterDlg_Title_New", resourceCulture);
        public static string SmartFilterDlg_Title_Edit => ResourceManager.GetString("SmartFilterDlg_Title_Edit", resourceCulture);
        /// <summary>
        /// Check box texts of the device status setting dialog: "All" first, then one per status,
        /// in key order.
        /// </summary>
        public static string SendDeviceStatusSettingDlg_CheckBox_All => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_All", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_Belt => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_Belt", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_BeltEnd => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_BeltEnd", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_CoverOpen => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_CoverOpen", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_DrumStop => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_DrumStop", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_EngineerError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_EngineerError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_EngineerWarning => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_EngineerWarning", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_HardwareError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_HardwareError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_InputError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_InputError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_InstallError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_InstallError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_Jam => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_Jam", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_MemoryError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_MemoryError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_MiscellError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_MiscellError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_OutputError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_OutputError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplaceBelt => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplaceBelt", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplaceDrum => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplaceDrum", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplaceFuser => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplaceFuser", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplaceLaser => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplaceLaser", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplacePf => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplacePf", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplaceTonerInk => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplaceTonerInk", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_ReplaceWaste => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_ReplaceWaste", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_SendMail => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_SendMail", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_TonerInkLow => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_TonerInkLow", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_UserError => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_UserError", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_UserWarning => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_UserWarning", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_WasteBoxTank => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_WasteBoxTank", resourceCulture);
        public static string SendDeviceStatusSettingDlg_CheckBox_WasteTonerTank => ResourceManager.GetString("SendDeviceStatusSettingDlg_CheckBox_WasteTonerTank", resourceCulture);
        /// <summary>
        /// Text of the SMTP setting control's method text block.
        /// </summary>
        public static string SmtpSettingUserControl_TextBlock_Method_Mess => ResourceManager.GetString("SmtpSettingUserControl_TextBlock_Method_Mess", resourceCulture);
        /// <summary>
        /// Item texts of the task action list's menu, one per action on a task.
        /// </summary>
        public static string TaskActionDetailUserControl_ListViewItem_Active => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_Active", resourceCulture);
        public static string TaskActionDetailUserControl_ListViewItem_Deactive => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_Deactive", resourceCulture);
        public static string TaskActionDetailUserControl_ListViewItem_Delete => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_Delete", resourceCulture);
        public static string TaskActionDetailUserControl_ListViewItem_OpenLog => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_OpenLog", resourceCulture);
        public static string TaskActionDetailUserControl_ListViewItem_SendMail => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_SendMail", resourceCulture);
        public static string TaskActionDetailUserControl_ListViewItem_Setting => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_Setting", resourceCulture);
        public static string TaskActionDetailUserControl_ListViewItem_Stop => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_Stop", resourceCulture);
        /// <summary>
        /// Text shown with the tasks selected in the task action list.
        /// </summary>
        public static string TaskActionDetailUserControl_TextBlock_TasksSelected => ResourceManager.GetString("TaskActionDetailUserControl_TextBlock_TasksSelected", resourceCulture);
        /// <summary>
        /// Title of the task setting page.
        /// </summary>
        public static string TaskSettingPage_Title => ResourceManager.GetString("TaskSettingPage_Title", resourceCulture);
        /// <summary>
        /// Tab titles of the tasks tab control.
        /// </summary>
        public static string TasksTabUserControl_TabItem_Instant => ResourceManager.GetString("TasksTabUserControl_TabItem_Instant", resourceCulture);
        public static string TasksTabUserControl_TabItem_List => ResourceManager.GetString("TasksTabUserControl_TabItem_List", resourceCulture);
        public static string TasksTabUserControl_TabItem_Log => ResourceManager.GetString("TasksTabUserControl_TabItem_Log", resourceCulture);
        public static string TasksTabUserControl_TabItem_Notification => ResourceManager.GetString("TasksTabUserControl_TabItem_Notification", resourceCulture);
    }
}
