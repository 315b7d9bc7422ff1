/*
 * Static helpers that open open and save dialogs for CSV or ZIP files labelled with
 * EDITOR_MAPPLY_CSV_FILE. The last folder is remembered under the "SaveFolderPath" key, which the
 * other dialog services also use.
 */
using UmbrellaUIModules.Models;
using ExtType = UmbrellaUIModules.Models.ExtType;
using SettingFileEditor.Models.ETC.Files;
using System.Collections.Generic;
using SettingFileEditor.Properties;

namespace SettingFileEditor.Services.FileDialogs
{
    /// <summary>
    /// 配備プロファイル設定ファイル選択ボタン左のサービス
    /// </summary>
    public static class MapplyCsvDialogService
    {
        /// <summary>
        /// Offers one filter entry that accepts both CSV and ZIP files.
        /// </summary>
        public static string OpenFileDialog() => StandardFileDialogService.OpenFile(
            filterExtTypes: new[] { ExtType.Csv, ExtType.Zip },
            filterName: Resources.EDITOR_MAPPLY_CSV_FILE,
            saveFolderManager: new SaveFolderManager("SaveFolderPath"));

        /// <summary>
        /// Offers CSV and ZIP as two filter entries; an existing oldFilePath sets the starting
        /// folder and file name.
        /// </summary>
        public static string SaveFileDialog(string oldFilePath = "")
        {
            var filterTypes = new Dictionary<IEnumerable<ExtType>, string>
            {
                { new[] { ExtType.Csv }, Resources.EDITOR_MAPPLY_CSV_FILE },
                { new[] { ExtType.Zip }, Resources.EDITOR_MAPPLY_CSV_FILE }
            };
            return StandardFileDialogService.SaveFile(filterExtTypePairs: filterTypes, saveFolderManager: new SaveFolderManager("SaveFolderPath"), oldFilePath);
        }
    }
}
