/*
 * Static helpers that open open and save dialogs for setting files of the Json, Dpk and Edpk
 * types. They go through StandardFileDialogService and share the "SaveFolderPath" folder memory
 * with the other dialog services.
 */
using SettingFileEditor.Models.ETC.Files;
using SettingFileEditor.Services.FileDialogs;
using System.Collections.Generic;
using UmbrellaUIModules.Models;
using ExtType = UmbrellaUIModules.Models.ExtType;

namespace SettingFileEditor.Services.FileDialogs
{
    /// <summary>
    /// 設定ファイル選択ボタン左のサービス
    /// </summary>
    public static class SettingFileDialogService
    {
        /// <summary>
        /// Offers a single filter entry that accepts all three setting-file types.
        /// </summary>
        public static string OpenFileDialog() => StandardFileDialogService.OpenFile(
            filterExtTypes: new[] { ExtType.Json, ExtType.Dpk, ExtType.Edpk },
            filterName: Properties.Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE,
            saveFolderManager: new SaveFolderManager("SaveFolderPath"));

        /// <summary>
        /// Offers three separate filter entries in the order Json, Dpk, Edpk; an existing
        /// oldFilePath sets the starting folder and file name.
        /// </summary>
        public static string SaveFileDialog(string oldFilePath = "")
        {
            var filterTypes = new Dictionary<IEnumerable<ExtType>, string>
            {
                { new[] { ExtType.Json }, Properties.Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE },
                { new[] { ExtType.Dpk }, Properties.Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE },
                { new[] { ExtType.Edpk }, Properties.Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE }
            };
            return StandardFileDialogService.SaveFile(filterExtTypePairs: filterTypes, saveFolderManager: new SaveFolderManager("SaveFolderPath"), oldFilePath);
        }
    }
}
