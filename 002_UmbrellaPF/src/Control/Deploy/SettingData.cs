using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// A setting file as the engine handles it: the file as given (json, .dpk or .edpk), the json
    /// inside it, and its settings flattened to JSON paths.
    /// </summary>
    public class SettingData
    {
        /// <summary>
        /// The JSON path of the device's administrator password in a setting file.
        /// </summary>
        public const string ADMIN_SETTING = "$.settings.administrator.password";

        public DeployData.DataType Type { get; private set; } = DeployData.DataType.NotSet;

        /// <summary>The file as given.</summary>
        public SettingFileData SettingFileData { get; private set; }

        /// <summary>The setting json (the file itself, or the json inside the package).</summary>
        public SettingFileData SettingJsonData { get; private set; }

        /// <summary>JSON path of each setting value to its value.</summary>
        public Dictionary<string, object> Settings { get; private set; } = new Dictionary<string, object>();

        public string PackageDecryptPassword { get; set; }

        public string PackageEncryptPassword { get; set; }

        public bool IsRebootRequired { get; set; }

        public SettingConverter Converter { get; set; }

        /// <summary>
        /// Takes the file's bytes: a package is unpacked (an encrypted one with password), and the
        /// json inside is parsed. A failure is added to errors and leaves Settings empty.
        /// </summary>
        public bool SetData(byte[] content, DeployData.DataType dataType, ref List<SettingErrorInfo> errors, string password = null)
        {
            Type = dataType;
            PackageDecryptPassword = password;
            SettingFileData = new SettingFileData("setting" + Extension(dataType), content);
            try
            {
                if (dataType == DeployData.DataType.PlainJson)
                {
                    SettingJsonData = new SettingFileData("setting.json", content);
                }
                else
                {
                    var eInfo = dataType == DeployData.DataType.EncryptedPackage ? new FilePackager.EncryptInfo { Password = password ?? string.Empty } : null;
                    SettingJsonData = FilePackager.ExtractDpkData(content, eInfo)?.FirstOrDefault(f => f.Name.EndsWith(DeployData.EXT_JSON, System.StringComparison.OrdinalIgnoreCase));
                }
                if (SettingJsonData == null)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, "The package holds no setting json."));
                    return false;
                }
                Settings = SettingUtils.ParseSettings(SettingJsonData);
                return true;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.AuthenticationError, "The .edpk file is not packaged with the password given."));
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, ex.Message));
            }
            return false;
        }

        /// <summary>A setting file's bytes, typed by its extension (see SetData).</summary>
        public bool SetFileData(SettingFileData file, ref List<SettingErrorInfo> errors, string password = null)
        {
            return SetData(file.Contents, DeployData.GetDataType(file.FullName), ref errors, password);
        }

        /// <summary>
        /// The package to send: the setting json archived as a .dpk, encrypted (.edpk) when
        /// PackageEncryptPassword is set.
        /// </summary>
        public byte[] GetPackage(ref List<SettingErrorInfo> errors)
        {
            var eInfo = string.IsNullOrEmpty(PackageEncryptPassword) ? null : new FilePackager.EncryptInfo { Password = PackageEncryptPassword };
            var package = FilePackager.ArchiveToDpkData(new List<SettingFileData> { new SettingFileData("setting.json", SettingJsonData.Contents) }, eInfo);
            if (package == null)
            {
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, "The setting package could not be made."));
            }
            return package;
        }

        private static string Extension(DeployData.DataType dataType)
        {
            switch (dataType)
            {
                case DeployData.DataType.Package: return DeployData.EXT_DPK;
                case DeployData.DataType.EncryptedPackage: return DeployData.EXT_EDPK;
                default: return DeployData.EXT_JSON;
            }
        }

        /// <summary>The setting json as text (logs and dumps).</summary>
        public string ToJson()
        {
            return ToString();
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(SettingJsonData?.Contents ?? new byte[0]);
        }
    }
}
