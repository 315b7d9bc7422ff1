namespace UmbrellaUIModules.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder が ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("UmbrellaUIModules.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string APP_CANCEL_FUNCTION {
            get {
                return ResourceManager.GetString("APP_CANCEL_FUNCTION", resourceCulture);
            }
        }
        
        public static string APP_CLOSE_FUNCTION {
            get {
                return ResourceManager.GetString("APP_CLOSE_FUNCTION", resourceCulture);
            }
        }
        
        public static string APP_NO_FUNCTION {
            get {
                return ResourceManager.GetString("APP_NO_FUNCTION", resourceCulture);
            }
        }
        
        public static string APP_OK_FUNCTION {
            get {
                return ResourceManager.GetString("APP_OK_FUNCTION", resourceCulture);
            }
        }
        
        public static string APP_STOP_FUNCTION {
            get {
                return ResourceManager.GetString("APP_STOP_FUNCTION", resourceCulture);
            }
        }
        
        public static string APP_YES_FUNCTION {
            get {
                return ResourceManager.GetString("APP_YES_FUNCTION", resourceCulture);
            }
        }
        
        public static string ApplicationSettingsDlg_TabItem_Network {
            get {
                return ResourceManager.GetString("ApplicationSettingsDlg_TabItem_Network", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_ACC_LOCKED {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_ACC_LOCKED", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_BUSY {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_BUSY", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_CONNECTION {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_CONNECTION", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_DEFAULT_SERIAL {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_DEFAULT_SERIAL", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_DEVICE_INTERNAL {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_DEVICE_INTERNAL", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_FILE_NOT_FOUND {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_FILE_NOT_FOUND", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_INI {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_INI", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_INITIAL_PASSWORD {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_INITIAL_PASSWORD", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_INITIAL_PASSWORD_REBOOT {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_INITIAL_PASSWORD_REBOOT", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_INTERNAL {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_INTERNAL", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_INVALID_DEPLOY_FILE {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_INVALID_DEPLOY_FILE", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_INVALID_FILE {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_INVALID_FILE", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_OTHER {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_OTHER", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_PACKAGE_PASSWORD {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_PACKAGE_PASSWORD", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_PASSWORD {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_PASSWORD", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_PERMISSION {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_PERMISSION", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_PORT9100 {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_PORT9100", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_SERIAL_MISMATCH {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_SERIAL_MISMATCH", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_SNMP {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_SNMP", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_SNMPV3 {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_SNMPV3", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_WRITE_LOCK {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_WRITE_LOCK", resourceCulture);
            }
        }
        
        public static string COMMON_RESULT_ERROR_WRITE_LOCK_PASSWORD {
            get {
                return ResourceManager.GetString("COMMON_RESULT_ERROR_WRITE_LOCK_PASSWORD", resourceCulture);
            }
        }
        
        public static string DELETE_GROUP {
            get {
                return ResourceManager.GetString("DELETE_GROUP", resourceCulture);
            }
        }
        
        public static string EDIT_GROUP {
            get {
                return ResourceManager.GetString("EDIT_GROUP", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_AUTH_KEY {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_AUTH_KEY", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_AUTH_KEY_32 {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_AUTH_KEY_32", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_AUTH_KEY_40 {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_AUTH_KEY_40", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_AUTH_PASS {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_AUTH_PASS", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_CONNECTION {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_CONNECTION", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_CONTEXT {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_CONTEXT", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_DEVICE_TOOMANY {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_DEVICE_TOOMANY", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_DUPLICATE_ITEM {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_DUPLICATE_ITEM", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_INVALID_NODE_NAME {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_INVALID_NODE_NAME", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_IP_RANGE {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_IP_RANGE", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_PRI_KEY_32 {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_PRI_KEY_32", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_PRI_PASS {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_PRI_PASS", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_USER_NAME {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_USER_NAME", resourceCulture);
            }
        }
        
        public static string Message_Error_WeakKey {
            get {
                return ResourceManager.GetString("Message_Error_WeakKey", resourceCulture);
            }
        }
        
        public static string MESSAGE_INFO_CONFIGAZURE {
            get {
                return ResourceManager.GetString("MESSAGE_INFO_CONFIGAZURE", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_CANCEL_MESSAGE {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_CANCEL_MESSAGE", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_CANCEL_TITLE {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_CANCEL_TITLE", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_COMPLETE_MESSAGE {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_COMPLETE_MESSAGE", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_COMPLETE_TITLE {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_COMPLETE_TITLE", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_COPYRIGHT {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_COPYRIGHT", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_ERROR_MESSAGE {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_ERROR_MESSAGE", resourceCulture);
            }
        }
        
        public static string MESSAGE_OAUTH_SIGNIN_ERROR_TITLE {
            get {
                return ResourceManager.GetString("MESSAGE_OAUTH_SIGNIN_ERROR_TITLE", resourceCulture);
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
        
        public static string NetworkUserControl_TextBlock_Password {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Password", resourceCulture);
            }
        }
        
        public static string NetworkUserControl_TextBlock_Port {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Port", resourceCulture);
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
        
        public static string NetworkUserControl_TextBlock_Server {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_Server", resourceCulture);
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
        
        public static string NetworkUserControl_TextBlock_User {
            get {
                return ResourceManager.GetString("NetworkUserControl_TextBlock_User", resourceCulture);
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
        
        public static string OAUTH_SETTINGS_NO_ACCOUNT {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_NO_ACCOUNT", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_OUTLOOK {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_OUTLOOK", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_SIGN_IN {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_SIGN_IN", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_SIGN_OUT {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_SIGN_OUT", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_SIGNING_IN {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_SIGNING_IN", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_TOKEN_EXPIRED {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_TOKEN_EXPIRED", resourceCulture);
            }
        }
        
        public static string OAUTH_SETTINGS_TOKEN_INVALID {
            get {
                return ResourceManager.GetString("OAUTH_SETTINGS_TOKEN_INVALID", resourceCulture);
            }
        }
        
        public static string REFRESH_DEVICES_INFORMATION_REFRESH_NOW {
            get {
                return ResourceManager.GetString("REFRESH_DEVICES_INFORMATION_REFRESH_NOW", resourceCulture);
            }
        }
        
        public static string RENAME_GROUP {
            get {
                return ResourceManager.GetString("RENAME_GROUP", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_ADD_BUTTON {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_ADD_BUTTON", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_ADDRESS_LIST_FILE {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_ADDRESS_LIST_FILE", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_ADDRESS_RANGE {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_ADDRESS_RANGE", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_ADDRESS_RANGE_FROM {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_ADDRESS_RANGE_FROM", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_ADDRESS_RANGE_TO {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_ADDRESS_RANGE_TO", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_ADDRESS {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_ADDRESS", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_BROADCAST {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_BROADCAST", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_IP_ADDRESS {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_IP_ADDRESS", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_NODENAME {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_NODENAME", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_PORT {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_PORT", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_SETTING {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_SETTING", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_AGENT_STATUS {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_AGENT_STATUS", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_BROWSE {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_BROWSE", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY_METHOD {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY_METHOD", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY_METHOD_AZURE {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY_METHOD_AZURE", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY_METHOD_AZURE2 {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY_METHOD_AZURE2", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY_METHOD_NETWORK {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY_METHOD_NETWORK", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY_METHOD_USB {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY_METHOD_USB", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_DISCOVERY_METHOD_USB2 {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_DISCOVERY_METHOD_USB2", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_EDIT_BUTTON {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_EDIT_BUTTON", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_GENERAL {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_GENERAL", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_IP_BROADCAST {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_IP_BROADCAST", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_IP_BROADCAST_ADDRESS {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_IP_BROADCAST_ADDRESS", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_IP_BROADCAST_SETTING {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_IP_BROADCAST_SETTING", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_IP_UNICAST {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_IP_UNICAST", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_IP_UNICAST_SETTING {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_IP_UNICAST_SETTING", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_LOAD_ADDRESS_LIST_FILE {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_LOAD_ADDRESS_LIST_FILE", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_SEARCH_BUTTON {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_SEARCH_BUTTON", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_SPECIFIED_ADDRESS {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_SPECIFIED_ADDRESS", resourceCulture);
            }
        }
        
        public static string SEARCH_SETTINGS_SPECIFIED_NODENAME {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS_SPECIFIED_NODENAME", resourceCulture);
            }
        }
        
        public static string SNACKBAR_DISCOVER_FINISH {
            get {
                return ResourceManager.GetString("SNACKBAR_DISCOVER_FINISH", resourceCulture);
            }
        }
        
        public static string SNACKBAR_DISCOVER_FINISH_NEW_DEVICE {
            get {
                return ResourceManager.GetString("SNACKBAR_DISCOVER_FINISH_NEW_DEVICE", resourceCulture);
            }
        }
        
        public static string SNACKBAR_DISCOVER_START {
            get {
                return ResourceManager.GetString("SNACKBAR_DISCOVER_START", resourceCulture);
            }
        }
        
        public static string SNACKBAR_REFRESH_FINISH {
            get {
                return ResourceManager.GetString("SNACKBAR_REFRESH_FINISH", resourceCulture);
            }
        }
        
        public static string SNACKBAR_REFRESH_START {
            get {
                return ResourceManager.GetString("SNACKBAR_REFRESH_START", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_BACKUP {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_BACKUP", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_CHANGESETTINGLOCKPASSWORD {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_CHANGESETTINGLOCKPASSWORD", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_CONNECTION_ERROR", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_CREATED {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_CREATED", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_CREATED2 {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_CREATED2", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_DISCOVERY_AUTOMATION {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_DISCOVERY_AUTOMATION", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_EDIT {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_EDIT", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_ERROR {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_ERROR", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_FIRMWARE {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_FIRMWARE", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_LIST {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_LIST", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_LOG {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_LOG", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_NOTIFICATION {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_NOTIFICATION", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_PASSWORD {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_PASSWORD", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_REBOOT {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_REBOOT", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_REMOTEPANEL {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_REMOTEPANEL", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_REQUESTTODISCOVER {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_REQUESTTODISCOVER", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_RESET {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_RESET", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_SENDFILE {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_SENDFILE", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_SETTINGSUPLOAD {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_SETTINGSUPLOAD", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_SOLUTION {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_SOLUTION", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_STARTED {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_STARTED", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_TEST_MAIL {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_TEST_MAIL", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_TEST_MAIL_FAILED {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_TEST_MAIL_FAILED", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_TEST_MAIL_LIST {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_TEST_MAIL_LIST", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_TEST_MAIL_LOG {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_TEST_MAIL_LOG", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_TEST_MAIL_NOTIFICATION {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_TEST_MAIL_NOTIFICATION", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_UPDATED {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_UPDATED", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_UPDATED2 {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_UPDATED2", resourceCulture);
            }
        }
        
        public static string SNACKBAR_TASK_UPDATESASKEY {
            get {
                return ResourceManager.GetString("SNACKBAR_TASK_UPDATESASKEY", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Aes128 {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Aes128", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Aes256 {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Aes256", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_BinaryKey {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_BinaryKey", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Des {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Des", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Md5 {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Md5", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Password {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Password", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Sha1 {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Sha1", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Sha256 {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Sha256", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_ComboBoxItem_Sha512 {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_ComboBoxItem_Sha512", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_AuthBinaryKey {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_AuthBinaryKey", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_AuthPassword {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_AuthPassword", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_AuthType {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_AuthType", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_Context {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_Context", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_KeyType {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_KeyType", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_PriBinaryKey {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_PriBinaryKey", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_PriPassword {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_PriPassword", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_PrivacyType {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_PrivacyType", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_TextBlock_User {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_TextBlock_User", resourceCulture);
            }
        }
        
        public static string SnmpV3SettingsDlg_Title {
            get {
                return ResourceManager.GetString("SnmpV3SettingsDlg_Title", resourceCulture);
            }
        }
        
        public static string TOOLTIP_ADD {
            get {
                return ResourceManager.GetString("TOOLTIP_ADD", resourceCulture);
            }
        }
        
        public static string TOOLTIP_BACK {
            get {
                return ResourceManager.GetString("TOOLTIP_BACK", resourceCulture);
            }
        }
        
        public static string TOOLTIP_CANCEL {
            get {
                return ResourceManager.GetString("TOOLTIP_CANCEL", resourceCulture);
            }
        }
        
        public static string TOOLTIP_CLOSE {
            get {
                return ResourceManager.GetString("TOOLTIP_CLOSE", resourceCulture);
            }
        }
        
        public static string TOOLTIP_DELETE {
            get {
                return ResourceManager.GetString("TOOLTIP_DELETE", resourceCulture);
            }
        }
        
        public static string TOOLTIP_EDIT {
            get {
                return ResourceManager.GetString("TOOLTIP_EDIT", resourceCulture);
            }
        }
        
        public static string TOOLTIP_HIDE {
            get {
                return ResourceManager.GetString("TOOLTIP_HIDE", resourceCulture);
            }
        }
        
        public static string TOOLTIP_MENU {
            get {
                return ResourceManager.GetString("TOOLTIP_MENU", resourceCulture);
            }
        }
        
        public static string TOOLTIP_SHOW {
            get {
                return ResourceManager.GetString("TOOLTIP_SHOW", resourceCulture);
            }
        }
    }
}
