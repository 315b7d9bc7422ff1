/*
 * Drives an export dialog that writes a CSV header row of keys. In add mode the keys are merged
 * into the first row of an existing CSV or ZIP file; otherwise they follow the deploy profile
 * header names in a new file. Picking a path runs CheckZip, which asks for a ZIP's password,
 * verifies it and stores it for the later read, or clears the path if the check fails. CanExport
 * re-runs whenever the mode or path changes. A successful export writes plain CSV or a
 * password-protected ZIP, then closes the window through the service.
 */
using System;
using System.IO;
using System.Text;
using Reactive.Bindings;
using SettingFileEditor.Properties;
using SettingFileEditor.Services;
using Umbrella.Common.Util;
using Livet;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using SettingFileEditor.Models;
using UmbrellaUIModules.Models;
using Ionic.Zip;
using Umbrella.PF.BusinessLogic.Deploy;
using SettingFileEditor.Services.InputPassword;

namespace SettingFileEditor.ViewModels
{
    public class ExportWindowViewModel : ViewModel
    {
        /// <summary>
        /// True by default; true means add keys to an existing file, false means create a new file,
        /// and the value also enables BrowseCommand.
        /// </summary>
        public ReactiveProperty<bool> IsAddMapplyKeyMode { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<string> DeployProfileFilePath { get; } = new ReactiveProperty<string>();

        public ReactiveCommand BrowseCommand { get; }
        public ReactiveCommand ExportCommand { get; }
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private ExportWindowService Service { get; }
        private IEnumerable<string> MapplyKeys { get; }

        /// <summary>
        /// Set only by CheckZip after the password check passes, and read only when a ZIP source is
        /// opened in ExportMapplyKey.
        /// </summary>
        private string _inputFilePassword;

        public ExportWindowViewModel(ExportWindowService service, IEnumerable<string> mapplyKeys)
        {
            Service = service;
            MapplyKeys = mapplyKeys;

            BrowseCommand = IsAddMapplyKeyMode.ToReactiveCommand();
            BrowseCommand.Subscribe(_ =>
            {
                DeployProfileFilePath.Value = ExportWindowService.OpenImportFileDialog(DeployProfileFilePath.Value);
            });

            // A change to either property re-evaluates CanExport, and the command starts disabled
            // until the first result arrives.
            ExportCommand = new[]
            {
                IsAddMapplyKeyMode.Select(_ => CanExport()),
                DeployProfileFilePath.Select(_ => CanExport()),
            }.Merge().ToReactiveCommand(false);
            ExportCommand.Subscribe(_ =>
            {
                ExportMapplyKey();
            });

            CancelCommand.Subscribe(_ =>
            {
                service.Canceled();
            });

            // Runs on every path change, including clearing, so a ZIP's password is checked as
            // soon as the file is picked.
            DeployProfileFilePath.Subscribe(_ =>
            {
                CheckZip();
            });
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        private bool CanExport()
        {
            // New-file mode can always export; add mode needs a non-empty path.
            return !IsAddMapplyKeyMode.Value || (!string.IsNullOrEmpty(DeployProfileFilePath.Value));
        }

        private void ExportMapplyKey()
        {
            try
            {
                List<string[]> csvDataList = null;

                // 機能公開が既存設定ファイルを選んだ場合は、その設定ファイルからCSV情報を抜き出し
                if (IsAddMapplyKeyMode.Value)
                {
                    string importCsvTeext = null;
                    string importCsvFilePath = DeployProfileFilePath.Value;
                    if (importCsvFilePath.EndsWith(ExtType.Zip.GetString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only the first entry of the archive is read, using the password stored
                        // by CheckZip.
                        using (var sr = new ZipInputStream(new FileStream(importCsvFilePath, FileMode.Open)) { Password = _inputFilePassword })
                        {
                            long size = sr.GetNextEntry().UncompressedSize;
                            var byteData = new byte[size];

                            int bufPos = 0;
                            // Read can return fewer bytes than requested, so the loop continues
                            // until the buffer is full or the stream ends; bufPos then holds the
                            // count actually read.
                            while (bufPos < (int)size)
                            {
                                int num = sr.Read(byteData, bufPos, ((int)size) - bufPos);
                                if (num == 0)
                                {
                                    break;
                                }
                                bufPos += num;
                            }

                            importCsvTeext = Encoding.UTF8.GetString(byteData, 0, bufPos);
                        }
                    }
                    else
                    {
                        importCsvTeext = File.ReadAllText(importCsvFilePath);
                    }

                    csvDataList = CsvUtil.CsvTextToList(importCsvTeext, ",", true);
                    
                    // Union keeps the existing header order and appends only new keys. For
                    // example, header [a,b] with keys [b,c,c] becomes [a,b,c]. Rows after the
                    // header stay as they were read.
                    csvDataList[0] = csvDataList.First().Union(MapplyKeys.Distinct()).ToArray();
                }

                // 機能公開が新しいファイルを作成するよう選んだ場合は、公開される項目もCSVに出力
                else
                {
                    csvDataList = new List<string[]>();
                    // A new file gets a single header row: the profile header names followed by
                    // the distinct keys.
                    csvDataList.Add(Deploy.GetProfileHeaderNames().ToArray().Concat(MapplyKeys.Distinct()).ToArray());
                }

                string csvText = CsvUtil.StringsToCsvText(csvDataList, ",");

                var exportCsvFilePath = IsAddMapplyKeyMode.Value
                    ? ExportWindowService.OpenExportFileDialogForAdd(DeployProfileFilePath.Value)
                    : ExportWindowService.OpenExportFileDialogForNew();

                // A null or empty path ends the export without writing anything and leaves the
                // window open.
                if (string.IsNullOrEmpty(exportCsvFilePath))
                {
                    return;
                }

                if (exportCsvFilePath.EndsWith(ExtType.Zip.GetString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // パスワード
                    ResultInfo<string> inputPassword =  new InputPasswordWindowService(null).Show(owner: null, isAllowEmpty: false);
                    if (!inputPassword.IsSuccess)
                    {
                        return;
                    }

                    using (var fileStream = new FileStream(exportCsvFilePath, FileMode.Create))
                    using (var createStream = new ZipOutputStream(fileStream) {Password = inputPassword.Value})
                    {
                        // The single entry is named after the output file's base name plus the Csv
                        // extension type.
                        createStream.PutNextEntry(Path.GetFileNameWithoutExtension(exportCsvFilePath) + "." + ExtType.Csv.GetString());
                        var csvByteArray = Encoding.UTF8.GetBytes(csvText);
                        createStream.Write(csvByteArray, 0, csvByteArray.Length);
                    }
                }
                else
                {
                    File.WriteAllText(exportCsvFilePath, csvText);
                }

                // The window closes only after the write succeeds; any exception shows its message
                // instead and leaves the window open.
                Service.Close();
            }
            catch (Exception ex)
            {
                WindowServiceCommon.ShowErrorMessage(ex.Message);
            }
        }

        private void CheckZip()
        {
            // Null, empty and non-ZIP paths return here without a prompt.
            if (DeployProfileFilePath?.Value?.EndsWith(ExtType.Zip.GetString(), StringComparison.OrdinalIgnoreCase) != true)
            {
                return;
            }

            var inputPassword = new InputPasswordWindowService(null).Show(owner: null, isCheck: true);
            if (inputPassword.IsSuccess != true)
            {
                WindowServiceCommon.ShowErrorMessage(Resources.APP_GENERIC_FILE_OPEN_ERROR_MESSAGE);
                // Clearing the path re-enters CheckZip through the subscription, which returns at
                // once, and in add mode it disables export.
                DeployProfileFilePath.Value = string.Empty;
                return;
            }

            if (!ZipFile.CheckZipPassword(DeployProfileFilePath.Value, inputPassword.Value))
            {
                WindowServiceCommon.ShowErrorMessage(Resources.APP_GENERIC_FILE_OPEN_PASSWORD_ERROR_MESSAGE);
                DeployProfileFilePath.Value = string.Empty;
                return;
            }

            _inputFilePassword = inputPassword.Value;
        }
    }
}
