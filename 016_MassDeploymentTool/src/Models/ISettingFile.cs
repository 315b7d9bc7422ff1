using System.IO;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// A file chosen to be set to devices.
    /// </summary>
    public interface ISettingFile
    {
        FileInfo FileInformation { get; }

        string FileName { get; }

        string FilePath { get; }
    }

    /// <summary>
    /// A setting file whose JSON holds values the device list may overwrite.
    /// </summary>
    public interface ISettingJsonFile : ISettingFile
    {
        OverwritableJsonData OverwritableData { get; }
    }
}
