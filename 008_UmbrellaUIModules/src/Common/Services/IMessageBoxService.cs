using System.Windows;

namespace UmbrellaUIModules.Common.Services;

/// <summary>
/// Which set of buttons the message box shows.
/// </summary>
public enum ButtonType
{
    OK,
    OKCancel,
    YesNo,
    YesNoCancel,
    // the names the mass deployment tool (016) gives the plain OK button
    Ok = OK,
    None = OK
}

/// <summary>
/// Shows a message box; the second overload adds a title line above the message.
/// </summary>
public interface IMessageBoxService
{
    MessageBoxResult ShowMessage(string windowTitle, string message, MessageType messageType, ButtonType buttonType);

    MessageBoxResult ShowMessage(string windowTitle, string messageTitle, string message, MessageType messageType,
        ButtonType buttonType);
}
