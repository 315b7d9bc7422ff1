/*
 * Keeps one folder path in the user settings, choosing the setting by the property name given to
 * the constructor and reaching it by reflection. GetFolder returns the stored path when that
 * folder exists; otherwise it stores and returns the user's Personal folder.
 */
using System;
using System.IO;
using SettingFileEditor.Properties;

namespace SettingFileEditor.Models.ETC.Files
{
    public class SaveFolderManager : ISaveFolderManager
    {
        private string SavePropertyName { get; }

        public SaveFolderManager(string savePropertyName)
        {
            SavePropertyName = savePropertyName;
        }

        public string GetFolder()
        {
            var lastDirectory = Settings.Default.GetType().GetProperty(SavePropertyName).
                GetValue(Settings.Default) as string;
            // A null path or a folder that no longer exists fails this check and falls through to
            // the default.
            if (Directory.Exists(lastDirectory))
            {
                return lastDirectory;
            }

            var initialFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveFolder(initialFolder);

            return initialFolder;
        }

        /// <summary>
        /// フォルダを保存する
        /// </summary>
        /// <param name="folderPath"></param>
        public void SaveFolder(string folderPath)
        {
            Settings.Default.GetType().GetProperty(SavePropertyName).
                SetValue(Settings.Default, folderPath);
            Settings.Default.Save();
        }


    }
}
