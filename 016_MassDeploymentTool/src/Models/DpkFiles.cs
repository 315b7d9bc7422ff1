/*
 * Loads setting files as parsed, overwritable JSON: DpkFile reads a plain file, while EdpkFile
 * reads one with a password and keeps that password. Both share a base that stores the file path
 * and the parsed data. Constructors are private, so each type is built only through Create, which
 * returns null instead of an object when parsing yields null; an instance therefore always holds
 * non-null data.
 */
namespace MassDeploymentTool.Models
{
    public class DpkFile : DpkFileCommon
    {
        private DpkFile(string filePath, OverwritableJsonData overwriteData) : base(filePath, overwriteData)
        {
        }

        public static DpkFile Create(string filePath)
        {
            string jsonText = DpkFileManager.GetSettingJson(filePath);
            OverwritableJsonData overwriteData = OverwritableJsonDataCreater.CreateFromJsonText(jsonText);

            if (overwriteData is null)
            {
                return null;
            }

            return new DpkFile(filePath, overwriteData);
        }
    }

    public class EdpkFile : DpkFileCommon
    {
        private EdpkFile(string filePath, OverwritableJsonData overwriteData, string password) : base(filePath, overwriteData)
        {
            Password = password;
        }

        public string Password { get; }

        public static EdpkFile Create(string filePath, string password)
        {
            // Same steps as DpkFile.Create, except the password is passed to the reader and stored
            // on the result.
            string jsonText = DpkFileManager.GetSettingJson(filePath, password);
            OverwritableJsonData overwriteData = OverwritableJsonDataCreater.CreateFromJsonText(jsonText);

            if (overwriteData is null)
            {
                return null;
            }

            return new EdpkFile(filePath, overwriteData, password);
        }
    }

    public abstract class DpkFileCommon : SettingFileCommon, ISettingJsonFile
    {
        public DpkFileCommon(string filePath, OverwritableJsonData overwriteData) : base(filePath)
        {
            OverwritableData = overwriteData;
        }
        public OverwritableJsonData OverwritableData { get; }
    }
}
