namespace Bralenix.Properties {
    public partial class Resources {

        public static string Common_BatteryLevel_Half {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_Half", resourceCulture);
            }
        }
        
        public static string Common_BatteryLevel_High {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_High", resourceCulture);
            }
        }
        
        public static string Common_BatteryLevel_Low {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_Low", resourceCulture);
            }
        }
        
        public static string Common_BatteryLevel_NeedCharged {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_NeedCharged", resourceCulture);
            }
        }
        
        public static string Common_BatteryLevel_UsingAdaptor {
            get {
                return ResourceManager.GetString("Common_BatteryLevel_UsingAdaptor", resourceCulture);
            }
        }
        
        public static string Common_Button_AFSet {
            get {
                return ResourceManager.GetString("Common_Button_AFSet", resourceCulture);
            }
        }
        
        public static string Common_Button_ApplySetting {
            get {
                return ResourceManager.GetString("Common_Button_ApplySetting", resourceCulture);
            }
        }
        
        public static string Common_Button_Browse {
            get {
                return ResourceManager.GetString("Common_Button_Browse", resourceCulture);
            }
        }
        
        public static string Common_Button_Cancel {
            get {
                return ResourceManager.GetString("Common_Button_Cancel", resourceCulture);
            }
        }
        
        public static string Common_Button_Close {
            get {
                return ResourceManager.GetString("Common_Button_Close", resourceCulture);
            }
        }
        
        public static string Common_Button_Delete {
            get {
                return ResourceManager.GetString("Common_Button_Delete", resourceCulture);
            }
        }
        
        public static string Common_Button_DiscardApply {
            get {
                return ResourceManager.GetString("Common_Button_DiscardApply", resourceCulture);
            }
        }
        
        public static string Common_Button_Edit {
            get {
                return ResourceManager.GetString("Common_Button_Edit", resourceCulture);
            }
        }
        
        public static string Common_Button_EmailServerSetting {
            get {
                return ResourceManager.GetString("Common_Button_EmailServerSetting", resourceCulture);
            }
        }
        
        public static string Common_Button_EmailServerTest {
            get {
                return ResourceManager.GetString("Common_Button_EmailServerTest", resourceCulture);
            }
        }
        
        public static string Common_Button_OK {
            get {
                return ResourceManager.GetString("Common_Button_OK", resourceCulture);
            }
        }
        
        public static string Common_Button_SolutionSetting {
            get {
                return ResourceManager.GetString("Common_Button_SolutionSetting", resourceCulture);
            }
        }
        
        public static string Common_Button_Update {
            get {
                return ResourceManager.GetString("Common_Button_Update", resourceCulture);
            }
        }
        
        public static string Common_Button_Upload {
            get {
                return ResourceManager.GetString("Common_Button_Upload", resourceCulture);
            }
        }
        
        public static string Common_Category_Add {
            get {
                return ResourceManager.GetString("Common_Category_Add", resourceCulture);
            }
        }
        
        public static string Common_Category_All {
            get {
                return ResourceManager.GetString("Common_Category_All", resourceCulture);
            }
        }
        
        public static string Common_Category_Azure {
            get {
                return ResourceManager.GetString("Common_Category_Azure", resourceCulture);
            }
        }
        
        public static string Common_Category_Columns_Display {
            get {
                return ResourceManager.GetString("Common_Category_Columns_Display", resourceCulture);
            }
        }
        
        public static string Common_Category_Delete {
            get {
                return ResourceManager.GetString("Common_Category_Delete", resourceCulture);
            }
        }
        
        public static string Common_Category_Device {
            get {
                return ResourceManager.GetString("Common_Category_Device", resourceCulture);
            }
        }
        
        public static string Common_Category_Label_Mobile_Printer {
            get {
                return ResourceManager.GetString("Common_Category_Label_Mobile_Printer", resourceCulture);
            }
        }
        
        public static string Common_Category_Network {
            get {
                return ResourceManager.GetString("Common_Category_Network", resourceCulture);
            }
        }
        
        public static string Common_Category_Pagecount {
            get {
                return ResourceManager.GetString("Common_Category_Pagecount", resourceCulture);
            }
        }
        
        public static string Common_Category_Profile {
            get {
                return ResourceManager.GetString("Common_Category_Profile", resourceCulture);
            }
        }
        
        public static string Common_Category_Prompt {
            get {
                return ResourceManager.GetString("Common_Category_Prompt", resourceCulture);
            }
        }
        
        public static string Common_Category_Solutions {
            get {
                return ResourceManager.GetString("Common_Category_Solutions", resourceCulture);
            }
        }
        
        public static string Common_Category_Text {
            get {
                return ResourceManager.GetString("Common_Category_Text", resourceCulture);
            }
        }
        
        public static string Common_CheckBox_SaveFile {
            get {
                return ResourceManager.GetString("Common_CheckBox_SaveFile", resourceCulture);
            }
        }
        
        public static string Common_CheckBox_SendMail {
            get {
                return ResourceManager.GetString("Common_CheckBox_SendMail", resourceCulture);
            }
        }
        
        public static string Common_Column_Action {
            get {
                return ResourceManager.GetString("Common_Column_Action", resourceCulture);
            }
        }
        
        public static string Common_Column_AvailableMemory {
            get {
                return ResourceManager.GetString("Common_Column_AvailableMemory", resourceCulture);
            }
        }
        
        public static string Common_Column_ConnectedDatabaseName {
            get {
                return ResourceManager.GetString("Common_Column_ConnectedDatabaseName", resourceCulture);
            }
        }
        
        public static string Common_Column_DatabaseList {
            get {
                return ResourceManager.GetString("Common_Column_DatabaseList", resourceCulture);
            }
        }
        
        public static string Common_Column_DateTime {
            get {
                return ResourceManager.GetString("Common_Column_DateTime", resourceCulture);
            }
        }
        
        public static string Common_Column_Item {
            get {
                return ResourceManager.GetString("Common_Column_Item", resourceCulture);
            }
        }
        
        public static string Common_Column_Key {
            get {
                return ResourceManager.GetString("Common_Column_Key", resourceCulture);
            }
        }
        
        public static string Common_Column_Name {
            get {
                return ResourceManager.GetString("Common_Column_Name", resourceCulture);
            }
        }
        
        public static string Common_Column_Size {
            get {
                return ResourceManager.GetString("Common_Column_Size", resourceCulture);
            }
        }
        
        public static string Common_Column_TemplateList {
            get {
                return ResourceManager.GetString("Common_Column_TemplateList", resourceCulture);
            }
        }
        
        public static string Common_Column_UserTransferredFiles {
            get {
                return ResourceManager.GetString("Common_Column_UserTransferredFiles", resourceCulture);
            }
        }
        
        public static string Common_Column_Value {
            get {
                return ResourceManager.GetString("Common_Column_Value", resourceCulture);
            }
        }
        
        public static string Common_Condition_Client {
            get {
                return ResourceManager.GetString("Common_Condition_Client", resourceCulture);
            }
        }
        
        public static string Common_Condition_Contact {
            get {
                return ResourceManager.GetString("Common_Condition_Contact", resourceCulture);
            }
        }
        
        public static string Common_Condition_Ip {
            get {
                return ResourceManager.GetString("Common_Condition_Ip", resourceCulture);
            }
        }
        
        public static string Common_Condition_Location {
            get {
                return ResourceManager.GetString("Common_Condition_Location", resourceCulture);
            }
        }
        
        public static string Common_Condition_Mac {
            get {
                return ResourceManager.GetString("Common_Condition_Mac", resourceCulture);
            }
        }
        
        public static string Common_Condition_ModelName {
            get {
                return ResourceManager.GetString("Common_Condition_ModelName", resourceCulture);
            }
        }
        
        public static string Common_Condition_NodeName {
            get {
                return ResourceManager.GetString("Common_Condition_NodeName", resourceCulture);
            }
        }
        
        public static string Common_Condition_Serial {
            get {
                return ResourceManager.GetString("Common_Condition_Serial", resourceCulture);
            }
        }
        
        public static string Common_Condition_SmartFilter {
            get {
                return ResourceManager.GetString("Common_Condition_SmartFilter", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_Client {
            get {
                return ResourceManager.GetString("Common_ConditionName_Client", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_Contact {
            get {
                return ResourceManager.GetString("Common_ConditionName_Contact", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_Ip {
            get {
                return ResourceManager.GetString("Common_ConditionName_Ip", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_Location {
            get {
                return ResourceManager.GetString("Common_ConditionName_Location", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_Mac {
            get {
                return ResourceManager.GetString("Common_ConditionName_Mac", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_ModelName {
            get {
                return ResourceManager.GetString("Common_ConditionName_ModelName", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_NodeName {
            get {
                return ResourceManager.GetString("Common_ConditionName_NodeName", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_Serial {
            get {
                return ResourceManager.GetString("Common_ConditionName_Serial", resourceCulture);
            }
        }
        
        public static string Common_ConditionName_SmartFilter {
            get {
                return ResourceManager.GetString("Common_ConditionName_SmartFilter", resourceCulture);
            }
        }
        
        public static string Common_Data_Encryption {
            get {
                return ResourceManager.GetString("Common_Data_Encryption", resourceCulture);
            }
        }
        
        public static string Common_Data_Encryption_Status_Encrypted {
            get {
                return ResourceManager.GetString("Common_Data_Encryption_Status_Encrypted", resourceCulture);
            }
        }
        
        public static string Common_Data_Encryption_Status_NotEncrypted {
            get {
                return ResourceManager.GetString("Common_Data_Encryption_Status_NotEncrypted", resourceCulture);
            }
        }
        
        public static string Common_Data_Encryption_Status_NotSupported {
            get {
                return ResourceManager.GetString("Common_Data_Encryption_Status_NotSupported", resourceCulture);
            }
        }
        
        public static string Common_Device_AzureProfile {
            get {
                return ResourceManager.GetString("Common_Device_AzureProfile", resourceCulture);
            }
        }
        
        public static string Common_Device_BatteryCharge_Cycle {
            get {
                return ResourceManager.GetString("Common_Device_BatteryCharge_Cycle", resourceCulture);
            }
        }
        
        public static string Common_Device_BatteryHealthLevel {
            get {
                return ResourceManager.GetString("Common_Device_BatteryHealthLevel", resourceCulture);
            }
        }
        
        public static string Common_Device_BatteryLevel {
            get {
                return ResourceManager.GetString("Common_Device_BatteryLevel", resourceCulture);
            }
        }
        
        public static string Common_Device_BrotherOnlineStatus {
            get {
                return ResourceManager.GetString("Common_Device_BrotherOnlineStatus", resourceCulture);
            }
        }
        
        public static string Common_Device_Client {
            get {
                return ResourceManager.GetString("Common_Device_Client", resourceCulture);
            }
        }
        
        public static string Common_Device_ColorPageCount {
            get {
                return ResourceManager.GetString("Common_Device_ColorPageCount", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionError {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionError", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionType {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionType", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionType_Client {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionType_Client", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionType_Direct {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionType_Direct", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionType_MRProxy {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionType_MRProxy", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionType_Network {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionType_Network", resourceCulture);
            }
        }
        
        public static string Common_Device_ConnectionType_Usb {
            get {
                return ResourceManager.GetString("Common_Device_ConnectionType_Usb", resourceCulture);
            }
        }
        
        public static string Common_Device_Contact {
            get {
                return ResourceManager.GetString("Common_Device_Contact", resourceCulture);
            }
        }
        
        public static string Common_Device_CustomUiVer {
            get {
                return ResourceManager.GetString("Common_Device_CustomUiVer", resourceCulture);
            }
        }
        
        public static string Common_Device_CustomUiWriteLock {
            get {
                return ResourceManager.GetString("Common_Device_CustomUiWriteLock", resourceCulture);
            }
        }
        
        public static string Common_Device_DrumGenuineInfoName {
            get {
                return ResourceManager.GetString("Common_Device_DrumGenuineInfoName", resourceCulture);
            }
        }
        
        public static string Common_Device_FirmwareVerMain {
            get {
                return ResourceManager.GetString("Common_Device_FirmwareVerMain", resourceCulture);
            }
        }
        
        public static string Common_Device_FirmwareVerSub {
            get {
                return ResourceManager.GetString("Common_Device_FirmwareVerSub", resourceCulture);
            }
        }
        
        public static string Common_Device_Functions {
            get {
                return ResourceManager.GetString("Common_Device_Functions", resourceCulture);
            }
        }
        
        public static string Common_Device_InstalledDatabases {
            get {
                return ResourceManager.GetString("Common_Device_InstalledDatabases", resourceCulture);
            }
        }
        
        public static string Common_Device_InstalledTemplates {
            get {
                return ResourceManager.GetString("Common_Device_InstalledTemplates", resourceCulture);
            }
        }
        
        public static string Common_Device_Ip {
            get {
                return ResourceManager.GetString("Common_Device_Ip", resourceCulture);
            }
        }
        
        public static string Common_Device_Location {
            get {
                return ResourceManager.GetString("Common_Device_Location", resourceCulture);
            }
        }
        
        public static string Common_Device_LogProfiles {
            get {
                return ResourceManager.GetString("Common_Device_LogProfiles", resourceCulture);
            }
        }
        
        public static string Common_Device_Mac {
            get {
                return ResourceManager.GetString("Common_Device_Mac", resourceCulture);
            }
        }
        
        public static string Common_Device_ManageCertCommonName {
            get {
                return ResourceManager.GetString("Common_Device_ManageCertCommonName", resourceCulture);
            }
        }
        
        public static string Common_Device_ManageCertCurrentExpiryDate {
            get {
                return ResourceManager.GetString("Common_Device_ManageCertCurrentExpiryDate", resourceCulture);
            }
        }
        
        public static string Common_Device_ManageCertNewExpiryDate {
            get {
                return ResourceManager.GetString("Common_Device_ManageCertNewExpiryDate", resourceCulture);
            }
        }
        
        public static string Common_Device_ManageCertType {
            get {
                return ResourceManager.GetString("Common_Device_ManageCertType", resourceCulture);
            }
        }
        
        public static string Common_Device_MasterSettingsProfiles {
            get {
                return ResourceManager.GetString("Common_Device_MasterSettingsProfiles", resourceCulture);
            }
        }
        
        public static string Common_Device_MediaLengthSetting {
            get {
                return ResourceManager.GetString("Common_Device_MediaLengthSetting", resourceCulture);
            }
        }
        
        public static string Common_Device_MediaTypeSetting {
            get {
                return ResourceManager.GetString("Common_Device_MediaTypeSetting", resourceCulture);
            }
        }
        
        public static string Common_Device_MediaWidthSetting {
            get {
                return ResourceManager.GetString("Common_Device_MediaWidthSetting", resourceCulture);
            }
        }
        
        public static string Common_Device_ModelName {
            get {
                return ResourceManager.GetString("Common_Device_ModelName", resourceCulture);
            }
        }
        
        public static string Common_Device_MonochromePageCount {
            get {
                return ResourceManager.GetString("Common_Device_MonochromePageCount", resourceCulture);
            }
        }
        
        public static string Common_Device_NearEnd {
            get {
                return ResourceManager.GetString("Common_Device_NearEnd", resourceCulture);
            }
        }
        
        public static string Common_Device_NodeName {
            get {
                return ResourceManager.GetString("Common_Device_NodeName", resourceCulture);
            }
        }
        
        public static string Common_Device_NotificationProfiles {
            get {
                return ResourceManager.GetString("Common_Device_NotificationProfiles", resourceCulture);
            }
        }
        
        public static string Common_Device_PclFilter {
            get {
                return ResourceManager.GetString("Common_Device_PclFilter", resourceCulture);
            }
        }
        
        public static string Common_Device_PjlFilter {
            get {
                return ResourceManager.GetString("Common_Device_PjlFilter", resourceCulture);
            }
        }
        
        public static string Common_Device_ReplaceEnd {
            get {
                return ResourceManager.GetString("Common_Device_ReplaceEnd", resourceCulture);
            }
        }
        
        public static string Common_Device_SecurityVersion {
            get {
                return ResourceManager.GetString("Common_Device_SecurityVersion", resourceCulture);
            }
        }
        
        public static string Common_Device_Serial {
            get {
                return ResourceManager.GetString("Common_Device_Serial", resourceCulture);
            }
        }
        
        public static string Common_Device_Status {
            get {
                return ResourceManager.GetString("Common_Device_Status", resourceCulture);
            }
        }
        
        public static string Common_Device_Supported {
            get {
                return ResourceManager.GetString("Common_Device_Supported", resourceCulture);
            }
        }
        
        public static string Common_Device_TimeDiscovered {
            get {
                return ResourceManager.GetString("Common_Device_TimeDiscovered", resourceCulture);
            }
        }
        
        public static string Common_Device_TimeUpdated {
            get {
                return ResourceManager.GetString("Common_Device_TimeUpdated", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInk {
            get {
                return ResourceManager.GetString("Common_Device_TonerInk", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkGenuineInfo_3rdPartyRefurbished {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkGenuineInfo_3rdPartyRefurbished", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkGenuineInfo_Genuine {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkGenuineInfo_Genuine", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkGenuineInfo_GenuineRefurbished {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkGenuineInfo_GenuineRefurbished", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkGenuineInfo_NonGenuine {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkGenuineInfo_NonGenuine", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkGenuineInfo_Unknown {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkGenuineInfo_Unknown", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkName_Black {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkName_Black", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkName_Cyan {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkName_Cyan", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkName_Magenta {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkName_Magenta", resourceCulture);
            }
        }
        
        public static string Common_Device_TonerInkName_Yellow {
            get {
                return ResourceManager.GetString("Common_Device_TonerInkName_Yellow", resourceCulture);
            }
        }
        
        public static string Common_Device_TotalCutCount {
            get {
                return ResourceManager.GetString("Common_Device_TotalCutCount", resourceCulture);
            }
        }
        
        public static string Common_Device_TotalFullCutCount {
            get {
                return ResourceManager.GetString("Common_Device_TotalFullCutCount", resourceCulture);
            }
        }
        
        public static string Common_Device_TotalHalfCutCount {
            get {
                return ResourceManager.GetString("Common_Device_TotalHalfCutCount", resourceCulture);
            }
        }
        
        public static string Common_Device_TotalPageCount {
            get {
                return ResourceManager.GetString("Common_Device_TotalPageCount", resourceCulture);
            }
        }
        
        public static string Common_Device_TotalPagesScanned {
            get {
                return ResourceManager.GetString("Common_Device_TotalPagesScanned", resourceCulture);
            }
        }
        
        public static string Common_Device_TotalPrintLength {
            get {
                return ResourceManager.GetString("Common_Device_TotalPrintLength", resourceCulture);
            }
        }
        
        public static string Common_Device_UnConfigured {
            get {
                return ResourceManager.GetString("Common_Device_UnConfigured", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_AuthAccess {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_AuthAccess", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_BlobAccessError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_BlobAccessError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Busy {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Busy", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Cancelled {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Cancelled", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Connection {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Connection", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_ConvertFromPjl {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_ConvertFromPjl", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_ConvertToPjl {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_ConvertToPjl", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DateNotSet {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DateNotSet", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DecryptFailed {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DecryptFailed", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DefaultSerial {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DefaultSerial", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DeployComparison {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DeployComparison", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DeviceInternal {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DeviceInternal", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DeviceNotFound {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DeviceNotFound", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_DiscoverTimeoutError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_DiscoverTimeoutError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_EncryptFailed {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_EncryptFailed", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_FileExpired {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_FileExpired", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_FileNotFound {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_FileNotFound", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_FileWrite {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_FileWrite", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_FirmwareUpdateDisable {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_FirmwareUpdateDisable", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_GlobalIpAddress {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_GlobalIpAddress", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Ini {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Ini", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_InitialPassword {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_InitialPassword", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Internal {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Internal", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_InvalidDeployFile {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_InvalidDeployFile", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_InvalidFile {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_InvalidFile", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_InvalidPinCode {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_InvalidPinCode", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_InvalidSolutionId {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_InvalidSolutionId", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_License {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_License", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_MismatchSerial {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_MismatchSerial", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_ModifiedFailed {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_ModifiedFailed", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NameResolutionFailed {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NameResolutionFailed", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NoProfile {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NoProfile", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NotAllowedAccess {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NotAllowedAccess", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NotDiscovered {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NotDiscovered", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NotMasterMode {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NotMasterMode", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NotRegistered {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NotRegistered", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_NotRun {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_NotRun", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Other {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Other", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PackagePassword {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PackagePassword", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Password {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Password", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Permission {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Permission", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfBodyError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfBodyError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfBodyRuleError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfBodyRuleError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfDetectDataError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfDetectDataError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfDeviceMemoryFull {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfDeviceMemoryFull", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfFileAccessError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfFileAccessError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfHeaderError {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfHeaderError", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfInvalidDataReceived {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfInvalidDataReceived", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_PjlfNoFilterApplied {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_PjlfNoFilterApplied", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Port9100Disabled {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Port9100Disabled", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_ProfileInactive {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_ProfileInactive", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Server {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Server", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Snmp {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Snmp", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_SnmpV3 {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_SnmpV3", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_SolutionUnsupported {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_SolutionUnsupported", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_SolutionUnsupportedOrActivated {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_SolutionUnsupportedOrActivated", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_Timeout {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_Timeout", resourceCulture);
            }
        }
        
        public static string Common_DeviceResult_Error_TimeoutErrorNoResponse {
            get {
                return ResourceManager.GetString("Common_DeviceResult_Error_TimeoutErrorNoResponse", resourceCulture);
            }
        }
    }
}
