/*
 * Shows per-device print volume for a time range in a dialog, and exports the same rows to a CSV
 * file. The constructor copies the caller's devices into the bound collection and wires OK to
 * close the window and Export to the save flow. Export asks for a file name, then CreateResultList
 * turns each device into a flat row of strings for CsvUtil to write. It reports success or failure
 * over the application's main window rather than over this dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using Umbrella.Common.Util;
using Umbrella.Common.Util.DetailsUsage;

namespace Bralenix.ViewModels.Dashboard;

public class DetailsOfUsageDialogViewModel : Livet.ViewModel
{
    /// <summary>
    /// Holds the caller's list by reference. CreateResultList reads this list, not DeviceList, so
    /// export reflects the list's contents at export time.
    /// </summary>
    private readonly List<DevicePrintVolumeVm> _deviceVmList;
    public ReactiveCollection<DevicePrintVolumeVm> DeviceList { get; } = new ReactiveCollection<DevicePrintVolumeVm>();
    public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>();
    public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
    public ReactiveCommand ExportCommand { get; } = new ReactiveCommand();

    public DetailsOfUsageDialogViewModel(List<DevicePrintVolumeVm> deviceList, string timeRange, Window window)
    {
        _deviceVmList = deviceList;
        deviceList.ForEach(x =>
        {
            DeviceList.Add(x);
        });
        // The title is the resource text, a hyphen, then the given range, e.g. "<text> -
        // <timeRange>".
        Title.Value = Resources.PrintVolume_Button_Detailsofusage + " - " + timeRange;
        OkCommand.Subscribe(_ =>
        {
            window.Close();
        });
        ExportCommand.Subscribe(_ =>
        {
            Export(window);
        });
    }

    /// <summary>
    /// exportボタンのCommand
    /// </summary>
    /// <param name="window"></param>
    public void Export(Window window)
    {
        // Path.GetDirectoryName returns the parent of the common documents folder, and the dialog
        // opens there.
        string docFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        using (CommonSaveFileDialog saveFileDialog = new CommonSaveFileDialog
                   {
                       Title = Resources.SaveFileDlg_Title_Export2,
                       DefaultFileName = "UsageDetails",
                       DefaultExtension = "csv",
                       OverwritePrompt = true,
                       AlwaysAppendDefaultExtension = true,
                       InitialDirectory = Path.GetDirectoryName(@docFilePath)
                   })
        {
            saveFileDialog.Filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_DetailsUsageFile, " *.csv"));

            // OKボタンの表示
            CommonFileDialogReflector.SetOkButtonText(saveFileDialog, Resources.SaveFileDlg_Button_Export);
            // Cancelling the dialog skips the export entirely and shows no message.
            if (saveFileDialog.ShowDialog(window) == CommonFileDialogResult.Ok)
            {
                try
                {
                    // The writer returns a (success, message) pair instead of throwing for
                    // ordinary failures; message carries the error text shown when success is
                    // false.
                    var t = CsvUtil.DetailsUsageListToCsv(CreateResultList(), saveFileDialog.FileName, CsvUtil.GetCsvDelimiterFromConfig());
                    bool result = t.Item1;
                    string message = t.Item2;
                    if (result)
                    {
                        // The null-conditional means that if there is no dispatcher, neither
                        // message is shown.
                        System.Windows.Application.Current.Dispatcher?.Invoke(() =>
                        {
                            MessageUtil.ShowMessage(Application.Current.MainWindow,
                                Resources.Common_Application_Title, Resources.Message_Info_ExportSucceed,
                                MessageDialogViewModel.MessageType.Info);
                        });
                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher?.Invoke(() =>
                        {
                            new MainWindowService().ShowErrorDialog(message, Application.Current.MainWindow);
                        });
                    }
                }
                catch (Exception e)
                {
                    // Catches exceptions from building the rows as well as from writing, and shows
                    // the exception's message directly.
                    new MainWindowService().ShowErrorDialog(e.Message, Application.Current.MainWindow);
                }
            }
        }
    }

    /// <summary>
    /// Builds one row per device in list order, with every field converted to a string; the three
    /// page counts come from the range values of the device entry. Because Export calls this inside
    /// its try block, any exception raised while reading these values ends in Export's error
    /// dialog.
    /// </summary>
    public List<DetailsUsage> CreateResultList()
    {
        List<DetailsUsage> list = new List<DetailsUsage>();
        _deviceVmList.ForEach(x =>
        {
            list.Add(new DetailsUsage()
            {
                ModelName = x.DeviceVm.Value.ModelName.Value,
                NodeName = x.DeviceVm.Value.NodeName.Value,
                IpAddress = x.DeviceVm.Value.IpAddress.Value.ToString(),
                SerialNumber = x.DeviceVm.Value.SerialNumber.Value,
                Location = x.DeviceVm.Value.Location.Value,
                Contact = x.DeviceVm.Value.Contact.Value,
                TotalPageRangeCount = x.TotalPageRangeCount.Value.ToString(),
                ColorPageRangeCount = x.ColorPageRangeCount.Value.ToString(),
                MonochromePageRangeCount = x.MonochromePageRangeCount.Value.ToString(),
            });
        });
        return list;
    }
}
