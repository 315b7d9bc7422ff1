/*
 * Closes its owner window with a true or false dialog result, and makes the inherited ShowDialog
 * callable through this class.
 */
using System.Windows;
using UmbrellaUIModules.Services;

namespace Bralenix.Services;

public class MessageDialogService : DialogServiceCommon
{
    private readonly Window _ownerWindow;
    public MessageDialogService(Window ownerWindow) : base()
    {
        _ownerWindow = ownerWindow;
    }

    public void OnButtonOk()
    {
        // DialogResult is set before Close, so the code that showed the window sees true;
        // OnButtonCancel does the same with false.
        _ownerWindow.DialogResult = true;
        _ownerWindow.Close();
    }

    public void OnButtonCancel()
    {
        _ownerWindow.DialogResult = false;
        _ownerWindow.Close();
    }

    public new bool? ShowDialog(Window targetWindow)
    {
        return base.ShowDialog(targetWindow);
    }
}
