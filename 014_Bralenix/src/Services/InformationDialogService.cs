/*
 * Asks the user where to save an analysis-data zip file. It returns the chosen path, or an empty
 * string when the dialog is not confirmed with OK.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Windows;
using Umbrella.Common.Util;

namespace Bralenix.Services;

/// <summary>
/// お知らせに関するサービス
/// </summary>
public class InformationDialogService
{
    public Window OwnerWindow { get; }
    public InformationDialogService(Window owner)
    {
        OwnerWindow = owner;
    }

    public string SelectAnalysisDataFileSavePath()
    {
        using CommonSaveFileDialog dialog = new();
        dialog.Title = Resources.OpenFileDlg_Title_AnalysisData;
        dialog.OverwritePrompt = true;

        // Path.GetDirectoryName returns the parent of the shared Documents folder, so the dialog
        // opens one level above that folder.
        var mydocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        // ダイアログの初期表示フォルダ
        dialog.InitialDirectory = Path.GetDirectoryName(mydocuments);
        dialog.Filters.Add(new CommonFileDialogFilter(Resources.Common_DlgFilter_AnalysisDataFile, " *.zip"));
        dialog.DefaultFileName = AppInfo.DefaultZipFileName;
        // Because AlwaysAppendDefaultExtension is set, zip is appended to the chosen name even
        // when the user types another extension.
        dialog.DefaultExtension = "zip";
        dialog.AlwaysAppendDefaultExtension = true;
        return dialog.ShowDialog(OwnerWindow) == CommonFileDialogResult.Ok ? dialog.FileName : string.Empty;
    }
}
