/*
 * Opens the condition dialog used to edit the saved conditions of a smart filter.
 */
using Bralenix.Models;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using System.Collections.Generic;
using System.Windows;
using UmbrellaUIModules.Services;

namespace Bralenix.Services;

public class SmartFilterDialogService : DialogServiceCommon
{
    public Window OwnerWindow { get; }
    public SmartFilterDialogService(Window ownerWindow) : base()
    {
        OwnerWindow = ownerWindow;
    }

    /// <summary>
    /// 条件ダイアログを表示します
    /// </summary>
    /// <param name="type">条件のタイプ</param>
    /// <param name="content">編集する用の保存しているコンテンツ</param>
    /// <returns>TとSの内容</returns>
    public (bool dialogResult, List<string> resultContents) ShowConditionDialog(ConditionType type, List<string> content)
    {
        Views.ConditionDialog dialog = new();

        // TextSupport limits the file picker to text files and all files, without the CSV filter.
        // content seeds the dialog with the saved conditions to edit. Errors appear over the
        // dialog, titled with the dialog's title.
        ConditionDialogViewModel parent = new(new ConditionDialogService(dialog), OpenDlgType.TextSupport, type, content,
            (message) =>
            {
                MessageUtil.ShowMessage(
                    dialog,
                    dialog.Title,
                    message,
                    MessageDialogViewModel.MessageType.Error);
            },
            () =>
            {
                dialog.Close();
            }
        );
        dialog.DataContext = parent;
        ShowDialog(dialog);
        // The result is read from the view model once the dialog has been shown and closed.
        return parent.GetResult();
    }
}
