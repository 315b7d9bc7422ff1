/*
 * Contract for reading and storing one remembered folder path.
 */
using SettingFileEditor.Properties;

namespace SettingFileEditor.Models.ETC.Files
{
    public interface ISaveFolderManager
    {
        string GetFolder();
        void SaveFolder(string folderPath);
    }
}
