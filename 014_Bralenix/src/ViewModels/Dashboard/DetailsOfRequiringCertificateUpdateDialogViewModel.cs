/*
 * Shows the certificate updates pending on a set of devices as a flat table, and lets the user
 * close the dialog or export the table to a CSV file. The constructor expands each device's
 * certificate update list into rows. The static helpers turn status, certificate type and expiry
 * date into display text. The constructor also wires the OK and Export commands to the given
 * window. Export asks for a target path, hands the rows to the CSV writer with the configured
 * delimiter, and reports success or failure in a message owned by the main window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Bralenix.Models;
using Bralenix.ViewModels.ContentVMs;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Bralenix.Services;

namespace Bralenix.ViewModels.Dashboard;

/// <summary>
/// 要証明書更新一覧画面のビューモデルクラス
/// </summary>
public class DetailsOfRequiringCertificateUpdateDialogViewModel: Livet.ViewModel
{
    /// <summary>
    /// 更新対象リストを取得、設定します。
    /// </summary>
    public ReactiveCollection<DetailsData> RequiringUpdateList
    {
        get;
    } = new();

    /// <summary>
    /// OKボタンをクリックした時のコマンドを取得します。
    /// </summary>
    public ReactiveCommand OkCommand { get; } = new();

    /// <summary>
    /// Exportボタンをクリックした時のコマンドを取得します。
    /// </summary>
    public ReactiveCommand ExportCommand { get; } = new();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="deviceList">対象端末一覧</param>
    /// <param name="window">画面オブジェクト</param>
    /// <param name="configuration">画面設定情報</param>
    public DetailsOfRequiringCertificateUpdateDialogViewModel(
        List<DeviceDataVm> deviceList,
        Window window,
        ConfigurationControl? configuration = null)
    {
        // Each certificate update becomes one row that repeats the device's model, node name,
        // address and serial. A device with two pending updates yields two rows, and a device
        // whose list is null yields none.
        foreach (DeviceDataVm device in deviceList)
        {
            // Device certificate update
            if (device.CertificateUpdatesList.Value != null)
            {
                foreach (Umbrella.Common.Data.Deploy.CertificationData certificateUpdate in device.CertificateUpdatesList.Value)
                {
                    RequiringUpdateList.Add(new DetailsData()
                    {
                        Status = GetStatusString(certificateUpdate.Status),
                        ModelName = device.ModelName.Value,
                        NodeName = device.NodeName.Value,
                        IpAddress = device.IpAddress.Value.ToString(),
                        SerialNumber = device.SerialNumber.Value,
                        Type = ConvertManageCertTypeEnumToString(certificateUpdate.Type),
                        CommonName = certificateUpdate.CommonName,
                        CurrentExpiryDate = ConvertManageCertDateToString(certificateUpdate.CurrentExpiryDate, configuration),
                    });
                }
            }
        }

        // [OK]ボタンクリック時の閉じる動作設定
        OkCommand.Subscribe(_ =>
        {
            window.Close();
        });

        // [Export]ボタンクリック時のExport動作設定
        ExportCommand.Subscribe(_ =>
        {
            // The dialog's own window is passed along so it becomes the owner of the save dialog.
            Export(window);
        });
    }

    /// <summary>
    /// Export処理
    /// </summary>
    /// <param name="window">当画面</param>
    public void Export(Window window)
    {
        // 保存先ファイルダイアログ表示
        string? initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        using CommonSaveFileDialog saveDialog = new();
        saveDialog.Title = Properties.Resources.SaveFileDlg_Title_Export2;
        saveDialog.DefaultFileName = "CertificateUpdates";
        saveDialog.DefaultExtension = "csv";
        saveDialog.OverwritePrompt = true;
        // Because the extension is always appended, a name typed without it still ends in .csv.
        saveDialog.AlwaysAppendDefaultExtension = true;
        // GetDirectoryName returns the parent of the common documents folder, so the dialog starts
        // one level above that folder.
        saveDialog.InitialDirectory = Path.GetDirectoryName(initialDirectory);
        saveDialog.Filters.Add(new CommonFileDialogFilter(
            Properties.Resources.Common_DlgFilter_CertificateUpdatesFile, " *.csv"));
        CommonFileDialogReflector.SetOkButtonText(saveDialog, Properties.Resources.SaveFileDlg_Button_Export);

        // Any result other than Ok, such as a cancel, returns without writing a file.
        if (saveDialog.ShowDialog(window) != CommonFileDialogResult.Ok)
        {
            return;
        }

        // Exportファイル書き出し処理
        try
        {
            // CSVファイルに出力
            (bool result, string message) = CsvUtil.RequiringUpdateListToCsv(RequiringUpdateList.ToList(), saveDialog.FileName, CsvUtil.GetCsvDelimiterFromConfig());

            // The writer reports success as a flag plus a message; the message is shown only when
            // the flag is false.
            if (result)
            {
                // Invoke runs the message on the dispatcher's thread and waits for it; the
                // null-conditional skips it when there is no dispatcher.
                Application.Current.Dispatcher?.Invoke(() =>
                {
                    MessageUtil.ShowMessage(Application.Current.MainWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Info_ExportSucceed, MessageDialogViewModel.MessageType.Info);
                });
            }
            else
            {
                Application.Current.Dispatcher?.Invoke(() =>
                {
                    new MainWindowService().ShowErrorDialog(message, Application.Current.MainWindow);
                });
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the writer or from showing the result end here and are shown with
            // their message instead of leaving the command handler.
            new MainWindowService().ShowErrorDialog(ex.Message, Application.Current.MainWindow);
        }
    }

    /// <summary>
    ///  証明書種別を文字列に変換する。
    /// </summary>
    /// <param name="type">証明書種別</param>
    /// <returns>証明書種別文字列</returns>
    private static string ConvertManageCertTypeEnumToString(CertificateType type)
    {
        string strType;
        switch (type)
        {
            case CertificateType.CaCertificate:
                strType = Properties.Resources.Common_TaskInfo_CaCertificate_Type;
                break;
            case CertificateType.DeviceCertificate:
                strType = Properties.Resources.Common_TaskInfo_DeviceCertificate_Type;
                break;
            default:
                // Any type other than the CA and device certificate types gives an empty cell.
                strType = string.Empty;
                break;
        }
        return strType;
    }

    /// <summary>
    /// 証明書を表す文字列を入力形式に変換します。
    /// </summary>
    /// <param name="dateString">証明書の有効期限</param>
    /// <param name="configuration">アプリ共通設定の CultureInfo</param>
    /// <returns>変換後の日付文字列</returns>
    private static string ConvertManageCertDateToString(string dateString,
        ConfigurationControl? configuration)
    {
        DateTimeOffset dateTime;
        // Parsing uses the invariant culture's date format, so the stored text is read the same
        // way whatever the user's locale is.
        if (DateTimeOffset.TryParse(dateString,
            CultureInfo.InvariantCulture.DateTimeFormat,
            DateTimeStyles.None,
            out DateTimeOffset parsedTime))
        {
            dateTime = parsedTime;
        }
        else
        {
            // Text that does not parse is returned unchanged, so an unexpected value still appears
            // in the table exactly as stored.
            return dateString;
        }

        // The display format comes from the configuration; the constructor defaults it to null, and
        // without it the OS date format is used.
        return DeviceDataUtil.ConvertDateFormat(
            dateTime,
            configuration?.SectionPreferences.DateFormat
        );
    }

    /// <summary>
    /// エラー種別を文字列で取得します。
    /// </summary>
    /// <param name="errorType">エラー種別</param>
    /// <returns>エラー種別文字列</returns>
    private static string GetStatusString(CallbackResult errorType)
    {
        string strErrType;
        switch (errorType)
        {
            case CallbackResult.ManageCertificateSaveNewCertificate:
                strErrType = Properties.Resources.Common_DeviceResult_ManageCertificateSaveNewCertificate;
                break;
            case CallbackResult.ERROR_DEPLOY_COMPARISON:
                strErrType = Properties.Resources.Common_DeviceResult_Error_DeployComparison;
                break;
            case CallbackResult.ManageCertificateSummaryPasswordError:
                strErrType = Properties.Resources.Common_DeviceResult_ManageCertificateSummaryPasswordError;
                break;
            default:
                // Every result not listed above, whatever its kind, shows the generic other-error
                // text.
                strErrType = Properties.Resources.Common_DeviceResult_Error_Other;
                break;
        }
        return strErrType;
    }
}
