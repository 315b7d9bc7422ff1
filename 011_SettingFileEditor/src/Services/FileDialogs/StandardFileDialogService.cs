/*
 * Builds Win32 open and save dialogs from ExtType lists and returns the chosen path, or null when
 * the user cancels. Both kinds go through OpenDialog. It starts in the folder of an existing
 * initial file, otherwise in the folder from saveFolderManager, otherwise in the user's Personal
 * (Documents) folder. After a confirmed choice it stores the chosen folder back into the manager,
 * so the next dialog sharing that manager starts there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SettingFileEditor.Models.ETC.Files;
using UmbrellaUIModules.Models;
using ExtType = UmbrellaUIModules.Models.ExtType;

namespace SettingFileEditor.Services.FileDialogs
{
    /// <summary>
    /// Dialog open/save service.
    /// </summary>
    public static class StandardFileDialogService
    {
        /// <summary>
        /// All the given types are merged into one filter entry under filterName.
        /// </summary>
        public static string OpenFile(IEnumerable<ExtType> filterExtTypes, string filterName, ISaveFolderManager saveFolderManager = null, string initialFilePath = null)
        {
            //  Generate FileDialog.
            var dialog = new OpenFileDialog
            {
                Filter = CreateFilterString(filterName, filterExtTypes),
            };

            return OpenDialog(dialog, saveFolderManager, initialFilePath);
        }

        /// <summary>
        /// A null dictionary returns null without showing any dialog.
        /// </summary>
        public static string SaveFile(Dictionary<IEnumerable<ExtType>, string> filterExtTypePairs, ISaveFolderManager saveFolderManager = null, string initialFilePath = null)
        {
            if (filterExtTypePairs == null)
            {
                return null;
            }

            return OpenDialog(
                new SaveFileDialog
                {
                    Filter = CreateFilterString(filterExtTypePairs),
                    FilterIndex = SelectExtensionIndex(initialFilePath, filterExtTypePairs)
                },
                saveFolderManager,
                initialFilePath);
        }

        private static string OpenDialog(FileDialog dialog, ISaveFolderManager saveFolderManager, string initialFilePath)
        {
            // The initial path is used only when it names an existing file; otherwise the file
            // name and default extension are left empty.
            var isFileExists = File.Exists(initialFilePath);

            dialog.InitialDirectory = isFileExists
                ? Path.GetDirectoryName(initialFilePath)
                : saveFolderManager?.GetFolder() ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            dialog.FileName = isFileExists
                ? Path.GetFileName(initialFilePath)
                : "";
            dialog.DefaultExt = isFileExists
                ? Path.GetExtension(initialFilePath)
                : "";
            var result = dialog.ShowDialog();

            // False means the user cancelled, so nothing is saved to the folder manager.
            if (result == false)
            {
                return null;
            }

            if (saveFolderManager != null)
            {
                saveFolderManager.SaveFolder(Path.GetDirectoryName(dialog.FileName));
            }

            return dialog.FileName;
        }

        private static string CreateFilterString(string name, IEnumerable<ExtType> filterExtTypes)
        {
            // Makes a single entry; for example, if GetString gives "csv" and "zip", the result is
            // "Label|*.csv;*.zip".
            return name + "|" + string.Join(";", filterExtTypes.Select(type => "*." + type.GetString()));
        }

        private static string CreateFilterString(Dictionary<IEnumerable<ExtType>, string> filterExtTypes)
        {
            // Each pair becomes "Label (*.csv)|*.csv", and pairs are joined with "|". FilterIndex
            // counts these pairs from 1, in the same enumeration order used here.
            return string.Join("|", filterExtTypes.Select(pair => pair.Value + " (" + string.Join(";", pair.Key.Select(type => "*." + type.GetString())) + ")|" + string.Join(";", pair.Key.Select(type => "*." + type.GetString()))));
        }

        private static int SelectExtensionIndex(string filePath, Dictionary<IEnumerable<ExtType>, string> filterExtTypes)
        {
            // A null or missing path gives File.Exists false, so the first filter is selected.
            if (!File.Exists(filePath))
            {
                return 1;
            }

            var extTypes = filterExtTypes.Select(types => types.Key).ToList();

            var ext = Path.GetExtension(filePath);
            // The result is the 1-based position of the first key group with a GetString value
            // equal (ignoring case) to Path.GetExtension's result. FindIndex returns -1 on no
            // match, so the +1 gives 0, which the range check below rejects.
            var index = extTypes.FindIndex(types => types.Select(type => type.GetString()).Any(type => type.Equals(ext, System.StringComparison.OrdinalIgnoreCase))) + 1;

            // ヒットしなかった場合は先頭を選択する
            if (index >= 1 && index <= filterExtTypes.Count)
            {
                return index;
            }

            return 1;
        }
    }
}
