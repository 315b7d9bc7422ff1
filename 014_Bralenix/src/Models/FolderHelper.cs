/*
 * Opens WindowsAPICodePack folder, open and save dialogs for the application and returns the
 * chosen path. The license, DJF, update and general send-file choosers all funnel into SelectFile,
 * each passing its own filters followed by an All Files filter. SelectFile and
 * SelectSettingFileSavePath start in the parent of the common Documents folder, and they can
 * relabel the OK button through CommonFileDialogReflector. When the user cancels, SelectFile
 * returns the caller's initial path, SelectSettingFileSavePath returns an empty string, and
 * ShowSelectFolderDialog returns the path it was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Bralenix.Models
{
    public static class FolderHelper
    {
        /// <summary>
        /// Filter patterns keyed by the names that ShowSelectFileDialog looks up; patterns within
        /// one entry are separated by semicolons. SendFileWithCpjl is the SendFile list with *.cpjl
        /// and *.fpjl added.
        /// </summary>
        public static readonly Dictionary<string, string> FilterStringDict = new Dictionary<string, string>()
        {
            // ここを行末で改行すると \r\n が入るのでダイアログで認識してくれない
            {"SendFile", @"*.prn;*.pml;*.pjl;*.djf;*.blf,*.bin;*.dpk;*.edpk;*ldpk;*eldpk;*.json;*.ssf;*.pjlf;*.pclf"},
            {"SendFileWithCpjl", @"*.prn;*.pml;*.pjl;*.djf;*.blf,*.bin;*.cpjl;*.fpjl;*.dpk;*.edpk;*ldpk;*eldpk;*.json;*.ssf;*.pjlf;*.pclf"},
            {"CustomUi", @"*.djf"},
            {"MApply", @"*.csv;*.zip"}
        };

        /// <summary>
        /// Chooses which filter set ShowSelectFileDialog builds. AutoConfiguration uses the
        /// send-file patterns but, unlike SendFile, adds no deployment profile filter.
        /// </summary>
        public enum SelectFileType
        {
            SendFile,
            CustomUi,
            AutoConfiguration,
        }

        /// <summary>
        /// Returns the folder chosen with OK; on any other result it returns filePath unchanged.
        /// </summary>
        public static string ShowSelectFolderDialog(string filePath, Window window = null)
        {
            string selectAnotherPath;
            using (var dlg = new CommonOpenFileDialog())
            {
                dlg.IsFolderPicker = true;
                dlg.Multiselect = false;
                // GetDirectoryName yields the parent of the common Documents folder, for example
                // C:\Users\Public for C:\Users\Public\Documents; this is used only when filePath
                // is not an existing directory.
                var isCurrentPath = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                dlg.InitialDirectory = Directory.Exists(filePath) ? filePath : isCurrentPath;

                // With no owner window the dialog is shown without an owner; otherwise it is modal
                // to the given window.
                selectAnotherPath = (window == null ? dlg.ShowDialog() : dlg.ShowDialog(window)) == CommonFileDialogResult.Ok
                    ? dlg.FileName
                    : filePath;
            }
            return selectAnotherPath;
        }

        /// <summary>
        /// Offers .lic files first, then All Files, with the default title and OK label; maxSize is
        /// in megabytes, as SelectFile interprets it.
        /// </summary>
        public static string SelectLicenseFile(string filePath, int maxSize, Window ownerWindow = null)
        {
            return SelectFile(string.Empty, filePath, string.Empty, ownerWindow, maxSize, new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_LICFiles, "*.lic"), new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_AllFiles, "*.*"));
        }

        /// <summary>
        /// Shows no owner window.
        /// </summary>
        public static string SelectDjfFile(string filePath, int maxSize)
        {
            return SelectFile(string.Empty, filePath, string.Empty, null, maxSize, new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_DJFFiles, "*.djf"), new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_AllFiles, "*.*"));
        }

        public static string SelectUpdateFile(string filePath, int maxSize, Window ownerWindow)
        {
            // One filter covers *.bin, *.blf and *.djf together, followed by All Files.
            return SelectFile(string.Empty, filePath, string.Empty, ownerWindow, maxSize, new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_FirmwareFiles, "*.bin;*.blf;*.djf"), new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_AllFiles, "*.*"));
        }

        /// <summary>
        /// Returns the extension with its leading dot, for example .prn; any exception is logged as
        /// fatal and turned into an empty string.
        /// </summary>
        public static string GetFileExtension(string filePath)
        {
            try
            {
                return Path.GetExtension(filePath);
            }
            catch (Exception e)
            {
                Logger.Fatal(LogCategory.CatchError, e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The save dialog asks before overwriting and always appends defaultExtension. Filters are
        /// added in the order given. The method returns the chosen path on OK and an empty string
        /// otherwise.
        /// </summary>
        public static string SelectSettingFileSavePath(string title, string okBtnText, string defaultFileName, string defaultExtension, Window ownerWindow, params CommonFileDialogFilter[] filters)
        {
            using (var saveFileDialog = new CommonSaveFileDialog())
            {
                saveFileDialog.Title = title;
                saveFileDialog.DefaultExtension = defaultExtension;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.AlwaysAppendDefaultExtension = true;
                string isCurrentPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(isCurrentPath);
                filters.ToList().ForEach(saveFileDialog.Filters.Add);
                saveFileDialog.DefaultFileName = defaultFileName;
                // This runs before ShowDialog; an empty okBtnText leaves the default label.
                CommonFileDialogReflector.SetOkButtonText(saveFileDialog, okBtnText);
                if ((ownerWindow == null ? saveFileDialog.ShowDialog() : saveFileDialog.ShowDialog(ownerWindow)) == CommonFileDialogResult.Ok)
                {
                    return saveFileDialog.FileName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// maxSize is a limit in megabytes, and 0 means no limit. The method returns the chosen
        /// file if it passes the size check. If the file is too large, or the user cancels, it
        /// returns initFilePath. If any exception occurs, it logs it, shows an error dialog and
        /// returns an empty string.
        /// </summary>
        public static string SelectFile(string title, string initFilePath, string okBtnText, Window ownerWindow, int maxSize, params CommonFileDialogFilter[] filters)
        {
            try
            {
                using (var saveFileDialog = new CommonOpenFileDialog())
                {
                    saveFileDialog.IsFolderPicker = false;
                    saveFileDialog.Multiselect = false;
                    filters.ToList().ForEach(saveFileDialog.Filters.Add);
                    string isCurrentPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                    saveFileDialog.InitialDirectory = Path.GetDirectoryName(isCurrentPath);
                    // RestoreDirectory asks the dialog to restore the current directory after it
                    // closes.
                    saveFileDialog.RestoreDirectory = true;
                    // An empty okBtnText or title keeps the dialog's default label and title.
                    if (okBtnText != string.Empty)
                        CommonFileDialogReflector.SetOkButtonText(saveFileDialog, okBtnText);

                    if (title != string.Empty)
                        saveFileDialog.Title = title;

                    if ((ownerWindow == null ? saveFileDialog.ShowDialog() : saveFileDialog.ShowDialog(ownerWindow)) == CommonFileDialogResult.Ok)
                    {
                        FileInfo fileInfo = new FileInfo(saveFileDialog.FileName);
                        // The file must be strictly smaller than the limit: with maxSize 200 the
                        // limit is 200 × 1024 × 1024 = 209,715,200 bytes, so a file of exactly
                        // that size is rejected.
                        if (maxSize == 0 || fileInfo.Length < maxSize * 1024 * 1024)
                        {
                            return saveFileDialog.FileName;
                        }
                        // After the size warning, control falls through to return initFilePath, so
                        // an oversized choice behaves like a cancel.
                        MessageUtil.ShowMessage(ownerWindow, Bralenix.Properties.Resources.Common_Application_Title, Bralenix.Properties.Resources.Message_Error_FileSizeOver);
                    }
                }
                return initFilePath;
            }
            catch (Exception e)
            {
                Logger.Trace(LogCategory.CatchError, e.Message);
                (new Services.MainWindowService()).ShowErrorDialog(e.Message, App.Current.MainWindow);
                // The empty string lets callers tell a failure apart from a cancel, which returns
                // initFilePath.
                return string.Empty;
            }
        }

        /// <summary>
        /// ファイル選択ダイアログを出して、選択されたファイルパスか、initFilePath を返す
        /// initFilePathを更新しない為、関数の責任がわかりづらい。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="selectFileType"></param>
        /// <param name="solutionEnable"></param>
        /// <param name="ownerWindow"></param>
        /// <returns></returns>
        public static string ShowSelectFileDialog(
            string filePath
            , SelectFileType selectFileType = SelectFileType.SendFile
            , bool solutionEnable = false
            , Window ownerWindow = null
        )
        {
            // Stays empty if selectFileType matches no arm, because the discard arm returns this
            // list; the dialog then offers only All Files.
            var filters = new List<CommonFileDialogFilter>();
            // When solutionEnable is true, the SendFileWithCpjl patterns are used, so .cpjl and
            // .fpjl files are also offered.
            if (solutionEnable)
            {
                filters = selectFileType switch
                {
                    SelectFileType.SendFile => new List<CommonFileDialogFilter> {
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_SendFiles,FilterStringDict["SendFileWithCpjl"]),
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_DeploymentProfile, FilterStringDict["MApply"])
                    },
                    SelectFileType.CustomUi =>
                                        new List<CommonFileDialogFilter> {
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_DJFFiles,FilterStringDict["CustomUi"])
                                        },
                    SelectFileType.AutoConfiguration => new List<CommonFileDialogFilter> {
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_SendFiles,FilterStringDict["SendFileWithCpjl"])
                                        },
                    _ => filters
                };
            }
            else
            {
                filters = selectFileType switch
                {
                    SelectFileType.SendFile => new List<CommonFileDialogFilter> {
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_SendFiles,FilterStringDict["SendFile"]),
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_DeploymentProfile, FilterStringDict["MApply"])
                    },
                    SelectFileType.CustomUi =>
                                        new List<CommonFileDialogFilter> {
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_DJFFiles,FilterStringDict["CustomUi"])
                                        },
                    SelectFileType.AutoConfiguration => new List<CommonFileDialogFilter> {
                            new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_SendFiles,FilterStringDict["SendFile"])
                                        },
                    _ => filters
                };
            }
            // All Files is always appended last, after the type-specific filters.
            filters.Add(new CommonFileDialogFilter(Properties.Resources.Common_DlgFilter_AllFiles, "*.*"));

            // Uses a fixed 200 MB size limit and the default title and OK label; the result
            // follows SelectFile's rules.
            return SelectFile(string.Empty, filePath, string.Empty, ownerWindow, 200, filters.ToArray());
        }
    }
}
