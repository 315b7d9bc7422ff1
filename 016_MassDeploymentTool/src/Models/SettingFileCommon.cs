/*
 * Wraps the path in one FileInfo at construction and derives the file name and full path from it;
 * the file need not exist.
 */
using System.IO;

namespace MassDeploymentTool.Models
{
    public abstract class SettingFileCommon : ISettingFile
    {
        public SettingFileCommon(string filePath)
        {
            FileInformation = new FileInfo(filePath);
        }

        public FileInfo FileInformation { get; }

        public string FileName => FileInformation.Name;

        public string FilePath => FileInformation.FullName;
    }
}
