/*
 * Maps each UI label and message name to a localized string at read time: every static property
 * below passes its own name, as a literal key, to ResourceManager.GetString together with
 * resourceCulture and returns whatever that lookup yields. ResourceManager and resourceCulture are
 * static members of Resources that every getter reads, so one change to resourceCulture redirects
 * all later reads at once. None of these getters caches anything, so each access repeats the
 * lookup. Keys fall into prefix families, such as screen names (InformationDlg_, LogFileTabItem_,
 * MainTabPage_) and Message_Error_, Message_Hint_ and Message_Info_, but the families share
 * nothing beyond that one call pattern.
 */
namespace Bralenix.Properties {


    public partial class Resources {
        
        /// <summary>
        /// Each property's key literal equals its own name character for character. GetString
        /// returns null rather than throwing when the key is absent from every candidate resource
        /// set, so editing a key literal without renaming the stored entry yields a null label, not
        /// an error.
        /// </summary>
        public static string GeneralUserControl_Label_Usb {
            get {
                // With resourceCulture null, GetString resolves against the calling thread's
                // current UI culture. It then falls back through parent cultures to the neutral
                // resources before it settles on null.
                return ResourceManager.GetString("GeneralUserControl_Label_Usb", resourceCulture);
            }
        }
        
        /// <summary>
        /// First of the InformationDlg_ entries. A shared prefix only groups names, and each key is
        /// still looked up on its own with no link to its neighbours.
        /// </summary>
        public static string InformationDlg_Button_SaveLog {
            get {
                // The value is computed on every read. Text captured once keeps the culture that
                // applied at that moment, so a caller must read again after resourceCulture
                // changes to get the new language.
                return ResourceManager.GetString("InformationDlg_Button_SaveLog", resourceCulture);
            }
        }
        
        /// <summary>
        /// For example, if resourceCulture names a specific culture with no InformationDlg_Title
        /// entry but the neutral resources have one, this returns the neutral text instead of null.
        /// </summary>
        public static string InformationDlg_Title {
            get {
                // If no resource set can be found even for the neutral culture, GetString throws
                // MissingManifestResourceException rather than returning null, so this getter can
                // fail as well as return null.
                return ResourceManager.GetString("InformationDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// Start of the InformationUserControl_ keys, five Button_ and two TextBlock_ entries. Each
        /// follows the same single-call pattern, so a change to one leaves the others untouched.
        /// </summary>
        public static string InformationUserControl_Button_CheckUpdate {
            get {
                return ResourceManager.GetString("InformationUserControl_Button_CheckUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        /// Return type is string, and nothing here trims, formats or checks the text. Whatever the
        /// resource stores, including an empty string, reaches the caller unchanged.
        /// </summary>
        public static string InformationUserControl_Button_License {
            get {
                return ResourceManager.GetString("InformationUserControl_Button_License", resourceCulture);
            }
        }
        
        public static string InformationUserControl_Button_Open {
            get {
                return ResourceManager.GetString("InformationUserControl_Button_Open", resourceCulture);
            }
        }
        
        /// <summary>
        /// ResourceManager compares names case-sensitively unless its IgnoreCase flag is set. A
        /// stored InformationUserControl_BUTTON_VER would therefore not satisfy this lookup while
        /// that flag is off.
        /// </summary>
        public static string InformationUserControl_Button_Ver {
            get {
                return ResourceManager.GetString("InformationUserControl_Button_Ver", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TextBlock_ keys in this group differ from the Button_ keys only by name, and the
        /// lookup treats both kinds the same way.
        /// </summary>
        public static string InformationUserControl_TextBlock_About {
            get {
                return ResourceManager.GetString("InformationUserControl_TextBlock_About", resourceCulture);
            }
        }
        
        /// <summary>
        /// Any newline or placeholder in the stored text is passed through as is, because the
        /// getter performs no substitution.
        /// </summary>
        public static string InformationUserControl_TextBlock_AppLog {
            get {
                return ResourceManager.GetString("InformationUserControl_TextBlock_AppLog", resourceCulture);
            }
        }
        
        /// <summary>
        /// InstantTaskDetailPage_ starts here with three keys: Retry, Retry_Client and Stop.
        /// </summary>
        public static string InstantTaskDetailPage_Button_Retry {
            get {
                return ResourceManager.GetString("InstantTaskDetailPage_Button_Retry", resourceCulture);
            }
        }
        
        /// <summary>
        /// Retry_Client is its own entry and does not fall back to
        /// InstantTaskDetailPage_Button_Retry. If only the shorter key exists in the resources,
        /// this returns null.
        /// </summary>
        public static string InstantTaskDetailPage_Button_Retry_Client {
            get {
                return ResourceManager.GetString("InstantTaskDetailPage_Button_Retry_Client", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same lookup shape as the two Retry keys. Only the literal name differs.
        /// </summary>
        public static string InstantTaskDetailPage_Button_Stop {
            get {
                return ResourceManager.GetString("InstantTaskDetailPage_Button_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        /// Six InstantTaskPage_Button_ keys follow: Backup, Deploy, Reboot, Reset, Send and Start.
        /// A further key becomes reachable through this class only by adding another property in
        /// the same pattern.
        /// </summary>
        public static string InstantTaskPage_Button_Backup {
            get {
                return ResourceManager.GetString("InstantTaskPage_Button_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal must stay identical to the property name for the pattern to hold. If the two
        /// drift apart, the property keeps compiling but reads whatever entry the literal names.
        /// </summary>
        public static string InstantTaskPage_Button_Deploy {
            get {
                return ResourceManager.GetString("InstantTaskPage_Button_Deploy", resourceCulture);
            }
        }
        
        public static string InstantTaskPage_Button_Reboot {
            get {
                return ResourceManager.GetString("InstantTaskPage_Button_Reboot", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reset and Reboot are separate entries, and a missing one is never filled from the other.
        /// </summary>
        public static string InstantTaskPage_Button_Reset {
            get {
                return ResourceManager.GetString("InstantTaskPage_Button_Reset", resourceCulture);
            }
        }
        
        public static string InstantTaskPage_Button_Send {
            get {
                return ResourceManager.GetString("InstantTaskPage_Button_Send", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last of the six InstantTaskPage_ buttons.
        /// </summary>
        public static string InstantTaskPage_Button_Start {
            get {
                return ResourceManager.GetString("InstantTaskPage_Button_Start", resourceCulture);
            }
        }
        
        /// <summary>
        /// Use LincenseDlg_ exactly as spelled. The lookup matches this exact text, so the stored
        /// entry must carry the same spelling for a non-null result.
        /// </summary>
        public static string LincenseDlg_TextBlock_Hint {
            get {
                return ResourceManager.GetString("LincenseDlg_TextBlock_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pairs with LincenseDlg_TextBlock_Hint under the same prefix. Each reads its own entry.
        /// </summary>
        public static string LincenseDlg_Title {
            get {
                return ResourceManager.GetString("LincenseDlg_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// LogFileTabItem_ covers seven CheckBox_ keys, two ConboBoxItem_ keys, one File key and
        /// three TextBlock_ keys, all read the same way.
        /// </summary>
        public static string LogFileTabItem_CheckBox_Consumables {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_Consumables", resourceCulture);
            }
        }
        
        public static string LogFileTabItem_CheckBox_ErrorHistory {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_ErrorHistory", resourceCulture);
            }
        }
        
        /// <summary>
        /// Jam and JamCount are distinct keys. GetString matches whole names, never prefixes, so
        /// this lookup never returns the JamCount text.
        /// </summary>
        public static string LogFileTabItem_CheckBox_Jam {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_Jam", resourceCulture);
            }
        }
        
        public static string LogFileTabItem_CheckBox_JamCount {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_JamCount", resourceCulture);
            }
        }
        
        /// <summary>
        /// Remaining and Replace sit next to each other by name only, and neither depends on the
        /// other.
        /// </summary>
        public static string LogFileTabItem_CheckBox_Remaining {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_Remaining", resourceCulture);
            }
        }
        
        public static string LogFileTabItem_CheckBox_Replace {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_Replace", resourceCulture);
            }
        }
        
        /// <summary>
        /// Final CheckBox_ key in this group.
        /// </summary>
        public static string LogFileTabItem_CheckBox_Status {
            get {
                return ResourceManager.GetString("LogFileTabItem_CheckBox_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Keep the ConboBoxItem spelling as it stands in both the literal and the stored entry.
        /// Csv and Xml are two separate lookups that return display text only.
        /// </summary>
        public static string LogFileTabItem_ConboBoxItem_Csv {
            get {
                return ResourceManager.GetString("LogFileTabItem_ConboBoxItem_Csv", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns text only. Nothing in this getter selects or writes a file format.
        /// </summary>
        public static string LogFileTabItem_ConboBoxItem_Xml {
            get {
                return ResourceManager.GetString("LogFileTabItem_ConboBoxItem_Xml", resourceCulture);
            }
        }
        
        /// <summary>
        /// LogFileTabItem_File carries no control-type segment in its key, unlike its neighbours,
        /// and is looked up under exactly this name.
        /// </summary>
        public static string LogFileTabItem_File {
            get {
                return ResourceManager.GetString("LogFileTabItem_File", resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned text is never parsed as a date pattern here. If a caller uses it as one,
        /// the resource content decides the result.
        /// </summary>
        public static string LogFileTabItem_TextBlock_DateFormat {
            get {
                return ResourceManager.GetString("LogFileTabItem_TextBlock_DateFormat", resourceCulture);
            }
        }
        
        public static string LogFileTabItem_TextBlock_FileFormat {
            get {
                return ResourceManager.GetString("LogFileTabItem_TextBlock_FileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// Hint text for this tab item is fetched per read, like every other entry.
        /// </summary>
        public static string LogFileTabItem_TextBlock_Hint {
            get {
                return ResourceManager.GetString("LogFileTabItem_TextBlock_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        /// MainTabPage_ holds four TabItem_ keys (Client, Dashboard, Devices, Tasks) and one
        /// ToolTip_ key.
        /// </summary>
        public static string MainTabPage_TabItem_Client {
            get {
                return ResourceManager.GetString("MainTabPage_TabItem_Client", resourceCulture);
            }
        }
        
        public static string MainTabPage_TabItem_Dashboard {
            get {
                return ResourceManager.GetString("MainTabPage_TabItem_Dashboard", resourceCulture);
            }
        }
        
        public static string MainTabPage_TabItem_Devices {
            get {
                return ResourceManager.GetString("MainTabPage_TabItem_Devices", resourceCulture);
            }
        }
        
        /// <summary>
        /// A tab header bound to this value shows null, usually as empty text, when the key is
        /// missing for the active and neutral cultures.
        /// </summary>
        public static string MainTabPage_TabItem_Tasks {
            get {
                return ResourceManager.GetString("MainTabPage_TabItem_Tasks", resourceCulture);
            }
        }
        
        /// <summary>
        /// The tooltip key follows the same rule as the tab labels, with the name matched exactly.
        /// </summary>
        public static string MainTabPage_ToolTip_AppSetting {
            get {
                return ResourceManager.GetString("MainTabPage_ToolTip_AppSetting", resourceCulture);
            }
        }
        
        /// <summary>
        /// MaintenanceInformation_ begins with the key spelled Maintennance, which is used as it
        /// stands. Six TextBlock_ keys belong to this prefix.
        /// </summary>
        public static string MaintenanceInformation_TextBlock_Maintennance {
            get {
                return ResourceManager.GetString("MaintenanceInformation_TextBlock_Maintennance", resourceCulture);
            }
        }
        
        /// <summary>
        /// NoOldVersionfirmware is a separate stored entry. It is not derived by negating
        /// OldVersionfirmware, and the lowercase "firmware" must match the stored name exactly.
        /// </summary>
        public static string MaintenanceInformation_TextBlock_NoOldVersionfirmware {
            get {
                return ResourceManager.GetString("MaintenanceInformation_TextBlock_NoOldVersionfirmware", resourceCulture);
            }
        }
        
        public static string MaintenanceInformation_TextBlock_OldVersionfirmware {
            get {
                return ResourceManager.GetString("MaintenanceInformation_TextBlock_OldVersionfirmware", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like the keys around it, this holds static text. Nothing here checks any firmware state.
        /// </summary>
        public static string MaintenanceInformation_TextBlock_PleaseUpdatefirmware {
            get {
                return ResourceManager.GetString("MaintenanceInformation_TextBlock_PleaseUpdatefirmware", resourceCulture);
            }
        }
        
        public static string MaintenanceInformation_TextBlock_RequiringCertificateUpdates {
            get {
                return ResourceManager.GetString("MaintenanceInformation_TextBlock_RequiringCertificateUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        /// Warning closes the MaintenanceInformation_ group.
        /// </summary>
        public static string MaintenanceInformation_TextBlock_Warning {
            get {
                return ResourceManager.GetString("MaintenanceInformation_TextBlock_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        /// ManageSolutionsUserControl_ has four ComboBoxItem_ keys. BOR is used as it stands.
        /// </summary>
        public static string ManageSolutionsUserControl_ComboBoxItem_BOR {
            get {
                return ResourceManager.GetString("ManageSolutionsUserControl_ComboBoxItem_BOR", resourceCulture);
            }
        }
        
        /// <summary>
        /// CostomUiWriteLock and CustomUi differ in spelling as well as suffix. Each literal must
        /// match its own stored entry, so one spelling cannot satisfy the other.
        /// </summary>
        public static string ManageSolutionsUserControl_ComboBoxItem_CostomUiWriteLock {
            get {
                return ResourceManager.GetString("ManageSolutionsUserControl_ComboBoxItem_CostomUiWriteLock", resourceCulture);
            }
        }
        
        public static string ManageSolutionsUserControl_ComboBoxItem_CustomUi {
            get {
                return ResourceManager.GetString("ManageSolutionsUserControl_ComboBoxItem_CustomUi", resourceCulture);
            }
        }
        
        /// <summary>
        /// Solution is the last of the four combo item keys.
        /// </summary>
        public static string ManageSolutionsUserControl_ComboBoxItem_Solution {
            get {
                return ResourceManager.GetString("ManageSolutionsUserControl_ComboBoxItem_Solution", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Message_Error_ family starts here and runs through Message_Error_WeakPassword. All
        /// of these are plain lookups, and none raises or logs anything.
        /// </summary>
        public static string Message_Error_AppAlreadyRun {
            get {
                return ResourceManager.GetString("Message_Error_AppAlreadyRun", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returns message text only. Any SMTP handling lives with the caller, not in this getter.
        /// </summary>
        public static string Message_Error_AuthFailSmtp {
            get {
                return ResourceManager.GetString("Message_Error_AuthFailSmtp", resourceCulture);
            }
        }
        
        public static string Message_Error_AuthNotsupported {
            get {
                return ResourceManager.GetString("Message_Error_AuthNotsupported", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing 1 makes this a separate key from Message_Error_AuthNotsupported, and the
        /// two may hold different text. Neither falls back to the other.
        /// </summary>
        public static string Message_Error_AuthNotsupported1 {
            get {
                return ResourceManager.GetString("Message_Error_AuthNotsupported1", resourceCulture);
            }
        }
        
        /// <summary>
        /// Azure-related message keys start here. Each is text only and performs no network access.
        /// </summary>
        public static string Message_Error_AzureConnectedError {
            get {
                return ResourceManager.GetString("Message_Error_AzureConnectedError", resourceCulture);
            }
        }
        
        public static string Message_Error_BackgroundService {
            get {
                return ResourceManager.GetString("Message_Error_BackgroundService", resourceCulture);
            }
        }
        
        /// <summary>
        /// CheckAccessToAzureFailed_ has Blob and Table keys plus seven Mess_ keys: Add, Delete,
        /// Download, Overwrite, Read, Update and Upload.
        /// </summary>
        public static string Message_Error_CheckAccessToAzureFailed_Blob {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Blob", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each Mess_ suffix is a full, separate key, so a caller picking one by operation must
        /// name it exactly.
        /// </summary>
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Add {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Add", resourceCulture);
            }
        }
        
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Delete {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Delete", resourceCulture);
            }
        }
        
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Download {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Download", resourceCulture);
            }
        }
        
        /// <summary>
        /// Overwrite and Update are distinct entries, and neither stands in for the other.
        /// </summary>
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Overwrite {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Overwrite", resourceCulture);
            }
        }
        
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Read {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Read", resourceCulture);
            }
        }
        
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Update {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Update", resourceCulture);
            }
        }
        
        public static string Message_Error_CheckAccessToAzureFailed_Mess_Upload {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Mess_Upload", resourceCulture);
            }
        }
        
        /// <summary>
        /// Table is the partner of the Blob key at the head of this group.
        /// </summary>
        public static string Message_Error_CheckAccessToAzureFailed_Table {
            get {
                return ResourceManager.GetString("Message_Error_CheckAccessToAzureFailed_Table", resourceCulture);
            }
        }
        
        public static string Message_Error_CheckSetting {
            get {
                return ResourceManager.GetString("Message_Error_CheckSetting", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message_Error_Code is fetched the same way. Nothing here shows whether the caller
        /// inserts a value into it.
        /// </summary>
        public static string Message_Error_Code {
            get {
                return ResourceManager.GetString("Message_Error_Code", resourceCulture);
            }
        }
        
        public static string Message_Error_Crash {
            get {
                return ResourceManager.GetString("Message_Error_Crash", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Crypt keys hold message text only. No cryptographic work happens in this getter.
        /// </summary>
        public static string Message_Error_CryptCertFailed {
            get {
                return ResourceManager.GetString("Message_Error_CryptCertFailed", resourceCulture);
            }
        }
        
        public static string Message_Error_CryptNotsupported {
            get {
                return ResourceManager.GetString("Message_Error_CryptNotsupported", resourceCulture);
            }
        }
        
        public static string Message_Error_DeleteAzureDeviceFailed {
            get {
                return ResourceManager.GetString("Message_Error_DeleteAzureDeviceFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// The DeleteClientFromTable_ keys, ClientInUsing and ProfileInactive, and
        /// DeleteClientFromTableFailed without the underscore are three separate names.
        /// </summary>
        public static string Message_Error_DeleteClientFromTable_ClientInUsing {
            get {
                return ResourceManager.GetString("Message_Error_DeleteClientFromTable_ClientInUsing", resourceCulture);
            }
        }
        
        public static string Message_Error_DeleteClientFromTable_ProfileInactive {
            get {
                return ResourceManager.GetString("Message_Error_DeleteClientFromTable_ProfileInactive", resourceCulture);
            }
        }
        
        public static string Message_Error_DeleteClientFromTableFailed {
            get {
                return ResourceManager.GetString("Message_Error_DeleteClientFromTableFailed", resourceCulture);
            }
        }
        
        public static string Message_Error_DeleteFilterGroup {
            get {
                return ResourceManager.GetString("Message_Error_DeleteFilterGroup", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteFilterRootGroup and DeleteFilterGroup are independent keys, so whichever one a
        /// caller reads decides the text shown.
        /// </summary>
        public static string Message_Error_DeleteFilterRootGroup {
            get {
                return ResourceManager.GetString("Message_Error_DeleteFilterRootGroup", resourceCulture);
            }
        }
        
        public static string Message_Error_DeleteProfile {
            get {
                return ResourceManager.GetString("Message_Error_DeleteProfile", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeploymentProfile_ has three keys: InvalidFilePath, InvalidFormat and InvalidPassword.
        /// </summary>
        public static string Message_Error_DeploymentProfile_InvalidFilePath {
            get {
                return ResourceManager.GetString("Message_Error_DeploymentProfile_InvalidFilePath", resourceCulture);
            }
        }
        
        public static string Message_Error_DeploymentProfile_InvalidFormat {
            get {
                return ResourceManager.GetString("Message_Error_DeploymentProfile_InvalidFormat", resourceCulture);
            }
        }
        
        public static string Message_Error_DeploymentProfile_InvalidPassword {
            get {
                return ResourceManager.GetString("Message_Error_DeploymentProfile_InvalidPassword", resourceCulture);
            }
        }
        
        /// <summary>
        /// Ten Duplicated keys follow. Key and KeyName, Section and SectionName are distinct pairs
        /// whose names overlap but whose entries do not.
        /// </summary>
        public static string Message_Error_DuplicatedAddress {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedAddress", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedDiscoveryTaskName {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedDiscoveryTaskName", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedFilterName {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedFilterName", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedGroupName {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedGroupName", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedItem {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedItem", resourceCulture);
            }
        }
        
        /// <summary>
        /// DuplicatedKey only ever returns the entry with exactly this name, never
        /// DuplicatedKeyName.
        /// </summary>
        public static string Message_Error_DuplicatedKey {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedKey", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedKeyName {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedKeyName", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedProfileName {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedProfileName", resourceCulture);
            }
        }
        
        /// <summary>
        /// DuplicatedSection and DuplicatedSectionName are two separate entries, and a missing one
        /// yields null regardless of the other.
        /// </summary>
        public static string Message_Error_DuplicatedSection {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedSection", resourceCulture);
            }
        }
        
        public static string Message_Error_DuplicatedSectionName {
            get {
                return ResourceManager.GetString("Message_Error_DuplicatedSectionName", resourceCulture);
            }
        }
        
        /// <summary>
        /// EmptyUri and EmptyUriInfo are two separate names, and the suffix does not turn one into
        /// a variant of the other.
        /// </summary>
        public static string Message_Error_EmptyUri {
            get {
                return ResourceManager.GetString("Message_Error_EmptyUri", resourceCulture);
            }
        }
        
        public static string Message_Error_EmptyUriInfo {
            get {
                return ResourceManager.GetString("Message_Error_EmptyUriInfo", resourceCulture);
            }
        }
        
        /// <summary>
        /// ExportApplicationData_ holds four keys: ApplicationDataPathNotExist,
        /// FailedToSaveZipFile, InvalidZipFilePath and PermissionError.
        /// </summary>
        public static string Message_Error_ExportApplicationData_ApplicationDataPathNotExist {
            get {
                return ResourceManager.GetString("Message_Error_ExportApplicationData_ApplicationDataPathNotExist", resourceCulture);
            }
        }
        
        public static string Message_Error_ExportApplicationData_FailedToSaveZipFile {
            get {
                return ResourceManager.GetString("Message_Error_ExportApplicationData_FailedToSaveZipFile", resourceCulture);
            }
        }
        
        public static string Message_Error_ExportApplicationData_InvalidZipFilePath {
            get {
                return ResourceManager.GetString("Message_Error_ExportApplicationData_InvalidZipFilePath", resourceCulture);
            }
        }
        
        public static string Message_Error_ExportApplicationData_PermissionError {
            get {
                return ResourceManager.GetString("Message_Error_ExportApplicationData_PermissionError", resourceCulture);
            }
        }
        
        /// <summary>
        /// ExportFailed and ExportFailedNoProfile are separate lookups. A caller wanting the more
        /// specific text must read the longer name.
        /// </summary>
        public static string Message_Error_ExportFailed {
            get {
                return ResourceManager.GetString("Message_Error_ExportFailed", resourceCulture);
            }
        }
        
        public static string Message_Error_ExportFailedNoProfile {
            get {
                return ResourceManager.GetString("Message_Error_ExportFailedNoProfile", resourceCulture);
            }
        }
        
        public static string Message_Error_FileNotSupport {
            get {
                return ResourceManager.GetString("Message_Error_FileNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        /// Only the message text lives here. Nothing in the getter checks any size limit.
        /// </summary>
        public static string Message_Error_FileSizeOver {
            get {
                return ResourceManager.GetString("Message_Error_FileSizeOver", resourceCulture);
            }
        }
        
        /// <summary>
        /// Use the key FilterItemLenthTooLong exactly as spelled for the lookup to match the stored
        /// entry.
        /// </summary>
        public static string Message_Error_FilterItemLenthTooLong {
            get {
                return ResourceManager.GetString("Message_Error_FilterItemLenthTooLong", resourceCulture);
            }
        }
        
        public static string Message_Error_FilterItemTooMany {
            get {
                return ResourceManager.GetString("Message_Error_FilterItemTooMany", resourceCulture);
            }
        }
        
        public static string Message_Error_FolderPermission {
            get {
                return ResourceManager.GetString("Message_Error_FolderPermission", resourceCulture);
            }
        }
        
        public static string Message_Error_GetSettingFromAzure {
            get {
                return ResourceManager.GetString("Message_Error_GetSettingFromAzure", resourceCulture);
            }
        }
        
        public static string Message_Error_GroupNotSet {
            get {
                return ResourceManager.GetString("Message_Error_GroupNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        /// ImportApplicationData_ holds nine keys, each read independently, from CannotDeleteBackup
        /// through ZipFileNotExist.
        /// </summary>
        public static string Message_Error_ImportApplicationData_CannotDeleteBackup {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_CannotDeleteBackup", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportApplicationData_FailedToBackupDataFolder {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_FailedToBackupDataFolder", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportApplicationData_FailedToExtract {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_FailedToExtract", resourceCulture);
            }
        }
        
        /// <summary>
        /// Among the longest key names here. The whole literal must match the stored name,
        /// including every capital letter.
        /// </summary>
        public static string Message_Error_ImportApplicationData_FailedToRemoveOldBackupDataFolder {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_FailedToRemoveOldBackupDataFolder", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportApplicationData_InvalidApplicationDataPath {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_InvalidApplicationDataPath", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportApplicationData_NoPermission {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_NoPermission", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportApplicationData_RecoveryFailed {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_RecoveryFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same rule: the full name SameNameToBackupDataFolderFileExist must exist for this to
        /// return text rather than null.
        /// </summary>
        public static string Message_Error_ImportApplicationData_SameNameToBackupDataFolderFileExist {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_SameNameToBackupDataFolderFileExist", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportApplicationData_ZipFileNotExist {
            get {
                return ResourceManager.GetString("Message_Error_ImportApplicationData_ZipFileNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        /// ImportFailed, ImportFailedNoProfile, ImportFailedNoZipFile and ImportSettingFailed are
        /// four unrelated entries with similar names.
        /// </summary>
        public static string Message_Error_ImportFailed {
            get {
                return ResourceManager.GetString("Message_Error_ImportFailed", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportFailedNoProfile {
            get {
                return ResourceManager.GetString("Message_Error_ImportFailedNoProfile", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportFailedNoZipFile {
            get {
                return ResourceManager.GetString("Message_Error_ImportFailedNoZipFile", resourceCulture);
            }
        }
        
        public static string Message_Error_ImportSettingFailed {
            get {
                return ResourceManager.GetString("Message_Error_ImportSettingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Incorrect keys (Key, KeyName, Password, Section, SectionName) mirror several
        /// Duplicated names but are separate entries.
        /// </summary>
        public static string Message_Error_IncorrectKey {
            get {
                return ResourceManager.GetString("Message_Error_IncorrectKey", resourceCulture);
            }
        }
        
        public static string Message_Error_IncorrectKeyName {
            get {
                return ResourceManager.GetString("Message_Error_IncorrectKeyName", resourceCulture);
            }
        }
        
        public static string Message_Error_IncorrectPassword {
            get {
                return ResourceManager.GetString("Message_Error_IncorrectPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_IncorrectSection {
            get {
                return ResourceManager.GetString("Message_Error_IncorrectSection", resourceCulture);
            }
        }
        
        public static string Message_Error_IncorrectSectionName {
            get {
                return ResourceManager.GetString("Message_Error_IncorrectSectionName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Ini keys return text only. No INI file is opened or counted here.
        /// </summary>
        public static string Message_Error_IniItemTooMany {
            get {
                return ResourceManager.GetString("Message_Error_IniItemTooMany", resourceCulture);
            }
        }
        
        public static string Message_Error_IniNotFound {
            get {
                return ResourceManager.GetString("Message_Error_IniNotFound", resourceCulture);
            }
        }
        
        public static string Message_Error_Internal {
            get {
                return ResourceManager.GetString("Message_Error_Internal", resourceCulture);
            }
        }
        
        /// <summary>
        /// InvalidAddress starts a run of Invalid keys through InvalidUserName, each looked up
        /// under its exact name.
        /// </summary>
        public static string Message_Error_InvalidAddress {
            get {
                return ResourceManager.GetString("Message_Error_InvalidAddress", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidAuthPassword {
            get {
                return ResourceManager.GetString("Message_Error_InvalidAuthPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidFileName {
            get {
                return ResourceManager.GetString("Message_Error_InvalidFileName", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidFilePath {
            get {
                return ResourceManager.GetString("Message_Error_InvalidFilePath", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidLicenseFormat {
            get {
                return ResourceManager.GetString("Message_Error_InvalidLicenseFormat", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidPinCode {
            get {
                return ResourceManager.GetString("Message_Error_InvalidPinCode", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pri and Auth in InvalidPriPassword and InvalidAuthPassword are used as they stand. The
        /// two keys are separate.
        /// </summary>
        public static string Message_Error_InvalidPriPassword {
            get {
                return ResourceManager.GetString("Message_Error_InvalidPriPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidSaveTo {
            get {
                return ResourceManager.GetString("Message_Error_InvalidSaveTo", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidSolutionId {
            get {
                return ResourceManager.GetString("Message_Error_InvalidSolutionId", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidSubject {
            get {
                return ResourceManager.GetString("Message_Error_InvalidSubject", resourceCulture);
            }
        }
        
        public static string Message_Error_InvalidUserName {
            get {
                return ResourceManager.GetString("Message_Error_InvalidUserName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message_Error_Ip is matched case-sensitively under the default setting, so a stored IP
        /// spelling would not be found.
        /// </summary>
        public static string Message_Error_Ip {
            get {
                return ResourceManager.GetString("Message_Error_Ip", resourceCulture);
            }
        }
        
        public static string Message_Error_NoAddress {
            get {
                return ResourceManager.GetString("Message_Error_NoAddress", resourceCulture);
            }
        }
        
        /// <summary>
        /// The No keys (NoAddress through NoV3UserName) are plain entries, and none checks for
        /// absence itself.
        /// </summary>
        public static string Message_Error_NoColumnSelect {
            get {
                return ResourceManager.GetString("Message_Error_NoColumnSelect", resourceCulture);
            }
        }
        
        public static string Message_Error_NoFilePath {
            get {
                return ResourceManager.GetString("Message_Error_NoFilePath", resourceCulture);
            }
        }
        
        public static string Message_Error_NoLicenseFile {
            get {
                return ResourceManager.GetString("Message_Error_NoLicenseFile", resourceCulture);
            }
        }
        
        public static string Message_Error_NoPassword {
            get {
                return ResourceManager.GetString("Message_Error_NoPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_NoProfileName {
            get {
                return ResourceManager.GetString("Message_Error_NoProfileName", resourceCulture);
            }
        }
        
        public static string Message_Error_NoUserNoPassword {
            get {
                return ResourceManager.GetString("Message_Error_NoUserNoPassword", resourceCulture);
            }
        }
        
        /// <summary>
        /// NoV3UserName is used as it stands. It differs from NoUserNoPassword by name and is
        /// looked up on its own.
        /// </summary>
        public static string Message_Error_NoV3UserName {
            get {
                return ResourceManager.GetString("Message_Error_NoV3UserName", resourceCulture);
            }
        }
        
        public static string Message_Error_OAuthData_Invalid_Or_Expired {
            get {
                return ResourceManager.GetString("Message_Error_OAuthData_Invalid_Or_Expired", resourceCulture);
            }
        }
        
        public static string Message_Error_PartOfOperationFailed {
            get {
                return ResourceManager.GetString("Message_Error_PartOfOperationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// PasswordMismatch and PasswordMismatch2 are two distinct keys. The trailing 2 does not
        /// make this a fallback for the first.
        /// </summary>
        public static string Message_Error_PasswordMismatch {
            get {
                return ResourceManager.GetString("Message_Error_PasswordMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        /// This returns null if only PasswordMismatch exists, because the lookup never strips the
        /// suffix.
        /// </summary>
        public static string Message_Error_PasswordMismatch2 {
            get {
                return ResourceManager.GetString("Message_Error_PasswordMismatch2", resourceCulture);
            }
        }
        
        public static string Message_Error_PasswordTooShort {
            get {
                return ResourceManager.GetString("Message_Error_PasswordTooShort", resourceCulture);
            }
        }
        
        public static string Message_Error_ProfileNotSet {
            get {
                return ResourceManager.GetString("Message_Error_ProfileNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        /// ProhibitedPassword, WeakPassword and WeakAndProhibitedPassword are three separate
        /// entries, and the combined key is not built from the other two.
        /// </summary>
        public static string Message_Error_ProhibitedPassword {
            get {
                return ResourceManager.GetString("Message_Error_ProhibitedPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_RestoreAzureDeviceFailed {
            get {
                return ResourceManager.GetString("Message_Error_RestoreAzureDeviceFailed", resourceCulture);
            }
        }
        
        public static string Message_Error_RetryPassword {
            get {
                return ResourceManager.GetString("Message_Error_RetryPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_SameBlobTable {
            get {
                return ResourceManager.GetString("Message_Error_SameBlobTable", resourceCulture);
            }
        }
        
        public static string Message_Error_SaveFileFailed {
            get {
                return ResourceManager.GetString("Message_Error_SaveFileFailed", resourceCulture);
            }
        }
        
        public static string Message_Error_ServicePermissionsChanged {
            get {
                return ResourceManager.GetString("Message_Error_ServicePermissionsChanged", resourceCulture);
            }
        }
        
        /// <summary>
        /// SetUnConfigDevPwd_OldFlow is used exactly as it stands.
        /// </summary>
        public static string Message_Error_SetUnConfigDevPwd_OldFlow {
            get {
                return ResourceManager.GetString("Message_Error_SetUnConfigDevPwd_OldFlow", resourceCulture);
            }
        }
        
        public static string Message_Error_SmtpAccess {
            get {
                return ResourceManager.GetString("Message_Error_SmtpAccess", resourceCulture);
            }
        }
        
        public static string Message_Error_UploadAzureTableFailed {
            get {
                return ResourceManager.GetString("Message_Error_UploadAzureTableFailed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reading this entry does not read the Weak or Prohibited keys.
        /// </summary>
        public static string Message_Error_WeakAndProhibitedPassword {
            get {
                return ResourceManager.GetString("Message_Error_WeakAndProhibitedPassword", resourceCulture);
            }
        }
        
        public static string Message_Error_WeakKey {
            get {
                return ResourceManager.GetString("Message_Error_WeakKey", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last key of the Message_Error_ family.
        /// </summary>
        public static string Message_Error_WeakPassword {
            get {
                return ResourceManager.GetString("Message_Error_WeakPassword", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message_Hint_Unlock is the only Message_Hint_ key among these properties.
        /// </summary>
        public static string Message_Hint_Unlock {
            get {
                return ResourceManager.GetString("Message_Hint_Unlock", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Message_Info_ family starts here and runs through Message_Info_LoadDefaultSetup.
        /// </summary>
        public static string Message_Info_AppUpdated {
            get {
                return ResourceManager.GetString("Message_Info_AppUpdated", resourceCulture);
            }
        }
        
        public static string Message_Info_BackupFileSucceed {
            get {
                return ResourceManager.GetString("Message_Info_BackupFileSucceed", resourceCulture);
            }
        }
        
        public static string Message_Info_ChangeUnsaved {
            get {
                return ResourceManager.GetString("Message_Info_ChangeUnsaved", resourceCulture);
            }
        }
        
        public static string Message_Info_CheckAccessToAzureSucceed {
            get {
                return ResourceManager.GetString("Message_Info_CheckAccessToAzureSucceed", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteAssignedFilterGroup returns confirmation-style text only. Nothing is deleted by
        /// reading it.
        /// </summary>
        public static string Message_Info_DeleteAssignedFilterGroup {
            get {
                return ResourceManager.GetString("Message_Info_DeleteAssignedFilterGroup", resourceCulture);
            }
        }
        
        public static string Message_Info_DeleteAzureDevice {
            get {
                return ResourceManager.GetString("Message_Info_DeleteAzureDevice", resourceCulture);
            }
        }
        
        public static string Message_Info_DeleteDevice {
            get {
                return ResourceManager.GetString("Message_Info_DeleteDevice", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteDeviceFromAzureTable and DeleteFromAzureTable are two distinct entries, so a
        /// caller must pick the exact one it needs.
        /// </summary>
        public static string Message_Info_DeleteDeviceFromAzureTable {
            get {
                return ResourceManager.GetString("Message_Info_DeleteDeviceFromAzureTable", resourceCulture);
            }
        }
        
        public static string Message_Info_DeleteFromAzureTable {
            get {
                return ResourceManager.GetString("Message_Info_DeleteFromAzureTable", resourceCulture);
            }
        }
        
        public static string Message_Info_DeleteTask {
            get {
                return ResourceManager.GetString("Message_Info_DeleteTask", resourceCulture);
            }
        }
        
        /// <summary>
        /// DeleteTaskLog is separate from DeleteTask, because the lookup never matches on a shared
        /// prefix.
        /// </summary>
        public static string Message_Info_DeleteTaskLog {
            get {
                return ResourceManager.GetString("Message_Info_DeleteTaskLog", resourceCulture);
            }
        }
        
        public static string Message_Info_DiscoveryScheduleNotSet {
            get {
                return ResourceManager.GetString("Message_Info_DiscoveryScheduleNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        /// The success keys for export and import pair with the matching Message_Error_ keys by
        /// name only. Nothing here ties the two together.
        /// </summary>
        public static string Message_Info_ExportApplicationData_Success {
            get {
                return ResourceManager.GetString("Message_Info_ExportApplicationData_Success", resourceCulture);
            }
        }
        
        public static string Message_Info_ExportClientIniFileSucceed {
            get {
                return ResourceManager.GetString("Message_Info_ExportClientIniFileSucceed", resourceCulture);
            }
        }
        
        public static string Message_Info_ExportSucceed {
            get {
                return ResourceManager.GetString("Message_Info_ExportSucceed", resourceCulture);
            }
        }
        
        public static string Message_Info_ImportApplicationData_Success {
            get {
                return ResourceManager.GetString("Message_Info_ImportApplicationData_Success", resourceCulture);
            }
        }
        
        public static string Message_Info_ImportSettingSucceed {
            get {
                return ResourceManager.GetString("Message_Info_ImportSettingSucceed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last getter. It follows the same null, fallback and per-read lookup rules as every
        /// property above it.
        /// </summary>
        public static string Message_Info_LoadDefaultSetup {
            get {
                return ResourceManager.GetString("Message_Info_LoadDefaultSetup", resourceCulture);
            }
        }
    }
}
