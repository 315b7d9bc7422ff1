namespace Bralenix.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Resources {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Bralenix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string ACAppliedInfoDlg_Text_Applied {
            get {
                return ResourceManager.GetString("ACAppliedInfoDlg_Text_Applied", resourceCulture);
            }
        }

        public static string ACAppliedInfoDlg_Text_Hint {
            get {
                return ResourceManager.GetString("ACAppliedInfoDlg_Text_Hint", resourceCulture);
            }
        }

        public static string AddToGroupsDlg_Label_Select {
            get {
                return ResourceManager.GetString("AddToGroupsDlg_Label_Select", resourceCulture);
            }
        }

        public static string AddToGroupsDlg_Title {
            get {
                return ResourceManager.GetString("AddToGroupsDlg_Title", resourceCulture);
            }
        }

        public static string AFDlg_DevicePasswordTabItemUserControl_Hint {
            get {
                return ResourceManager.GetString("AFDlg_DevicePasswordTabItemUserControl_Hint", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_Button_ShowAll {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_Button_ShowAll", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_Button_ShowLess {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_Button_ShowLess", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_AddToGroup {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_AddToGroup", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_Delete {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_Delete", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_DeleteFromAzureTable {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_DeleteFromAzureTable", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_Ews {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_Ews", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_Export {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_Export", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_MultiProfile {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_MultiProfile", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_NoProfile {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_NoProfile", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_RemoveFromGroup {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_RemoveFromGroup", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_RestoreAzureDevice {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_RestoreAzureDevice", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_Setting {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_Setting", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_TransferredFilesExport {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_TransferredFilesExport", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_Update {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_Update", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_ListViewItem_xxProfile {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_ListViewItem_xxProfile", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_TextBlock_DevicesSelected {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_TextBlock_DevicesSelected", resourceCulture);
            }
        }

        public static string AllocatedTasksUserControl_TextBlock_InstantTask {
            get {
                return ResourceManager.GetString("AllocatedTasksUserControl_TextBlock_InstantTask", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_AzureConnect {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_AzureConnect", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Backup {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Backup", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Discovery {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Discovery", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Email {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Email", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_General {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_General", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Information {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Information", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_List {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_List", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_ListError {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_ListError", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Log {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Log", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Network {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Network", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Notification {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Notification", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Security {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Security", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Solution {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Solution", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_TabItem_Tools {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Tools", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_Title {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_Title", resourceCulture);
            }
        }

        public static string ApplicationSettingsDlg_Title_Client {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_Title_Client", resourceCulture);
            }
        }

        public static string AutoconfigurationProgress_TextBlock_Autoconfiguration {
            get {
                return ResourceManager.GetString("AutoconfigurationProgress_TextBlock_Autoconfiguration", resourceCulture);
            }
        }

        public static string AutoconfigurationProgress_TextBlock_ErrorDevices {
            get {
                return ResourceManager.GetString("AutoconfigurationProgress_TextBlock_ErrorDevices", resourceCulture);
            }
        }

        public static string AutoconfigurationProgress_TextBlock_IgnoredDevices {
            get {
                return ResourceManager.GetString("AutoconfigurationProgress_TextBlock_IgnoredDevices", resourceCulture);
            }
        }

        public static string AutoconfigurationProgress_TextBlock_LastApply {
            get {
                return ResourceManager.GetString("AutoconfigurationProgress_TextBlock_LastApply", resourceCulture);
            }
        }

        public static string AutoconfigurationProgress_TextBlock_NoTask {
            get {
                return ResourceManager.GetString("AutoconfigurationProgress_TextBlock_NoTask", resourceCulture);
            }
        }

        public static string AzureConnectDialog_CheckBox_Enable {
            get {
                return ResourceManager.GetString("AzureConnectDialog_CheckBox_Enable", resourceCulture);
            }
        }

        public static string AzureConnectDialog_TextBlock_Azure {
            get {
                return ResourceManager.GetString("AzureConnectDialog_TextBlock_Azure", resourceCulture);
            }
        }

        public static string AzureConnectDialog_TextBlock_BlobUri {
            get {
                return ResourceManager.GetString("AzureConnectDialog_TextBlock_BlobUri", resourceCulture);
            }
        }

        public static string AzureConnectDialog_TextBlock_SharedAccessSign {
            get {
                return ResourceManager.GetString("AzureConnectDialog_TextBlock_SharedAccessSign", resourceCulture);
            }
        }

        public static string AzureConnectDialog_TextBlock_SharedAccessSign_Info {
            get {
                return ResourceManager.GetString("AzureConnectDialog_TextBlock_SharedAccessSign_Info", resourceCulture);
            }
        }

        public static string AzureConnectDialog_TextBlock_TableUri {
            get {
                return ResourceManager.GetString("AzureConnectDialog_TextBlock_TableUri", resourceCulture);
            }
        }

        public static string AzureConnectDialog_Title {
            get {
                return ResourceManager.GetString("AzureConnectDialog_Title", resourceCulture);
            }
        }

        public static string AzureProfileDialog_Button_Upload {
            get {
                return ResourceManager.GetString("AzureProfileDialog_Button_Upload", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_AzureCommon {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_AzureCommon", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_ClientRefresh {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_ClientRefresh", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_Every {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_Every", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_Log {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_Log", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_Minutes {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_Minutes", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_Network {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_Network", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_Polling {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_Polling", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_ProfileName {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_ProfileName", resourceCulture);
            }
        }

        public static string AzureProfileDialog_TextBlock_USB {
            get {
                return ResourceManager.GetString("AzureProfileDialog_TextBlock_USB", resourceCulture);
            }
        }

        public static string AzureProfileDialog_Title {
            get {
                return ResourceManager.GetString("AzureProfileDialog_Title", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Button_CheckConnection {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Button_CheckConnection", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Checkbox_Enable {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Checkbox_Enable", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Checkbox_SharedAccessSign {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Checkbox_SharedAccessSign", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_Azure {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_Azure", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_AzureCommon {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_AzureCommon", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_AzurePollingPeriod {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_AzurePollingPeriod", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_AzureProfile {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_AzureProfile", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_BlobUri {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_BlobUri", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_ClientRefreshPeriod {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_ClientRefreshPeriod", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_ClientSettings {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_ClientSettings", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_DeviceLogPeriod {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_DeviceLogPeriod", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_Every {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_Every", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_Minutes {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_Minutes", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_Name {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_Name", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_Network {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_Network", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_TableUri {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_TableUri", resourceCulture);
            }
        }

        public static string AzureProfileUserControl_Textblock_USB {
            get {
                return ResourceManager.GetString("AzureProfileUserControl_Textblock_USB", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_AddressBook {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_AddressBook", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Admin {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Admin", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Copy {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Copy", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Display {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Display", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Exclude {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Exclude", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Fax {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Fax", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_General {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_General", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Network {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Network", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Printer {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Printer", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_CheckBox_Scan {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_CheckBox_Scan", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_Label_Setting {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_Label_Setting", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_RadioButton_All {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_RadioButton_All", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_RadioButton_Selected {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_RadioButton_Selected", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_TextBlock_Colon {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_TextBlock_Colon", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_TextBlock_Explanation {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_TextBlock_Explanation", resourceCulture);
            }
        }

        public static string BackupDeviceSettingsUserControl_TextBlock_Hint {
            get {
                return ResourceManager.GetString("BackupDeviceSettingsUserControl_TextBlock_Hint", resourceCulture);
            }
        }

        public static string BackupRestoreProgressDlg_TextBlock_Create {
            get {
                return ResourceManager.GetString("BackupRestoreProgressDlg_TextBlock_Create", resourceCulture);
            }
        }

        public static string BackupRestoreProgressDlg_TextBlock_Import {
            get {
                return ResourceManager.GetString("BackupRestoreProgressDlg_TextBlock_Import", resourceCulture);
            }
        }

        public static string BackupRestoreSettingUserControl_Button_Create {
            get {
                return ResourceManager.GetString("BackupRestoreSettingUserControl_Button_Create", resourceCulture);
            }
        }

        public static string BackupRestoreSettingUserControl_Button_Import {
            get {
                return ResourceManager.GetString("BackupRestoreSettingUserControl_Button_Import", resourceCulture);
            }
        }

        public static string BackupRestoreSettingUserControl_TextBlock_BackupAppli {
            get {
                return ResourceManager.GetString("BackupRestoreSettingUserControl_TextBlock_BackupAppli", resourceCulture);
            }
        }

        public static string BackupRestoreSettingUserControl_TextBlock_BackupSetting {
            get {
                return ResourceManager.GetString("BackupRestoreSettingUserControl_TextBlock_BackupSetting", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_Button_Update {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_Button_Update", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_TextBlock_CheckFailed {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_TextBlock_CheckFailed", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_TextBlock_Checking {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_TextBlock_Checking", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_TextBlock_Download {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_TextBlock_Download", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_TextBlock_DownloadFailed {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_TextBlock_DownloadFailed", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_TextBlock_DownloadSucced {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_TextBlock_DownloadSucced", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_TextBlock_NeedTo {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_TextBlock_NeedTo", resourceCulture);
            }
        }

        public static string CheckingAppliUpdateDlg_Title {
            get {
                return ResourceManager.GetString("CheckingAppliUpdateDlg_Title", resourceCulture);
            }
        }

        public static string ClientDetailWindow_Title {
            get {
                return ResourceManager.GetString("ClientDetailWindow_Title", resourceCulture);
            }
        }

        public static string ClientMaintenanceInfoUserControl_TextBlock_LatestSoftwareApplied {
            get {
                return ResourceManager.GetString("ClientMaintenanceInfoUserControl_TextBlock_LatestSoftwareApplied", resourceCulture);
            }
        }

        public static string ClientMaintenanceInfoUserControl_TextBlock_PleaseUpdateSoftware {
            get {
                return ResourceManager.GetString("ClientMaintenanceInfoUserControl_TextBlock_PleaseUpdateSoftware", resourceCulture);
            }
        }

        public static string ClientMaintenanceInfoUserControl_TextBlock_RunningOutdatedSoftware {
            get {
                return ResourceManager.GetString("ClientMaintenanceInfoUserControl_TextBlock_RunningOutdatedSoftware", resourceCulture);
            }
        }

        public static string ClientSummaryUserControl_TextBlock_ClientSummary {
            get {
                return ResourceManager.GetString("ClientSummaryUserControl_TextBlock_ClientSummary", resourceCulture);
            }
        }

        public static string ClientTab_Action_ChangeSettingLockPassword {
            get {
                return ResourceManager.GetString("ClientTab_Action_ChangeSettingLockPassword", resourceCulture);
            }
        }

        public static string ClientTab_Action_DeleteFromAzureTable {
            get {
                return ResourceManager.GetString("ClientTab_Action_DeleteFromAzureTable", resourceCulture);
            }
        }

        public static string ClientTab_Action_RequestToDiscover {
            get {
                return ResourceManager.GetString("ClientTab_Action_RequestToDiscover", resourceCulture);
            }
        }

        public static string ClientTab_Action_UpdateSasKey {
            get {
                return ResourceManager.GetString("ClientTab_Action_UpdateSasKey", resourceCulture);
            }
        }

        public static string ClientTab_DataGridHeader_ClientName {
            get {
                return ResourceManager.GetString("ClientTab_DataGridHeader_ClientName", resourceCulture);
            }
        }

        public static string ClientTab_DataGridHeader_Devices {
            get {
                return ResourceManager.GetString("ClientTab_DataGridHeader_Devices", resourceCulture);
            }
        }

        public static string ClientTab_DataGridHeader_LastUpdate {
            get {
                return ResourceManager.GetString("ClientTab_DataGridHeader_LastUpdate", resourceCulture);
            }
        }

        public static string ClientTab_DataGridHeader_Profile {
            get {
                return ResourceManager.GetString("ClientTab_DataGridHeader_Profile", resourceCulture);
            }
        }

        public static string ClientTab_DataGridHeader_Version {
            get {
                return ResourceManager.GetString("ClientTab_DataGridHeader_Version", resourceCulture);
            }
        }

        public static string ClientTab_ListView_AllClient {
            get {
                return ResourceManager.GetString("ClientTab_ListView_AllClient", resourceCulture);
            }
        }

        public static string ClientTab_ListView_AzureProfile {
            get {
                return ResourceManager.GetString("ClientTab_ListView_AzureProfile", resourceCulture);
            }
        }

        public static string ClientTab_RightPanel_ClientsSelected {
            get {
                return ResourceManager.GetString("ClientTab_RightPanel_ClientsSelected", resourceCulture);
            }
        }

        public static string ClientTab_RightPanel_Devices {
            get {
                return ResourceManager.GetString("ClientTab_RightPanel_Devices", resourceCulture);
            }
        }

        public static string ClientTab_RightPanel_LastUpdate {
            get {
                return ResourceManager.GetString("ClientTab_RightPanel_LastUpdate", resourceCulture);
            }
        }

        public static string ClientTab_RightPanel_Profile {
            get {
                return ResourceManager.GetString("ClientTab_RightPanel_Profile", resourceCulture);
            }
        }

        public static string ClientTab_RightPanel_Settings {
            get {
                return ResourceManager.GetString("ClientTab_RightPanel_Settings", resourceCulture);
            }
        }

        public static string Color_Status_Ink {
            get {
                return ResourceManager.GetString("Color_Status_Ink", resourceCulture);
            }
        }

        public static string Color_Status_Toner {
            get {
                return ResourceManager.GetString("Color_Status_Toner", resourceCulture);
            }
        }

        public static string ColumnSettingsDlg_Button_Reset {
            get {
                return ResourceManager.GetString("ColumnSettingsDlg_Button_Reset", resourceCulture);
            }
        }

        public static string ColumnSettingsDlg_Title {
            get {
                return ResourceManager.GetString("ColumnSettingsDlg_Title", resourceCulture);
            }
        }

        public static string Common_Action_Details {
            get {
                return ResourceManager.GetString("Common_Action_Details", resourceCulture);
            }
        }

        public static string Common_Action_Ignore {
            get {
                return ResourceManager.GetString("Common_Action_Ignore", resourceCulture);
            }
        }

        public static string Common_Action_Resum {
            get {
                return ResourceManager.GetString("Common_Action_Resum", resourceCulture);
            }
        }

        public static string Common_Action_RunNow {
            get {
                return ResourceManager.GetString("Common_Action_RunNow", resourceCulture);
            }
        }

        public static string Common_ACType_ActivateSolutions {
            get {
                return ResourceManager.GetString("Common_ACType_ActivateSolutions", resourceCulture);
            }
        }

        public static string Common_ACType_ActivateSolutions_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_ActivateSolutions_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_AddToGroup {
            get {
                return ResourceManager.GetString("Common_ACType_AddToGroup", resourceCulture);
            }
        }

        public static string Common_ACType_AddToGroup_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_AddToGroup_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_ApplyProfiles {
            get {
                return ResourceManager.GetString("Common_ACType_ApplyProfiles", resourceCulture);
            }
        }

        public static string Common_ACType_ApplyProfiles_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_ApplyProfiles_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_BrotherOnlineRegistration {
            get {
                return ResourceManager.GetString("Common_ACType_BrotherOnlineRegistration", resourceCulture);
            }
        }

        public static string Common_ACType_BrotherOnlineRegistration_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_BrotherOnlineRegistration_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_DevicePassword {
            get {
                return ResourceManager.GetString("Common_ACType_DevicePassword", resourceCulture);
            }
        }

        public static string Common_ACType_DevicePassword_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_DevicePassword_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_SendCustomUiFile {
            get {
                return ResourceManager.GetString("Common_ACType_SendCustomUiFile", resourceCulture);
            }
        }

        public static string Common_ACType_SendCustomUiFile_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_SendCustomUiFile_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_SendFiles {
            get {
                return ResourceManager.GetString("Common_ACType_SendFiles", resourceCulture);
            }
        }

        public static string Common_ACType_SendFiles_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_SendFiles_Mess", resourceCulture);
            }
        }

        public static string Common_ACType_UpdateFirmware {
            get {
                return ResourceManager.GetString("Common_ACType_UpdateFirmware", resourceCulture);
            }
        }

        public static string Common_ACType_UpdateFirmware_Mess {
            get {
                return ResourceManager.GetString("Common_ACType_UpdateFirmware_Mess", resourceCulture);
            }
        }

        public static string Common_Application_Title {
            get {
                return ResourceManager.GetString("Common_Application_Title", resourceCulture);
            }
        }

        public static string Common_Application_Title_Client {
            get {
                return ResourceManager.GetString("Common_Application_Title_Client", resourceCulture);
            }
        }

        public static string Common_BatteryHealthLevel_BatteryNotInstalled {
            get {
                return ResourceManager.GetString("Common_BatteryHealthLevel_BatteryNotInstalled", resourceCulture);
            }
        }

        public static string Common_BatteryHealthLevel_Excellent {
            get {
                return ResourceManager.GetString("Common_BatteryHealthLevel_Excellent", resourceCulture);
            }
        }

        public static string Common_BatteryHealthLevel_Good {
            get {
                return ResourceManager.GetString("Common_BatteryHealthLevel_Good", resourceCulture);
            }
        }

        public static string Common_BatteryHealthLevel_PoorReplaceSoon {
            get {
                return ResourceManager.GetString("Common_BatteryHealthLevel_PoorReplaceSoon", resourceCulture);
            }
        }

        public static string Common_BatteryHealthLevel_VeryPoorReplaceBattery {
            get {
                return ResourceManager.GetString("Common_BatteryHealthLevel_VeryPoorReplaceBattery", resourceCulture);
            }
        }

        public static string Common_BatteryLevel_BatteryNotInstalled {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_BatteryNotInstalled", resourceCulture);
            }
        }

        public static string Common_BatteryLevel_Full {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_Full", resourceCulture);
            }
        }
    }
}
