/*
 * Shows devices in a consumable replacement window and wires its three commands: OK closes the
 * window passed in, the supplies command opens a supplies window for one device, and export writes
 * a CSV file. The device list is copied into the observable collection once, in the constructor,
 * so later changes to the caller's list do not appear here. Export asks for a path with a save
 * dialog, builds rows from the devices whose low or end status text is non-empty, and reports
 * either success or the returned message in a dialog on the main window.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using Umbrella.Common.Util;
using Umbrella.Common.Util.ConsumableReplacement;

namespace Bralenix.ViewModels.Dashboard
{
    public class ConsumableReplacementViewModel : ViewModel
    {
        public ReactiveCommand ExportCommand { get; } = new ReactiveCommand();

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public ReactiveCommand<object> OpenSuppliesCommand { get; } = new ReactiveCommand<object>();

        public ReactiveCollection<DeviceDataVm> DeviceVmList { get; } = new ReactiveCollection<DeviceDataVm>();

        /// <summary>
        /// crWindow is captured by both the OK and export handlers, and export also uses it as the
        /// owner of the save dialog, so it must be the window that hosts this view model.
        /// </summary>
        public ConsumableReplacementViewModel(List<DeviceDataVm> deviceVmList, Window crWindow)
        {
            deviceVmList.ForEach(t => { DeviceVmList.Add(t); });
            OkCommand.Subscribe(_ => { crWindow.Close(); });
            OpenSuppliesCommand.Subscribe(t =>
            {
                // The command parameter arrives untyped from the binding; anything that is not a
                // DeviceDataVm, including null, is ignored.
                if (t is DeviceDataVm dataVmOpenSuppliesCommand)
                {
                    ShowSuppliesInfoWindow(dataVmOpenSuppliesCommand);
                }
            });
            ExportCommand.Subscribe(_ => { Export(crWindow); });
        }

        public void Export(Window window)
        {
            var defaultFolder =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            using (var dialog = new CommonSaveFileDialog())
            {
                dialog.Title = Resources.SaveFileDlg_Title_Export2;
                dialog.DefaultFileName = "ConsumableReplacement";
                dialog.DefaultExtension = "csv";
                dialog.OverwritePrompt = true;
                dialog.AlwaysAppendDefaultExtension = true;
                dialog.Filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_ConsumableReplacementFiles,
                    " *.csv"));
                // GetDirectoryName drops the last segment of the common documents path, so the
                // dialog opens in that folder's parent directory.
                dialog.InitialDirectory = System.IO.Path.GetDirectoryName(defaultFolder);
                CommonFileDialogReflector.SetOkButtonText(dialog, Resources.SaveFileDlg_Button_Export);
                if (dialog.ShowDialog(window) == CommonFileDialogResult.Ok)
                {
                    try
                    {
                        // The delimiter is read from configuration on each export. The returned
                        // message is shown only when the flag is false, and exceptions from
                        // building the rows or writing the file fall into the catch below.
                        var (isSuccessExport, msg) = CsvUtil.ConsumableReplacementListToCsv(CreateResultList(),
                            dialog.FileName,CsvUtil.GetCsvDelimiterFromConfig());
                        if (isSuccessExport)
                        {
                            // Both result dialogs go through the application dispatcher and are
                            // parented to the main window, not the replacement window; if
                            // Dispatcher is null, no message appears.
                            System.Windows.Application.Current.Dispatcher?.Invoke((Action) (() =>
                            {
                                Models.MessageUtil.ShowMessage(Application.Current.MainWindow,
                                    Resources.Common_Application_Title,
                                    Resources.Message_Info_ExportSucceed,
                                    MessageDialogViewModel.MessageType.Info, null, null);
                            }));
                        }
                        else
                        {
                            System.Windows.Application.Current.Dispatcher?.Invoke((Action) (() =>
                            {
                                var mainWindowService = new MainWindowService();
                                mainWindowService.ShowErrorDialog(msg, Application.Current.MainWindow);
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        // This error path calls the service directly instead of going through the
                        // dispatcher.
                        var mainWindowService = new MainWindowService();
                        mainWindowService.ShowErrorDialog(e.Message, Application.Current.MainWindow);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one export row for each device whose low or end status text is non-empty, and
        /// leaves out devices where both are empty; if no device qualifies, an empty list still
        /// goes to the CSV writer. Each row copies both status texts and the device's identifying
        /// values. The status values and IpAddress.Value must be non-null, or this throws inside
        /// Export's try block.
        /// </summary>
        public List<ConsumableReplacement> CreateResultList()
        {
            var result = new List<ConsumableReplacement>();
            DeviceVmList.Where(t => !string.IsNullOrEmpty(t.LowStatusConsumables.Value.StatusText) ||
                                    !string.IsNullOrEmpty(t.EndStatusConsumables.Value.StatusText)).ToList().ForEach(
                x =>
                {
                    result.Add(new ConsumableReplacement()
                    {
                        LowNearEnd = x.LowStatusConsumables.Value.StatusText,
                        Replace = x.EndStatusConsumables.Value.StatusText,
                        ModelName = x.ModelName.Value,
                        NodeName = x.NodeName.Value,
                        IpAddress = x.IpAddress.Value.ToString(),
                        SerialNumber = x.SerialNumber.Value,
                        Location = x.Location.Value,
                        Contact = x.Contact.Value
                    });
                });
            return result;
        }

        public void ShowSuppliesInfoWindow(DeviceDataVm dataVm)
        {
            // Each call creates a new DashboardService and hands the device to it.
            var service = new DashboardService();
            service.ShowSuppliesInfoWindow(dataVm);
        }
    }
}
