namespace Bralenix.Properties {
    public partial class Resources {

        public static string Message_Info_PasswordNotSet {
            get {
                return ResourceManager.GetString("Message_Info_PasswordNotSet", resourceCulture);
            }
        }
        
        public static string Message_Info_SaveApplicationLogSucceed {
            get {
                return ResourceManager.GetString("Message_Info_SaveApplicationLogSucceed", resourceCulture);
            }
        }
        
        public static string Message_Info_ShutDown {
            get {
                return ResourceManager.GetString("Message_Info_ShutDown", resourceCulture);
            }
        }
        
        public static string Message_Info_SmtpSuccess {
            get {
                return ResourceManager.GetString("Message_Info_SmtpSuccess", resourceCulture);
            }
        }
        
        public static string Message_Info_StopAllTask {
            get {
                return ResourceManager.GetString("Message_Info_StopAllTask", resourceCulture);
            }
        }
        
        public static string Message_Info_StopEditInSettingFileEditorTaskOnClosing {
            get {
                return ResourceManager.GetString("Message_Info_StopEditInSettingFileEditorTaskOnClosing", resourceCulture);
            }
        }
        
        public static string Message_Info_StopRemotePanelTaskOnClosing {
            get {
                return ResourceManager.GetString("Message_Info_StopRemotePanelTaskOnClosing", resourceCulture);
            }
        }
        
        public static string Message_Info_StopTask {
            get {
                return ResourceManager.GetString("Message_Info_StopTask", resourceCulture);
            }
        }
        
        public static string NavigationBar_ToolTip_Back {
            get {
                return ResourceManager.GetString("NavigationBar_ToolTip_Back", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_RadioButton_Auto {
            get {
                return ResourceManager.GetString("NetworkUserControl_RadioButton_Auto", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_RadioButton_Manual {
            get {
                return ResourceManager.GetString("NetworkUserControl_RadioButton_Manual", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_RadioButton_V1 {
            get {
                return ResourceManager.GetString("NetworkUserControl_RadioButton_V1", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_RadioButton_V1V3 {
            get {
                return ResourceManager.GetString("NetworkUserControl_RadioButton_V1V3", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_RadioButton_V3 {
            get {
                return ResourceManager.GetString("NetworkUserControl_RadioButton_V3", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TabItem_Proxy {
            get {
                return ResourceManager.GetString("NetworkUserControl_TabItem_Proxy", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TabItem_Snmp {
            get {
                return ResourceManager.GetString("NetworkUserControl_TabItem_Snmp", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_CommName {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_CommName", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_Get {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Get", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_Retry {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Retry", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_Seconds {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Seconds", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_Set {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Set", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_SnmpVer {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_SnmpVer", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_Timeout {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Timeout", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_V1Setting {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_V1Setting", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_V3Setting {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_V3Setting", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_V3Setting_Mess {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_V3Setting_Mess", resourceCulture);
            }
        }
        
        public static string NewAutoConfigPage_Text_StartTime {
            get {
                return ResourceManager.GetString("NewAutoConfigPage_Text_StartTime", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Button_Create {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Button_Create", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Column_Ip {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Column_Ip", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Column_Mac {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Column_Mac", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Column_ModelName {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Column_ModelName", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Column_NodeName {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Column_NodeName", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Column_Serial {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Column_Serial", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_Column_SmartFilter {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_Column_SmartFilter", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionPage_TextBlock_Name {
            get {
                return ResourceManager.GetString("NewDiscoveryActionPage_TextBlock_Name", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_Button_Setting {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_Button_Setting", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_MenuItem_AddToGroup_Mess {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_MenuItem_AddToGroup_Mess", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_MenuItem_Log {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_MenuItem_Log", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_MenuItem_Log_Mess {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_MenuItem_Log_Mess", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_MenuItem_Notification {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_MenuItem_Notification", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_MenuItem_Notification_Mess {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_MenuItem_Notification_Mess", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_TextBlock_Hint {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_TextBlock_Hint", resourceCulture);
            }
        }
        
        public static string NewDiscoveryActionUserControl_TextBlock_Schedule {
            get {
                return ResourceManager.GetString("NewDiscoveryActionUserControl_TextBlock_Schedule", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_BeltNearEnd {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_BeltNearEnd", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_DeveloperNearEnd {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_DeveloperNearEnd", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_DrumStop {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_DrumStop", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplaceBelt {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplaceBelt", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplaceFuser {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplaceFuser", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplaceLaser {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplaceLaser", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplacePFKit1 {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplacePFKit1", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplacePFKit2 {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplacePFKit2", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplacePFKit3 {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplacePFKit3", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplacePFKit4 {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplacePFKit4", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplacePFKit5 {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplacePFKit5", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_ReplacePFKitMP {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_ReplacePFKitMP", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_WasteTonerTankAlert {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_WasteTonerTankAlert", resourceCulture);
            }
        }
        
        public static string Ntf_Mail_Title_WasteTonerTankReplace {
            get {
                return ResourceManager.GetString("Ntf_Mail_Title_WasteTonerTankReplace", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_SIGNING_IN {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_SIGNING_IN", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_Button_Import {
            get {
                return ResourceManager.GetString("OpenFileDlg_Button_Import", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_Title_AnalysisData {
            get {
                return ResourceManager.GetString("OpenFileDlg_Title_AnalysisData", resourceCulture);
            }
        }
        
        public static string OpenFileDlg_Title_Import2 {
            get {
                return ResourceManager.GetString("OpenFileDlg_Title_Import2", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Belt {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Belt", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Drum {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Drum", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Fuser {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Fuser", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Laser {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Laser", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Pfkit {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Pfkit", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Pfkit1 {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Pfkit1", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Pfkit2 {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Pfkit2", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Pfkit3 {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Pfkit3", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Pfkit4 {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Pfkit4", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Pfkit5 {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Pfkit5", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_PfkitMP {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_PfkitMP", resourceCulture);
            }
        }
        
        public static string OtherConsumables_Status_Wastebox {
            get {
                return ResourceManager.GetString("OtherConsumables_Status_Wastebox", resourceCulture);
            }
        }
        
        public static string PasswordLockDlg_ToolTip_Information {
            get {
                return ResourceManager.GetString("PasswordLockDlg_ToolTip_Information", resourceCulture);
            }
        }
        
        public static string PasswordSettingsDlg_Label_Confirm {
            get {
                return ResourceManager.GetString("PasswordSettingsDlg_Label_Confirm", resourceCulture);
            }
        }
        
        public static string PasswordSettingsDlg_Title {
            get {
                return ResourceManager.GetString("PasswordSettingsDlg_Title", resourceCulture);
            }
        }
        
        public static string PasswordSettingsUserControl_TextBlock_CurrentDevicePassword {
            get {
                return ResourceManager.GetString("PasswordSettingsUserControl_TextBlock_CurrentDevicePassword", resourceCulture);
            }
        }
        
        public static string PrintVolume_Button_Detailsofusage {
            get {
                return ResourceManager.GetString("PrintVolume_Button_Detailsofusage", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_BasedOnPage {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_BasedOnPage", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_ColorPrinted {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_ColorPrinted", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_MonoPrinted {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_MonoPrinted", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_MostPrinted {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_MostPrinted", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_NoDataFound {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_NoDataFound", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_Pages {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_Pages", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_Period {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_Period", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_PrintPages {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_PrintPages", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_PrintVolumeInformations {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_PrintVolumeInformations", resourceCulture);
            }
        }
        
        public static string PrintVolume_TextBlock_RatioInfo {
            get {
                return ResourceManager.GetString("PrintVolume_TextBlock_RatioInfo", resourceCulture);
            }
        }
        
        public static string ProfileListUserControl_TextBlock_Minutes {
            get {
                return ResourceManager.GetString("ProfileListUserControl_TextBlock_Minutes", resourceCulture);
            }
        }
        
        public static string ProfileListUserControl_TextBlock_Network {
            get {
                return ResourceManager.GetString("ProfileListUserControl_TextBlock_Network", resourceCulture);
            }
        }
        
        public static string ProfileListUserControl_TextBlock_Period {
            get {
                return ResourceManager.GetString("ProfileListUserControl_TextBlock_Period", resourceCulture);
            }
        }
        
        public static string ProfileListUserControl_TextBlock_Usb {
            get {
                return ResourceManager.GetString("ProfileListUserControl_TextBlock_Usb", resourceCulture);
            }
        }
        
        public static string ResetNetworkSettingsUserControl_TextBlock_Contact {
            get {
                return ResourceManager.GetString("ResetNetworkSettingsUserControl_TextBlock_Contact", resourceCulture);
            }
        }
        
        public static string ResetNetworkSettingsUserControl_TextBlock_Hint {
            get {
                return ResourceManager.GetString("ResetNetworkSettingsUserControl_TextBlock_Hint", resourceCulture);
            }
        }
        
        public static string ResetNetworkSettingsUserControl_TextBlock_Ip {
            get {
                return ResourceManager.GetString("ResetNetworkSettingsUserControl_TextBlock_Ip", resourceCulture);
            }
        }
        
        public static string ResetNetworkSettingsUserControl_TextBlock_Location {
            get {
                return ResourceManager.GetString("ResetNetworkSettingsUserControl_TextBlock_Location", resourceCulture);
            }
        }
        
        public static string ResetNetworkSettingsUserControl_TextBlock_NodeName {
            get {
                return ResourceManager.GetString("ResetNetworkSettingsUserControl_TextBlock_NodeName", resourceCulture);
            }
        }
        
        public static string SaveFileDlg_Button_Backup {
            get {
                return ResourceManager.GetString("SaveFileDlg_Button_Backup", resourceCulture);
            }
        }
        
        public static string SaveFileDlg_Button_Export {
            get {
                return ResourceManager.GetString("SaveFileDlg_Button_Export", resourceCulture);
            }
        }
        
        public static string SaveFileDlg_Title_Export2 {
            get {
                return ResourceManager.GetString("SaveFileDlg_Title_Export2", resourceCulture);
            }
        }
        
        public static string SaveFileDlg_Title_ExportClientIniFile {
            get {
                return ResourceManager.GetString("SaveFileDlg_Title_ExportClientIniFile", resourceCulture);
            }
        }
        
        public static string ScheduledTaskPage_Button_Apply {
            get {
                return ResourceManager.GetString("ScheduledTaskPage_Button_Apply", resourceCulture);
            }
        }
        
        public static string ScheduledTaskPage_TextBlock_Hint2_Log {
            get {
                return ResourceManager.GetString("ScheduledTaskPage_TextBlock_Hint2_Log", resourceCulture);
            }
        }
        
        public static string ScheduledTaskPage_TextBlock_Hint2_Ntf {
            get {
                return ResourceManager.GetString("ScheduledTaskPage_TextBlock_Hint2_Ntf", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_RadioButton_Monthly {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_RadioButton_Monthly", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_RadioButton_Period {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_RadioButton_Period", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_TextBlock_Date {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_TextBlock_Date", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_TextBlock_Every {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_TextBlock_Every", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_TextBlock_Hours {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_TextBlock_Hours", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_TextBlock_OnThe {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_TextBlock_OnThe", resourceCulture);
            }
        }
        
        public static string ScheduleSettingsDlg_Title {
            get {
                return ResourceManager.GetString("ScheduleSettingsDlg_Title", resourceCulture);
            }
        }
        
        public static string SecurityUserControl_Button_Setting {
            get {
                return ResourceManager.GetString("SecurityUserControl_Button_Setting", resourceCulture);
            }
        }
        
        public static string SecurityUserControl_CheckBox_Hint {
            get {
                return ResourceManager.GetString("SecurityUserControl_CheckBox_Hint", resourceCulture);
            }
        }
        
        public static string SecurityUserControl_Label_Password {
            get {
                return ResourceManager.GetString("SecurityUserControl_Label_Password", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Caution {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Caution", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CheckBox {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CheckBox", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize1 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize1", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize2 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize2", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize3 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize3", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize4 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize4", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize5 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize5", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize6 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize6", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySize7 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySize7", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySizePlaceholder {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySizePlaceholder", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CompanySizeTitle {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CompanySizeTitle", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_CustomerProfile {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_CustomerProfile", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Description1 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Description1", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Description2 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Description2", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Description3 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Description3", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry1 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry1", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry10 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry10", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry11 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry11", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry12 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry12", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry2 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry2", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry3 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry3", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry4 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry4", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry5 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry5", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry6 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry6", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry7 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry7", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry8 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry8", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Industry9 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Industry9", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_IndustryPlaceholder {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_IndustryPlaceholder", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_IndustryTitle {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_IndustryTitle", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_PrivacyPolicy {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason1 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason1", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason2 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason2", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason3 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason3", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason4 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason4", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason5 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason5", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason6 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason6", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Reason7 {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Reason7", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_ReasonTitle {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_ReasonTitle", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_Title {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_Title", resourceCulture);
            }
        }
        
        public static string SendApplicationLogUserControl_TitleWithColon {
            get {
                return ResourceManager.GetString("SendApplicationLogUserControl_TitleWithColon", resourceCulture);
            }
        }
        
        public static string SendDeviceListUserControl_TextBlock_Days {
            get {
                return ResourceManager.GetString("SendDeviceListUserControl_TextBlock_Days", resourceCulture);
            }
        }
        
        public static string SendDeviceListUserControl_TextBlock_Period {
            get {
                return ResourceManager.GetString("SendDeviceListUserControl_TextBlock_Period", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_Text_Every {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_Text_Every", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_Text_EveryMonth {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_Text_EveryMonth", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_Text_Hour {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_Text_Hour", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_TextBlock_DataFrom {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_TextBlock_DataFrom", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_TextBlock_EmailSetting {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_TextBlock_EmailSetting", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_TextBlock_FileFrom {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_TextBlock_FileFrom", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_TextBlock_FileName {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_TextBlock_FileName", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_TextBlock_FileSetting {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_TextBlock_FileSetting", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSetting_TextBlock_Setting {
            get {
                return ResourceManager.GetString("SendDeviceLogSetting_TextBlock_Setting", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSettingDlg_TabItem_LogFile {
            get {
                return ResourceManager.GetString("SendDeviceLogSettingDlg_TabItem_LogFile", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSettingDlg_TabItem_SendSave {
            get {
                return ResourceManager.GetString("SendDeviceLogSettingDlg_TabItem_SendSave", resourceCulture);
            }
        }
        
        public static string SendDeviceLogSettingDlg_Title {
            get {
                return ResourceManager.GetString("SendDeviceLogSettingDlg_Title", resourceCulture);
            }
        }
        
        public static string SendDeviceStatusSetting_TextBlock_EmailSetting {
            get {
                return ResourceManager.GetString("SendDeviceStatusSetting_TextBlock_EmailSetting", resourceCulture);
            }
        }
        
        public static string SendDeviceStatusSetting_TextBlock_ItemSetting {
            get {
                return ResourceManager.GetString("SendDeviceStatusSetting_TextBlock_ItemSetting", resourceCulture);
            }
        }
        
        public static string SendDeviceStatusSetting_TextBlock_Language {
            get {
                return ResourceManager.GetString("SendDeviceStatusSetting_TextBlock_Language", resourceCulture);
            }
        }
    }
}
