/*
 * Edits a newline-separated list of filter values for one condition type, either typed by hand or
 * appended from a file. A CSV file goes through the device-list utility, which pulls out the
 * column that matches Type; any other file is read line by line. Both paths cap the list at 10000
 * lines of at most 255 characters, and OK checks the same limits before accepting. GetResult
 * splits the text, dropping empty lines and duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Interactivity;
using Umbrella.Common.Log;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Umbrella.Common.Util.DeviceList;

namespace Bralenix.ViewModels
{
    public class ConditionDialogViewModel : ViewModel
    {
        private readonly Action<string> _showMessage;

        private bool IsAccept { get; set; }
        public ReactiveProperty<ConditionType> Type { get; }
        public ReactiveProperty<Cursor> Cursor { get; } = new ReactiveProperty<Cursor>(System.Windows.Input.Cursors.Arrow);
        public ReactiveProperty<string> Content { get; }
        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public ConditionDialogViewModel(
            ConditionDialogService service,
            OpenDlgType openmode,
            ConditionType type,
            List<string> content,
            Action<string> showMessage,
            Action closeAction)
        {
            this._showMessage = showMessage;

            this.Type = new ReactiveProperty<ConditionType>(type);
            // The incoming values become one CRLF-joined block of text; an empty list gives an
            // empty string.
            this.Content = new ReactiveProperty<string>(string.Join("\r\n", content));

            this.OkCommand.Subscribe(() =>
            {
                var check = CheckConditionValid();
                if (!check.isValid)
                {
                    showMessage?.Invoke(check.result);
                    return;
                }

                IsAccept = true;
                closeAction.Invoke();
            });

            this.CancelCommand.Subscribe(closeAction);

            // The handler is async so the file is read on a worker thread while the UI stays
            // responsive.
            this.SelectFileCommand.Subscribe(async () =>
            {
                var path = service.ShowSelectFileDialog(openmode);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                // A path that was chosen but no longer exists is reported instead of being read.
                if (!System.IO.File.Exists(path))
                {
                    this._showMessage.Invoke(Resources.Message_Error_InvalidFilePath);
                    return;
                }

                // Any exception is caught inside the task, so the arrow cursor is restored
                // afterwards in every case.
                this.Cursor.Value = System.Windows.Input.Cursors.Wait;
                await Task.Run(() =>
                {
                    try
                    {
                        // The check is on the file's last characters, so ".csv" and ".CSV" both
                        // take the device-list path.
                        if (path.EndsWith("csv", StringComparison.OrdinalIgnoreCase))
                        {
                            var res = ReadDeviceList(path);

                            // A CRLF separator is added only when content already exists; existing
                            // "a" plus read "b\r\n" gives "a\r\nb\r\n".
                            res = this.Content.Value + (string.IsNullOrEmpty(this.Content.Value) ? res : "\r\n" + res);

                            // The limits are checked on the combined text, and the content is
                            // replaced only if it passes.
                            if (CheckData(res, 10000, 255))
                            {
                                this.Content.Value = res;
                            }
                        }
                        else
                        {
                            // ReadLines is lazy, so the counting, length check and join each read
                            // the file again.
                            var lines = System.IO.File.ReadLines(path);
                            if (lines.Count() > 10000)
                            {
                                this._showMessage.Invoke(Resources.Message_Error_FilterItemTooMany);
                                return;
                            }

                            if (lines.Any(n => n.Length > 255))
                            {
                                this._showMessage.Invoke(Resources.Message_Error_FilterItemLenthTooLong);
                                return;
                            }

                            var res = string.Join("\r\n", lines);
                            res = this.Content.Value + (string.IsNullOrEmpty(this.Content.Value) ? res : "\r\n" + res);

                            this.Content.Value = res;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(Umbrella.Common.Data.Log.LogCategory.File, $"{e}");
                    }
                }).ConfigureAwait(true);

                this.Cursor.Value = System.Windows.Input.Cursors.Arrow;
            });
        }

        /// <summary>
        /// Empty entries are removed, so blank lines do not count toward maxCount; on failure the
        /// matching message is shown and false is returned.
        /// </summary>
        public bool CheckData(string data, int maxCount, int maxLength = 255)
        {
            var lines = data.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length > maxCount)
            {
                this._showMessage.Invoke(Resources.Message_Error_FilterItemTooMany);
                return false;
            }
                
            if (lines.Any(n => n.Length > maxLength))
            {
                this._showMessage.Invoke(Resources.Message_Error_FilterItemLenthTooLong);
                return false;
            }

            return true;
        }

        private string ReadDeviceList(string path)
        {
            try
            {
                string propertyName = string.Empty;
                string content = string.Empty;

                // The header metadata lists each known column, and each column's properties hold
                // its possible header labels.
                var columnInfoList = DeviceListPro3Util.GetDeviceListPro3HeaderData();
                var devices = DeviceListPro3Util.GetDeviceListPro3Data(path);

                // The first row is treated as the header row; with no rows, propertyName stays
                // empty.
                var firstRow = devices.FirstOrDefault();
                firstRow?.GetType().GetProperties().ToList().ForEach(p =>
                {
                    columnInfoList.ForEach(column =>
                    {
                        column.GetType().GetProperties().Where(n=>n.Name != "ID").ToList().ForEach(property =>
                        {
                            // Each of the column's properties, except one named "ID", is compared
                            // with the header cell in the current row property.
                            if ((string)property.GetValue(column) == (string)p.GetValue(firstRow))
                            {
                                // Only the column whose Id fits the selected Type counts; if
                                // several match, the last one wins.
                                if((this.Type.Value == ConditionType.ModelName && column.Id == "model_name") ||
                                   (this.Type.Value == ConditionType.NodeName && column.Id == "node_name") ||
                                   (this.Type.Value == ConditionType.IpAddress && column.Id == "ip_address") ||
                                   (this.Type.Value == ConditionType.SerialNumber && column.Id == "serial_number") ||
                                   (this.Type.Value == ConditionType.MacAddress && column.Id == "mac_address"))
                                {
                                    propertyName = p.Name;
                                }
                            }
                        });
                    });
                });

                // No header matched the selected type, so nothing is added.
                if (string.IsNullOrEmpty(propertyName))
                {
                    return string.Empty;
                }

                // The header row is skipped, and each value is followed by CRLF; a null value
                // gives an empty line.
                devices.Skip(1).ToList().ForEach(n =>
                {
                    content += n.GetType().GetProperty(propertyName)?.GetValue(n) + "\r\n";
                });

                return content;
            }
            catch (Exception)
            {
                // Any read or parse error counts as no data, which adds nothing to the content.
                return string.Empty;
            }
        }

        private (bool isValid, string result) CheckConditionValid()
        {
            // Empty lines are kept here, so blank lines count toward the 10000 limit, unlike in
            // CheckData. Line length is checked before count.
            var list = this.Content.Value.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            if (list.Any(c => c.Length > 255))
            {
                return (false, Resources.Message_Error_FilterItemLenthTooLong);
            }
            if (list.Count > 10000)
            {
                return (false, Resources.Message_Error_FilterItemTooMany);
            }

            return (true, string.Empty);
        }

        public (bool isAccept, List<string> content) GetResult()
        {
            // For example "a\r\n\r\na\r\nb" gives ["a","b"]. The list is returned even when
            // IsAccept is false.
            var contentlist = this.Content.Value.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return (this.IsAccept, contentlist.Distinct().ToList());
        }
    }
}
