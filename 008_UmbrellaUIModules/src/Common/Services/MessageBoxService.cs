using System.Linq;
using System.Windows;
using UmbrellaUIModules.Common.Dialogs;

namespace UmbrellaUIModules.Common.Services;

/// <summary>
/// Shows a MessageBoxDialog modally over the owner window (or the application's active window)
/// and returns the button pressed.
/// </summary>
public class MessageBoxService : IMessageBoxService
{
    private readonly Window owner;

    public MessageBoxService(Window owner = null)
    {
        this.owner = owner;
    }

    public MessageBoxResult ShowMessage(string windowTitle, string message, MessageType messageType, ButtonType buttonType)
    {
        return ShowMessage(windowTitle, string.Empty, message, messageType, buttonType);
    }

    public MessageBoxResult ShowMessage(string windowTitle, string messageTitle, string message, MessageType messageType,
        ButtonType buttonType)
    {
        var dialog = new MessageBoxDialog(windowTitle, messageTitle, message, messageType, buttonType);
        // Without an owner, the application's active window is used; there may be none.
        var ownerWindow = owner ?? Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        // WPF refuses an owner that has not been shown, hence IsLoaded. The dialog must not own
        // itself.
        if (ownerWindow != null && ownerWindow != dialog && ownerWindow.IsLoaded)
        {
            dialog.Owner = ownerWindow;
            // An owned dialog stays off the taskbar and goes with its owner. With no owner it is
            // centred on the screen instead.
            dialog.ShowInTaskbar = false;
        }
        else
        {
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // Blocks until a button or the close box ends the dialog.
        dialog.ShowDialog();
        return dialog.Result;
    }
}
