namespace Bralenix.Properties {
    public partial class Resources {
        
        public static string Common_Text_StartTime_Mess {
            get {
                return ResourceManager.GetString("Common_Text_StartTime_Mess", resourceCulture);
            }
        }
        
        public static string Common_Text_Task {
            get {
                return ResourceManager.GetString("Common_Text_Task", resourceCulture);
            }
        }
        
        public static string Common_Text_UpdateToLatest {
            get {
                return ResourceManager.GetString("Common_Text_UpdateToLatest", resourceCulture);
            }
        }
        
        public static string Common_Text_UpdateToLatest_Mess2 {
            get {
                return ResourceManager.GetString("Common_Text_UpdateToLatest_Mess2", resourceCulture);
            }
        }
        
        public static string Common_Text_UseProxyServer_Mess {
            get {
                return ResourceManager.GetString("Common_Text_UseProxyServer_Mess", resourceCulture);
            }
        }
        
        public static string Common_Text_UserName_Mess {
            get {
                return ResourceManager.GetString("Common_Text_UserName_Mess", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Fri {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Fri", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Mon {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Mon", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Sat {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Sat", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Sun {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Sun", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Thu {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Thu", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Tue {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Tue", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekday_Wed {
            get {
                return ResourceManager.GetString("Common_Text_Weekday_Wed", resourceCulture);
            }
        }
        
        public static string Common_Text_Weekly_Mess {
            get {
                return ResourceManager.GetString("Common_Text_Weekly_Mess", resourceCulture);
            }
        }
        
        public static string Common_TextBlock_ProfileName {
            get {
                return ResourceManager.GetString("Common_TextBlock_ProfileName", resourceCulture);
            }
        }
        
        public static string Common_TextBlock_ProfileName_Mess {
            get {
                return ResourceManager.GetString("Common_TextBlock_ProfileName_Mess", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_Add {
            get {
                return ResourceManager.GetString("Common_ToolTip_Add", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_AzureStatus_Active {
            get {
                return ResourceManager.GetString("Common_ToolTip_AzureStatus_Active", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_AzureStatus_Inactive {
            get {
                return ResourceManager.GetString("Common_ToolTip_AzureStatus_Inactive", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_AzureStatus_ServerDisconnect {
            get {
                return ResourceManager.GetString("Common_ToolTip_AzureStatus_ServerDisconnect", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_Delete {
            get {
                return ResourceManager.GetString("Common_ToolTip_Delete", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_Edit {
            get {
                return ResourceManager.GetString("Common_ToolTip_Edit", resourceCulture);
            }
        }
        
        public static string Common_ToolTip_MediaSetting {
            get {
                return ResourceManager.GetString("Common_ToolTip_MediaSetting", resourceCulture);
            }
        }
        
        public static string CompletedTaskDetailUserControl_TextBlock_TaskLog {
            get {
                return ResourceManager.GetString("CompletedTaskDetailUserControl_TextBlock_TaskLog", resourceCulture);
            }
        }
        
        public static string CompletedTaskDetailUserControl_WaterMarkTextBox_Search {
            get {
                return ResourceManager.GetString("CompletedTaskDetailUserControl_WaterMarkTextBox_Search", resourceCulture);
            }
        }
        
        public static string ConditionDlg_Button_Import {
            get {
                return ResourceManager.GetString("ConditionDlg_Button_Import", resourceCulture);
            }
        }
        
        public static string ConditionDlg_TextBlock_Hint {
            get {
                return ResourceManager.GetString("ConditionDlg_TextBlock_Hint", resourceCulture);
            }
        }
        
        public static string ConsumableReplacementWindow_Title {
            get {
                return ResourceManager.GetString("ConsumableReplacementWindow_Title", resourceCulture);
            }
        }
        
        public static string ConsumablesInformationUserControl_TextBlock_NoNeed {
            get {
                return ResourceManager.GetString("ConsumablesInformationUserControl_TextBlock_NoNeed", resourceCulture);
            }
        }
        
        public static string ConsumablesInformationUserControl_TextBlock_Ohterconsumables {
            get {
                return ResourceManager.GetString("ConsumablesInformationUserControl_TextBlock_Ohterconsumables", resourceCulture);
            }
        }
        
        public static string ConsumablesInformationUserControl_TextBlock_Tonerinkreplacement {
            get {
                return ResourceManager.GetString("ConsumablesInformationUserControl_TextBlock_Tonerinkreplacement", resourceCulture);
            }
        }
        
        public static string CustomPeriodDialog_CustomTimeRange {
            get {
                return ResourceManager.GetString("CustomPeriodDialog_CustomTimeRange", resourceCulture);
            }
        }
        
        public static string CustomPeriodDialog_TextBlock_ErrorMessage {
            get {
                return ResourceManager.GetString("CustomPeriodDialog_TextBlock_ErrorMessage", resourceCulture);
            }
        }
        
        public static string CustomPeriodDialog_Title {
            get {
                return ResourceManager.GetString("CustomPeriodDialog_Title", resourceCulture);
            }
        }
        
        public static string CustomUIWriteLockUserControl_RadioButton_Lock {
            get {
                return ResourceManager.GetString("CustomUIWriteLockUserControl_RadioButton_Lock", resourceCulture);
            }
        }
        
        public static string CustomUIWriteLockUserControl_RadioButton_Unlock {
            get {
                return ResourceManager.GetString("CustomUIWriteLockUserControl_RadioButton_Unlock", resourceCulture);
            }
        }
        
        public static string DashboardUserControl_TextBlock_Consumablesinformation {
            get {
                return ResourceManager.GetString("DashboardUserControl_TextBlock_Consumablesinformation", resourceCulture);
            }
        }
        
        public static string DashboardUserControl_TextBlock_Devicestatus {
            get {
                return ResourceManager.GetString("DashboardUserControl_TextBlock_Devicestatus", resourceCulture);
            }
        }
        
        public static string DashboardUserControl_TextBlock_Devicesummary {
            get {
                return ResourceManager.GetString("DashboardUserControl_TextBlock_Devicesummary", resourceCulture);
            }
        }
        
        public static string DashboardUserControl_TextBlock_MachineDetectionStatus {
            get {
                return ResourceManager.GetString("DashboardUserControl_TextBlock_MachineDetectionStatus", resourceCulture);
            }
        }
        
        public static string DashboardUserControl_TextBlock_Overall {
            get {
                return ResourceManager.GetString("DashboardUserControl_TextBlock_Overall", resourceCulture);
            }
        }
        
        public static string DeviceDetailsDlg_Title {
            get {
                return ResourceManager.GetString("DeviceDetailsDlg_Title", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_ComboboxItem_TimeRange_Custom {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_ComboboxItem_TimeRange_Custom", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_ComboboxItem_TimeRange_last14days {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_ComboboxItem_TimeRange_last14days", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_ComboboxItem_TimeRange_last30days {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_ComboboxItem_TimeRange_last30days", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_ComboboxItem_TimeRange_last7days {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_ComboboxItem_TimeRange_last7days", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_TextBlock_ConnectionErrorDuration {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_TextBlock_ConnectionErrorDuration", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_TextBlock_ConnectionErrorPeriod {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_TextBlock_ConnectionErrorPeriod", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_TextBlock_DiscoveredDevices {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_TextBlock_DiscoveredDevices", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_TextBlock_NoError {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_TextBlock_NoError", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_TextBlock_TimeRange {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_TextBlock_TimeRange", resourceCulture);
            }
        }
        
        public static string DeviceDetectionStatus_TextBlock_Today {
            get {
                return ResourceManager.GetString("DeviceDetectionStatus_TextBlock_Today", resourceCulture);
            }
        }
        
        public static string DeviceDiscoveryScheduleUserControl_CheckBox_StartupDiscover {
            get {
                return ResourceManager.GetString("DeviceDiscoveryScheduleUserControl_CheckBox_StartupDiscover", resourceCulture);
            }
        }
        
        public static string DeviceDiscoveryUserControl_TabItem_Method {
            get {
                return ResourceManager.GetString("DeviceDiscoveryUserControl_TabItem_Method", resourceCulture);
            }
        }
        
        public static string DeviceDiscoveryUserControl_TabItem_Schedule {
            get {
                return ResourceManager.GetString("DeviceDiscoveryUserControl_TabItem_Schedule", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_Button_SmartFilters {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_Button_SmartFilters", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_ListView_AllDevices {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_ListView_AllDevices", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_MenuItem_Connection {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_MenuItem_Connection", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_MenuItem_Export {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_MenuItem_Export", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_MenuItem_Profile {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_MenuItem_Profile", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_AzureProfile {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_AzureProfile", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_Client {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_Client", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_ClientCloudConnectionDeleted {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_ClientCloudConnectionDeleted", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_Connector {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_Connector", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_DeletedDevices {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_DeletedDevices", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_Groups {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_Groups", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_MasterDeleted {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_MasterDeleted", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_TextBlock_SmartFilters {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_TextBlock_SmartFilters", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_ToolTip_Hide {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_ToolTip_Hide", resourceCulture);
            }
        }
        
        public static string DeviceGroupsUserControl_ToolTip_Show {
            get {
                return ResourceManager.GetString("DeviceGroupsUserControl_ToolTip_Show", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_AddToGroup {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_AddToGroup", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Backup {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Backup", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Delete {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Delete", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_DeleteFromAzureTable {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_DeleteFromAzureTable", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Edit {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Edit", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Ews {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Ews", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Export {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Export", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_FirmwareUpdate {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_FirmwareUpdate", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Log {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Log", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Notification {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Notification", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_PasswordSetting {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_PasswordSetting", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Reboot {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Reboot", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_RemotePanel {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_RemotePanel", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_RemoveFromGroup {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_RemoveFromGroup", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Reset {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Reset", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_RestoreAzureDevice {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_RestoreAzureDevice", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_SendFile {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_SendFile", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_Solution {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_Solution", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_TransferredFilesExport {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_TransferredFilesExport", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ContextMenuItem_WithEditor {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ContextMenuItem_WithEditor", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_TextBlock_NoDevices {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_TextBlock_NoDevices", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_TextBlock_NoDevices_Hint {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_TextBlock_NoDevices_Hint", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ToolTip_Attention {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ToolTip_Attention", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ToolTip_ConnectionError {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ToolTip_ConnectionError", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ToolTip_Error {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ToolTip_Error", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ToolTip_Ready {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ToolTip_Ready", resourceCulture);
            }
        }
        
        public static string DeviceListDataGrid_ToolTip_Unconfigured {
            get {
                return ResourceManager.GetString("DeviceListDataGrid_ToolTip_Unconfigured", resourceCulture);
            }
        }
        
        public static string DeviceMasterSettingsDlg_Text_Template {
            get {
                return ResourceManager.GetString("DeviceMasterSettingsDlg_Text_Template", resourceCulture);
            }
        }
        
        public static string DeviceMasterSettingsDlg_Text_UpdateToLatest {
            get {
                return ResourceManager.GetString("DeviceMasterSettingsDlg_Text_UpdateToLatest", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ComboBoxItem_All {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ComboBoxItem_All", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ComboBoxItem_Attention {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ComboBoxItem_Attention", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ComboBoxItem_ConnectionError {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ComboBoxItem_ConnectionError", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ComboBoxItem_Error {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ComboBoxItem_Error", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ComboBoxItem_Ready {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ComboBoxItem_Ready", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ComboBoxItem_Unconfigured {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ComboBoxItem_Unconfigured", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_MenuItem_Add {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_MenuItem_Add", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_MenuItem_Discover {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_MenuItem_Discover", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ToolTip_ColumnSetting {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ToolTip_ColumnSetting", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ToolTip_Discover {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ToolTip_Discover", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_ToolTip_Refresh {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_ToolTip_Refresh", resourceCulture);
            }
        }
        
        public static string DeviceTabUserControl_WaterMarkTextBox_Search {
            get {
                return ResourceManager.GetString("DeviceTabUserControl_WaterMarkTextBox_Search", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_CheckBox_BootMethod {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_CheckBox_BootMethod", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_CheckBox_Contact {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_CheckBox_Contact", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_CheckBox_Location {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_CheckBox_Location", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_CheckBox_NodeName {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_CheckBox_NodeName", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_Label_Gateway {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_Label_Gateway", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_Label_Ip {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_Label_Ip", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_Label_SubnetMask {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_Label_SubnetMask", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_RadioButton_Auto {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_RadioButton_Auto", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_RadioButton_Bootp {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_RadioButton_Bootp", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_RadioButton_Dhcp {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_RadioButton_Dhcp", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_RadioButton_Rarp {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_RadioButton_Rarp", resourceCulture);
            }
        }
        
        public static string EditDeviceSettingsUserControl_RadioButton_Static {
            get {
                return ResourceManager.GetString("EditDeviceSettingsUserControl_RadioButton_Static", resourceCulture);
            }
        }
        
        public static string EditGroupDlg_CheckBox_Hint {
            get {
                return ResourceManager.GetString("EditGroupDlg_CheckBox_Hint", resourceCulture);
            }
        }
        
        public static string EditGroupDlg_Lable_Name {
            get {
                return ResourceManager.GetString("EditGroupDlg_Lable_Name", resourceCulture);
            }
        }
        
        public static string EditGroupDlg_SubGroup_Name {
            get {
                return ResourceManager.GetString("EditGroupDlg_SubGroup_Name", resourceCulture);
            }
        }
        
        public static string EditGroupDlg_Title_Rename {
            get {
                return ResourceManager.GetString("EditGroupDlg_Title_Rename", resourceCulture);
            }
        }
        
        public static string EditSettingsWithEditorUserControl_TextBlock_Hint {
            get {
                return ResourceManager.GetString("EditSettingsWithEditorUserControl_TextBlock_Hint", resourceCulture);
            }
        }
        
        public static string Email_Sever_Settings_Authentication_Method {
            get {
                return ResourceManager.GetString("Email_Sever_Settings_Authentication_Method", resourceCulture);
            }
        }
        
        public static string Email_Sever_Settings_OAuth_Method {
            get {
                return ResourceManager.GetString("Email_Sever_Settings_OAuth_Method", resourceCulture);
            }
        }
        
        public static string Email_Sever_Settings_SMTP_Method {
            get {
                return ResourceManager.GetString("Email_Sever_Settings_SMTP_Method", resourceCulture);
            }
        }
        
        public static string Email_Sever_Settings_Time_Out {
            get {
                return ResourceManager.GetString("Email_Sever_Settings_Time_Out", resourceCulture);
            }
        }
        
        public static string Email_Sever_Settings_Using_OAuth {
            get {
                return ResourceManager.GetString("Email_Sever_Settings_Using_OAuth", resourceCulture);
            }
        }
        
        public static string Email_Sever_Settings_Using_SMTP {
            get {
                return ResourceManager.GetString("Email_Sever_Settings_Using_SMTP", resourceCulture);
            }
        }
        
        public static string EmailSettingsDlg_TextBlock_Address {
            get {
                return ResourceManager.GetString("EmailSettingsDlg_TextBlock_Address", resourceCulture);
            }
        }
        
        public static string EmailSettingsDlg_Title {
            get {
                return ResourceManager.GetString("EmailSettingsDlg_Title", resourceCulture);
            }
        }
        
        public static string EnterPasswordDlg_TextBlock_ClientSettingLockPassword {
            get {
                return ResourceManager.GetString("EnterPasswordDlg_TextBlock_ClientSettingLockPassword", resourceCulture);
            }
        }
        
        public static string EnterPasswordDlg_TextBlock_CreateClientSettingLockPassword {
            get {
                return ResourceManager.GetString("EnterPasswordDlg_TextBlock_CreateClientSettingLockPassword", resourceCulture);
            }
        }
        
        public static string EnterPasswordDlg_TextBlock_Password {
            get {
                return ResourceManager.GetString("EnterPasswordDlg_TextBlock_Password", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateUserControl_Label_DoUpdate {
            get {
                return ResourceManager.GetString("FirmwareUpdateUserControl_Label_DoUpdate", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateUserControl_TextBlock_Hint {
            get {
                return ResourceManager.GetString("FirmwareUpdateUserControl_TextBlock_Hint", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Button_Unlock {
            get {
                return ResourceManager.GetString("GeneralUserControl_Button_Unlock", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_CheckBox_Hint {
            get {
                return ResourceManager.GetString("GeneralUserControl_CheckBox_Hint", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_CsvDelimiter_Item_Colon {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_CsvDelimiter_Item_Colon", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_CsvDelimiter_Item_Comma {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_CsvDelimiter_Item_Comma", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_CsvDelimiter_Item_Equal {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_CsvDelimiter_Item_Equal", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_CsvDelimiter_Item_Semicolon {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_CsvDelimiter_Item_Semicolon", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_CsvDelimiter_Item_Space {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_CsvDelimiter_Item_Space", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_CsvDelimiter_Item_Tab {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_CsvDelimiter_Item_Tab", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_DeviceCommType_Item_IpAddr {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_DeviceCommType_Item_IpAddr", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_ComboBox_DeviceCommType_Item_NodeName {
            get {
                return ResourceManager.GetString("GeneralUserControl_ComboBox_DeviceCommType_Item_NodeName", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_ClientSettingLock {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_ClientSettingLock", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_ClientSettingLockMess {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_ClientSettingLockMess", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_CsvDelimiter {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_CsvDelimiter", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_DeviceCommType {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_DeviceCommType", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_DeviceCommType_Hint {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_DeviceCommType_Hint", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_Every {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_Every", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_Minute {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_Minute", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_Network {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_Network", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_Period {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_Period", resourceCulture);
            }
        }
        
        public static string GeneralUserControl_Label_Refresh {
            get {
                return ResourceManager.GetString("GeneralUserControl_Label_Refresh", resourceCulture);
            }
        }
    }
}
