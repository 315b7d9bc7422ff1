/*
 * Shows the password entry dialog and error messages for the send-files page.
 */
using System.Windows;
using Bralenix.Models;
using Bralenix.ViewModels;
using UmbrellaUIModules.Services;

namespace Bralenix.Services;

public class SendFilesPageService : DialogServiceCommon
{
    public System.Windows.Controls.Page Page;
    public SendFilesPageService(System.Windows.Controls.Page page) : base()
    {
        Page = page;
    }

    /// <summary>
    /// 共通鍵ファイルのパスワード、または復号化パスワードを入力するダイアログを表示します
    /// </summary>
    /// <param name="type">ダイアログのタイプ。初期値は共通鍵ファイルのパスワードダイアログ。</param>
    /// <returns>ダイアログの結果と入力した文字列</returns>
    public (bool passwordResult, string password)
        ShowEnterPasswordDialog(PasswordDialogType type = PasswordDialogType.EdpkFilePassword)
    {
        Views.EnterPasswordDialog dialog = new();
        // The view model gets the dialog's Close to shut it. The dialog flag and the typed
        // password are read from it only after ShowDialog returns.
        EnterPasswordDialogViewModel vm = new(dialog.Close, type);
        dialog.DataContext = vm;
        ShowDialog(dialog);

        return vm.GetPassword();
    }

    public void ShowMessage(string message)
    {
        // The error message is owned by the application's main window and titled with the
        // application title, not with any dialog.
        MessageUtil.ShowMessage(
            Application.Current.MainWindow,
            Properties.Resources.Common_Application_Title, message, MessageDialogViewModel.MessageType.Error);
    }
}
