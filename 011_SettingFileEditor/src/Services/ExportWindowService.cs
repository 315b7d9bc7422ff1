/*
 * Shows the export window modally and provides static open and save dialogs for CSV or ZIP
 * deployment-profile files. All the dialogs go through StandardFileDialogService and remember
 * their folder under the key "SaveFolderPath". The window's view model receives this service, so
 * it can close the window through Canceled or Close, both of which call Dismiss on the stored
 * window reference.
 */
using SettingFileEditor.Models.ETC.Files;
using SettingFileEditor.Services.FileDialogs;
using SettingFileEditor.ViewModels;
using SettingFileEditor.Views;
using System.Collections.Generic;
using System.Windows;
using UmbrellaUIModules.Models;
using ExtType = UmbrellaUIModules.Models.ExtType;
using StandardFileDialogService = SettingFileEditor.Services.FileDialogs.StandardFileDialogService;

namespace SettingFileEditor.Services
{
    /// <summary>
    /// 記憶装置プロファイルの転送設定ウィンドウサービスクラス
    /// </summary>
    public class ExportWindowService : DialogServiceCommon
    {
        /// <summary>
        /// Last window shown; while it is still null, Dismiss does nothing.
        /// </summary>
        private Window window = null;

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ExportWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        /// <param name="mapplyKeys"></param>
        public string ShowDialog(IEnumerable<string> mapplyKeys)
        {
            // The owner set here is Application.Current.MainWindow rather than the OwnerWindow
            // given to the constructor, and the window is shown directly instead of through the
            // base helper.
            window = new ExportWindow
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = new ExportWindowViewModel(this, mapplyKeys)
            };
            window.ShowDialog();
            // Returns an empty string however the window was closed.
            return string.Empty;
        }

        /// <summary>
        /// A path to an existing file opens the dialog in that file's folder with that file name
        /// filled in; otherwise the remembered folder is used.
        /// </summary>
        public static string OpenImportFileDialog(string filePath = "")
        {
            return StandardFileDialogService.OpenFile(
                filterExtTypes: new[] { ExtType.Csv, ExtType.Zip },
                filterName: Properties.Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER,
                saveFolderManager: new SaveFolderManager("SaveFolderPath"),
                initialFilePath: filePath);
        }

        public static string OpenExportFileDialogForNew()
        {
            // CSV and ZIP are offered as separate filter entries, with CSV first.
            var filterTypes = new Dictionary<IEnumerable<ExtType>, string>
            {
                { new[] { ExtType.Csv }, Properties.Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER },
                { new[] { ExtType.Zip }, Properties.Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER }
            };
            // With no initial path, the dialog starts in the remembered or default folder with
            // filter index 1.
            return StandardFileDialogService.SaveFile(filterExtTypePairs: filterTypes, saveFolderManager: new SaveFolderManager("SaveFolderPath"), null);
        }

        public static string OpenExportFileDialogForAdd(string oldFilePath = "")
        {
            var filterTypes = new Dictionary<IEnumerable<ExtType>, string>
            {
                { new[] { ExtType.Csv }, Properties.Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER },
                { new[] { ExtType.Zip }, Properties.Resources.MAIN_SELECT_DEPLOYMENT_PROFILE_FILTER }
            };
            return StandardFileDialogService.SaveFile(filterExtTypePairs: filterTypes, saveFolderManager: new SaveFolderManager("SaveFolderPath"), oldFilePath);
        }

        /// <summary>
        /// Closes the window shown by ShowDialog; the null check covers calls made before any
        /// window exists.
        /// </summary>
        private void Dismiss()
        {
            window?.Close();
        }

        public void Canceled() => Dismiss();

        public void Close() => Dismiss();
    }
}
