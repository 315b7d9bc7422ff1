using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SettingFileEditor.Services;
using SettingFileEditor.Services.InputPassword;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util;
using static Umbrella.Common.Util.Deploy.FilePackager;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// Writes the edited setting file: the unchecked settings left out, dynamic keywords ("#key#")
    /// and imported CSV arrays put in, or (advanced mode) the edited values; saved as .json, .dpk
    /// or password-encrypted .edpk by the file's extension, or archived for the device.
    /// </summary>
    public class SettingFileMaker
    {
        private readonly DpkFileManager _dpkFileManager;
        /// <summary>
        /// Set only by MakeTrimmedArchivedData, and null until that succeeds.
        /// </summary>
        private byte[] _archivedData;

        /// <summary>
        /// The password the .edpk was written with (null when none was written).
        /// </summary>
        public string EdpkPassword { get; private set; }

        public SettingFileMaker(DpkFileManager dpkFileManager)
        {
            _dpkFileManager = dpkFileManager;
        }

        /// <summary>
        /// The order is: settings removed, CSV arrays put in, cleared keywords nulled, current
        /// keywords set. Errors are shown and give false, and so does a cancelled password.
        /// </summary>
        public bool MakeTrimmedFile(string latestJsonText, string edpkPassword, string filePath, List<string> removeJsonPathList,
            List<NodeValueInformation> mapplyKeyPathList, List<NodeValueInformation> originalMapplyKeyItems, bool isSaveAs, List<JArray> mapplyCsvImportList)
        {
            try
            {
                var json = Trim(latestJsonText, removeJsonPathList);
                foreach (var array in mapplyCsvImportList ?? new List<JArray>())
                {
                    // A clone goes in, leaving the listed array as it is. An array whose path the
                    // trimming removed is skipped.
                    json.SelectToken("$." + array.Path)?.Replace(array.DeepClone());
                }

                // A keyword the user cleared leaves no value behind.
                var current = mapplyKeyPathList ?? new List<NodeValueInformation>();
                // Cleared means in the original keywords with no current keyword at the same
                // JsonPath. Its value becomes null and the key stays.
                foreach (var cleared in (originalMapplyKeyItems ?? new List<NodeValueInformation>()).Where(o => current.All(c => c.JsonPath != o.JsonPath)))
                {
                    SetValue(json, cleared.JsonPath, JValue.CreateNull());
                }
                foreach (var key in current)
                {
                    // Keyword values go in as strings.
                    SetValue(json, key.JsonPath, new JValue(key.NodeValue));
                }

                // Save As always asks for the .edpk password.
                return Save(json, edpkPassword, filePath, isSaveAs);
            }
            catch (Exception ex)
            {
                WindowServiceCommon.ShowErrorMessage(ex.Message);
                return false;
            }
        }

        public bool MakeTrimmedFileAdvanced(string latestJsonText, string edpkPassword, string filePath, List<string> removeJsonPathList, List<NodeValueInformation> propertyValuePathList)
        {
            try
            {
                // Advanced saves always ask for the .edpk password.
                return Save(TrimWithValues(latestJsonText, removeJsonPathList, propertyValuePathList), edpkPassword, filePath, true);
            }
            catch (Exception ex)
            {
                WindowServiceCommon.ShowErrorMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the package sent back to the device in advanced mode (encrypted with its password).
        /// </summary>
        public bool MakeTrimmedArchivedData(string latestJsonText, string edpkPassword, List<string> removeJsonPathList, List<NodeValueInformation> propertyValuePathList)
        {
            try
            {
                // The given package manager is reused when there is one.
                var package = _dpkFileManager ?? new DpkFileManager();
                package.SettingJson = TrimWithValues(latestJsonText, removeJsonPathList, propertyValuePathList).ToString();
                // A null or empty password gives an unencrypted package.
                _archivedData = package.GetArchivedData(EncryptInfoOf(edpkPassword));
                EdpkPassword = edpkPassword;
                return true;
            }
            catch (Exception ex)
            {
                WindowServiceCommon.ShowErrorMessage(ex.Message);
                return false;
            }
        }

        public byte[] GetArchivedData()
        {
            return _archivedData;
        }

        private static JObject Trim(string latestJsonText, List<string> removeJsonPathList)
        {
            var json = JsonUtil.ParseToJObjectWoTimeZoneConversion(latestJsonText);
            foreach (var path in removeJsonPathList ?? new List<string>())
            {
                // Paths resolve one by one against the tree as already trimmed, and a path that
                // matches nothing is skipped. A property is removed together with its key, and an
                // array element is removed from its array.
                var token = json.SelectToken(path);
                (token?.Parent is JProperty property ? property : token)?.Remove();
            }
            return json;
        }

        private static JObject TrimWithValues(string latestJsonText, List<string> removeJsonPathList, List<NodeValueInformation> propertyValuePathList)
        {
            var json = Trim(latestJsonText, removeJsonPathList);
            foreach (var value in propertyValuePathList ?? new List<NodeValueInformation>())
            {
                SetValue(json, value.JsonPath, TypedValue(value));
            }
            return json;
        }

        private static JValue TypedValue(NodeValueInformation value)
        {
            // A value that does not parse as its type is kept as a string.
            switch (value.SchemaPropertyType)
            {
                case ChildProperty.PropertyType.TypeInt when long.TryParse(value.NodeValue, out var number):
                    return new JValue(number);
                case ChildProperty.PropertyType.TypeBool when bool.TryParse(value.NodeValue, out var flag):
                    return new JValue(flag);
                default:
                    return new JValue(value.NodeValue);
            }
        }

        private static void SetValue(JObject json, string jsonPath, JValue value)
        {
            // Paths are taken with or without a leading "$". A path that matches nothing changes
            // nothing.
            json.SelectToken(jsonPath.StartsWith("$", StringComparison.Ordinal) ? jsonPath : "$." + jsonPath)?.Replace(value);
        }

        private bool Save(JObject json, string edpkPassword, string filePath, bool askPassword)
        {
            var text = json.ToString();
            // The file type comes from the path's extension.
            switch (DeployData.GetDataType(filePath))
            {
                case DeployData.DataType.PlainJson:
                    // UTF-8 without a byte order mark.
                    File.WriteAllText(filePath, text, new UTF8Encoding(false));
                    EdpkPassword = null;
                    return true;
                case DeployData.DataType.Package:
                    SaveAsPackage(text, filePath, null);
                    EdpkPassword = null;
                    return true;
                case DeployData.DataType.EncryptedPackage:
                    // Asks on Save As or when there is no password yet. A cancel writes nothing
                    // and leaves EdpkPassword as it was.
                    if (askPassword || string.IsNullOrEmpty(edpkPassword))
                    {
                        edpkPassword = AskPassword(edpkPassword);
                        if (edpkPassword == null)
                        {
                            return false;
                        }
                    }
                    SaveAsPackage(text, filePath, edpkPassword);
                    EdpkPassword = edpkPassword;
                    return true;
                default:
                    // Other file types throw, and the public methods catch the exception and show
                    // its message.
                    throw new Exception(Properties.Resources.Common_DeviceResult_Error_InvalidFile);
            }
        }

        private void SaveAsPackage(string text, string filePath, string password)
        {
            var package = _dpkFileManager ?? new DpkFileManager();
            package.SettingJson = text;
            package.SaveAsPackage(filePath, EncryptInfoOf(password));
        }

        private static EncryptInfo EncryptInfoOf(string password)
        {
            // AES-CBC with PKCS5 padding when a password is given, and no encryption otherwise.
            return string.IsNullOrEmpty(password) ? null : new EncryptInfo(Model.AESCBCPKCS5) { Password = password };
        }

        /// <summary>
        /// The password of a new .edpk; null when the user cancels.
        /// </summary>
        private static string AskPassword(string password)
        {
            var result = new InputPasswordWindowService().Show(password, false, false);
            return result.IsSuccess ? result.Value : null;
        }
    }
}
