/*
 * Represents a setting file that carries the overwritable values parsed from its JSON text. Create
 * reads the file as UTF-8 and returns null when no such values can be parsed, which
 * SettingFileCreater turns into a plain SettingFile.
 */
using System.IO;
using System.Text;

namespace MassDeploymentTool.Models
{
    public class SettingJsonFile : SettingFileCommon, ISettingJsonFile
    {
        /// <summary>
        /// 上書き可能プロパティ
        /// </summary>
        public OverwritableJsonData OverwritableData { get; }

        private SettingJsonFile(string filePath, OverwritableJsonData overwriteData) : base(filePath)
        {
            OverwritableData = overwriteData;
        }

        public static SettingJsonFile Create(string filePath)
        {
            var overwriteData = OverwritableJsonDataCreater.CreateFromJsonText(File.ReadAllText(filePath, Encoding.UTF8));
            if (overwriteData == null) return null;

            return new SettingJsonFile(filePath, overwriteData);
        }
    }
}
