/*
 * Exports data for the checked devices to a CSV file the user picks. Each handler shows a save
 * dialog, builds the export from `CheckedDeviceList`, then reports success or an error message to
 * the main window. The device-list export gets CSV text from `CsvUtil`, using the configured
 * columns and delimiter, and writes the file here. The transferred-files export hands the
 * configuration sections, device data and chosen path to `TransferredFilesUtil`. Exceptions thrown
 * while exporting are caught and shown in an error dialog rather than propagated.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Umbrella.Common.Util;
using Umbrella.Common.Util.TransferredFiles;

namespace Bralenix.ViewModels {
    public partial class MainWindowViewModel : ViewModel {
        #region ----イベントハンドラ----
        /// <summary>
        /// エクスポート
        /// </summary>
        public void DeviceExport() {
            // The dialog's starting folder is derived from the system-wide public Documents path
            // rather than the user's own.
            var defaultdir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            var dlg = new CommonSaveFileDialog {
                Title = Resources.SaveFileDlg_Title_Export2,
                DefaultFileName = "DevicesList",
                DefaultExtension = "csv",
                OverwritePrompt = true,
                //拡張子が付いてない場合付加するか
                AlwaysAppendDefaultExtension = true,
                InitialDirectory = Path.GetDirectoryName(defaultdir),
            };
            dlg.Filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_DeviceListFile, " *.csv"));
            // The OK button caption is set on the dialog object before `ShowDialog`, so the shown
            // dialog already carries the export label.
            CommonFileDialogReflector.SetOkButtonText(dlg, Resources.SaveFileDlg_Button_Export);

            // Cancelling or closing the dialog skips the whole export: no file is written and no
            // message appears.
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok) {
                try {
                    // CSV作成
                    var (exportable, message, csvStr) = CsvUtil.MakeDeviceListCsv(MakeDeviceDataExport(CheckedDeviceList.List.ToList()), Configuration.SectionDeviceListColumn.Items.ToList(), CsvUtil.GetCsvDelimiterFromConfig());

                    // `MakeDeviceListCsv` returns a flag, a message and the CSV text. Its rows
                    // come from `MakeDeviceDataExport` over a snapshot of the checked devices.
                    // When the flag is false, the message is shown and no file is written.
                    if (exportable) {
                        // CSV保存
                        File.WriteAllText(dlg.FileName, csvStr, new UTF8Encoding(true));  // UTF-8(BOM付き)
                        // The success message is shown only after `WriteAllText` returns, so a
                        // write failure goes to the catch instead. If no dispatcher exists, the
                        // message is skipped.
                        if (Application.Current.Dispatcher != null) {
                            Application.Current.Dispatcher.Invoke(() => {
                                MessageUtil.ShowMessage(_mainWindowService.TargetWindow, Resources.Common_Application_Title, Resources.Message_Info_ExportSucceed, MessageDialogViewModel.MessageType.Info);
                            });
                        }
                    } else {
                        if (Application.Current.Dispatcher != null) {
                            Application.Current.Dispatcher.Invoke(() => {
                                var MainService = new MainWindowService();
                                MainService.ShowErrorDialog(message, _mainWindowService.TargetWindow);
                            });
                        }
                    }
                } catch (Exception ex) {
                    // Any exception from building or writing the CSV ends here: its `Message` text
                    // is shown and nothing is rethrown.
                    var MainService = new MainWindowService();
                    MainService.ShowErrorDialog(ex.Message, _mainWindowService.TargetWindow);
                }

            }
        }

        /// <summary>
        /// 送信履歴エクスポート
        /// </summary>
        public void TransferredFilesExport() {
            var defaultdir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            var dlg = new CommonSaveFileDialog {
                Title = Resources.SaveFileDlg_Title_Export2,
                DefaultFileName = "User-TransferredFiles",
                DefaultExtension = "csv",
                OverwritePrompt = true,
                //拡張子が付いてない場合付加するか
                AlwaysAppendDefaultExtension = true,
                InitialDirectory = Path.GetDirectoryName(defaultdir),
            };
            dlg.Filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_UserTransferredFiles, " *.csv"));
            CommonFileDialogReflector.SetOkButtonText(dlg, Resources.SaveFileDlg_Button_Export);

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok) {
                try {
                    // Each checked item contributes its `DeviceDataCopy`, collected into a list
                    // before the export call.
                    var checkedDeviceDataList = CheckedDeviceList.List.Select(x => x.DeviceDataCopy).ToList();

                    (var isExportSucceed, var errorMsg) = 
                        TransferredFilesUtil.DoTransferredFilesExport(
                            Configuration.SectionTransferredFilesExport,
                            Configuration.SectionPreferences,
                            checkedDeviceDataList,
                            dlg.FileName
                        );

                    // This method writes nothing itself. The utility receives the path and returns
                    // whether the export succeeded, plus an error text that is shown when it did
                    // not.
                    if (isExportSucceed) {
                        if (Application.Current.Dispatcher != null) {
                            Application.Current.Dispatcher.Invoke(() => {
                                MessageUtil.ShowMessage(_mainWindowService.TargetWindow, Resources.Common_Application_Title, Resources.Message_Info_ExportSucceed, MessageDialogViewModel.MessageType.Info);
                            });
                        }
                    } else {
                        if (Application.Current.Dispatcher != null) {
                            Application.Current.Dispatcher.Invoke(() => {
                                var MainService = new MainWindowService();
                                MainService.ShowErrorDialog(errorMsg, _mainWindowService.TargetWindow);
                            });
                        }
                    }
                } catch (Exception ex) {
                    // Exceptions from the transferred-files export are reported the same way as in
                    // the device-list export.
                    var MainService = new MainWindowService();
                    MainService.ShowErrorDialog(ex.Message, _mainWindowService.TargetWindow);
                }
            }
        }
        #endregion
    }
}
