/*
 * Wraps the file picker used by the condition dialog, with the window passed at construction as
 * the picker's owner.
 */
using System.Collections.Generic;
using System.Windows;
using Bralenix.Models;
using Bralenix.ViewModels;
using Microsoft.WindowsAPICodePack.Dialogs;
using Bralenix.Properties;

namespace Bralenix.Services;

public class ConditionDialogService
{
    private readonly Window _ownerWindow;
    public ConditionDialogService(Window ownerWindow)
    {
        _ownerWindow = ownerWindow;
    }

    /// <summary>
    /// テキスト(ファイル)(CSV)を選択するファイルダイアログを表示します
    /// </summary>
    /// <returns>読み込むファイルのフルパス</returns>
    public string ShowSelectFileDialog(OpenDlgType openMode)
    {
        // Filter order: the text-list filter always comes first, the CSV device-list filter is
        // added only for TextCsvSupport, and the all-files filter always comes last. So
        // TextCsvSupport gives txt, csv, all, and any other mode gives txt, all.
        List<CommonFileDialogFilter> filters = new()
        {
            new CommonFileDialogFilter(Resources.Common_DlgFilter_ListFiles, "*.txt")
        };

        if (openMode == OpenDlgType.TextCsvSupport)
        {
            filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_DeviceListFile, "*.csv"));
        }
        filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_AllFiles, "*.*"));

        return FolderHelper.SelectFile(
            Resources.OpenFileDlg_Title_Import2, string.Empty, Resources.OpenFileDlg_Button_Import, _ownerWindow, 0,
            filters.ToArray());
    }
}
