using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;

namespace Umbrella.Common.Message
{
    /// <summary>
    /// Message2Str
    /// </summary>
    public static class Message2Str
    {
        /// <summary>
        /// Associated CSV File
        /// </summary>
        private const string CsvFilePath = "\\str\\message2str.csv";

        /// <summary>
        /// Message List
        /// </summary>
        private static readonly List<MessageCsv> MessageList;

        /// <summary>
        /// Initializes static members of the Message2Str class
        /// </summary>
        static Message2Str()
        {
            // Runs once, on first use of the class. CsvFilePath starts with a backslash, so it is
            // appended by concatenation; Path.Combine would drop the folder for a rooted second
            // part. With no installation folder, the current directory is used. Anything thrown
            // here surfaces as a TypeInitializationException on every later use of this class.
            MessageList = Err2Str.ReadCsvFile(Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? ".") + CsvFilePath, ",");
        }

        /// <summary>
        /// Get Online Status String (Message to String)
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="lang">Language</param>
        /// <returns>Online Status String</returns>
        public static string GetBrotherOnlineStatusString(string message, MessageConstants.LanguageId lang)
        {
            // The first row with this Id wins, so a later duplicate id in the CSV is never seen.
            // An unknown id gives an empty string, not null.
            MessageCsv mess = MessageList.FirstOrDefault(x => x.Id == message);
            if (mess != null)
            {
                return mess.GetLangMessage(lang);
            }

            return string.Empty;
        }
    

        /// <summary>
        /// The message of id in the table, in lang; the English text given when the table has none.
        /// </summary>
        private static string GetMessage(string id, MessageConstants.LanguageId lang, string english)
        {
            // The English text is used both when the id is absent and when its row holds no text
            // for lang.
            var message = MessageList.FirstOrDefault(x => x.Id == id)?.GetLangMessage(lang);
            return string.IsNullOrEmpty(message) ? english : message;
        }

        /// <summary>
        /// The first declared name of value: these enums give several names to one value, and
        /// ToString may return any of them.
        /// </summary>
        private static string FirstName<T>(T value) where T : struct
        {
            // Equals on the boxed values only matches fields of type T. A value with no named
            // field falls back to ToString, which gives its number.
            var field = typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                                 .FirstOrDefault(f => f.GetValue(null).Equals(value));
            return field?.Name ?? value.ToString();
        }

        /// <summary>Task log status (task log list)</summary>
        public static string GetTaskStatus2String(TaskStatus status, MessageConstants.LanguageId lang)
        {
            switch (status)
            {
                case TaskStatus.Completed: return GetMessage("TASKSTATUS_COMPLETED", lang, "Completed");
                case TaskStatus.Attention: return GetMessage("TASKSTATUS_ATTENTION", lang, "Attention");
                case TaskStatus.Error: return GetMessage("TASKSTATUS_ERROR", lang, "Error");
                case TaskStatus.Stop: return GetMessage("TASKSTATUS_STOP", lang, "Stopped");
                case TaskStatus.Offsetting: return GetMessage("TASKSTATUS_OFFSETTING", lang, "Interrupting");
                // Also covers values with no case above, including undefined numeric values.
                default: return GetMessage("TASKSTATUS_UNKNOWN", lang, "Unknown");
            }
        }

        /// <summary>Task name of an instant task, from its main and sub action ids</summary>
        public static string GetActionType2String(DeviceActionScenarioData.ActionType main, int sub, MessageConstants.LanguageId lang)
        {
            var name = FirstName(main);
            // Lookup order is "ACTIONTYPE_<name>_<sub>", then "ACTIONTYPE_<name>", then the bare
            // name. The inner lookup runs even when the outer one finds a row.
            return GetMessage("ACTIONTYPE_" + name + "_" + sub, lang, GetMessage("ACTIONTYPE_" + name, lang, name));
        }

        /// <summary>Row of an auto configuration filter that found no device</summary>
        public static string GetNotDiscoveredString(MessageConstants.LanguageId lang)
            => GetMessage("NOT_DISCOVERED", lang, "No devices discovered");

        /// <summary>Format ({0}: the count) of the discovered devices row</summary>
        public static string GetDiscoveredNumString(MessageConstants.LanguageId lang)
            => GetMessage("DISCOVERED_NUM", lang, "{0} devices discovered");

        /// <summary>Row of a device in the ignore list</summary>
        public static string GetIgnoredString(MessageConstants.LanguageId lang)
            => GetMessage("IGNORED", lang, "Ignored");

        /// <summary>Certificate type of a certificate or auto configuration task</summary>
        public static string GetManageCertTypeString(CertificateType type, MessageConstants.LanguageId lang)
        {
            switch (type)
            {
                case CertificateType.CaCertificate: return GetMessage("CERTTYPE_CA", lang, "CA certificate");
                case CertificateType.DeviceCertificate: return GetMessage("CERTTYPE_DEVICE", lang, "Device certificate");
                case CertificateType.AutoConfiguration: return GetMessage("CERTTYPE_AUTOCONFIGURATION", lang, "Auto configuration");
                // Other types build the id from the enum name and show that name when the table
                // has no row.
                default: return GetMessage("CERTTYPE_" + FirstName(type), lang, FirstName(type));
            }
        }

        /// <summary>Result of one device</summary>
        public static string GetDetailStatus2String(CallbackResult result, MessageConstants.LanguageId lang)
            => GetMessage("DETAILSTATUS_" + FirstName(result), lang, FirstName(result));

        /// <summary>Sub task of a firmware update check</summary>
        public static string GetAutoCheckFirmwareUpdateString(bool autoCheck, MessageConstants.LanguageId lang)
            => autoCheck ? GetMessage("AUTOCHECK_FIRMWARE_ON", lang, "Update firmware")
                         : GetMessage("AUTOCHECK_FIRMWARE_OFF", lang, "Check firmware only");

        /// <summary>Sub task of a solution activation</summary>
        public static string GetLightSolutionString(MessageConstants.LanguageId lang)
            => GetMessage("LIGHT_SOLUTION", lang, "Activate solutions");

        /// <summary>Sub task of a custom UI task: deploy the file, or only the write lock</summary>
        public static string GetCustomUiDeployString(bool deploy, MessageConstants.LanguageId lang)
            => deploy ? GetMessage("CUSTOMUI_DEPLOY", lang, "Deploy custom UI")
                      : GetMessage("CUSTOMUI_WRITELOCK", lang, "Custom UI write lock");

        /// <summary>Sub task of an online registration</summary>
        public static string GetBrotherOnlineRegistrationString(MessageConstants.LanguageId lang)
            => GetMessage("ONLINE_REGISTRATION", lang, "Online registration");

        /// <summary>Sub task of a device password or community task</summary>
        public static string GetDevicePasswordString(DeviceActionScenarioData.SnmpActionSubType subType, MessageConstants.LanguageId lang)
        {
            switch (subType)
            {
                case DeviceActionScenarioData.SnmpActionSubType.ChangeAdminPassword: return GetMessage("DEVICE_PASSWORD_ADMIN", lang, "Device password");
                case DeviceActionScenarioData.SnmpActionSubType.SetSnmpGetCommunityString: return GetMessage("DEVICE_PASSWORD_GET_COMMUNITY", lang, "SNMP get community");
                case DeviceActionScenarioData.SnmpActionSubType.SetSnmpSetCommunityString: return GetMessage("DEVICE_PASSWORD_SET_COMMUNITY", lang, "SNMP set community");
                // Same fallback as above: the id is built from the enum name, which is shown when
                // no row exists.
                default: return GetMessage("DEVICE_PASSWORD_" + FirstName(subType), lang, FirstName(subType));
            }
        }

        /// <summary>
        /// The text telling that a chosen output path cannot be written (message id FilePathPermissionsCheck)
        /// </summary>
        public static string GeFilePathPermissionsCheckString(MessageConstants.LanguageId lang)
            => GetBrotherOnlineStatusString("FilePathPermissionsCheck", lang);
    }
}
