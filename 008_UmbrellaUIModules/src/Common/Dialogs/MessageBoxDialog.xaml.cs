using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using UmbrellaUIModules.Common.Services;

namespace UmbrellaUIModules.Common.Dialogs;

/// <summary>
/// The suite's message box: caption, optional bold title line, message, an icon for the message
/// type and the buttons of the button type. Result holds the button pressed (None when closed).
/// </summary>
public partial class MessageBoxDialog : Window
{
    public MessageBoxDialog(string windowTitle, string messageTitle, string message, MessageType messageType,
        ButtonType buttonType)
    {
        InitializeComponent();
        Title = windowTitle;
        MessageTitleText.Text = messageTitle;
        // Collapsed rather than Hidden, so an empty title leaves no blank line above the message.
        MessageTitleText.Visibility = string.IsNullOrEmpty(messageTitle) ? Visibility.Collapsed : Visibility.Visible;
        MessageText.Text = message;
        // A relative pack path into the UIModules assembly. Any type but Confirm or Caution shows
        // the info image.
        MessageImage.Source = new BitmapImage(new Uri(ImagePath(messageType), UriKind.Relative));

        switch (buttonType)
        {
            case ButtonType.OKCancel:
                AddButton(Properties.Resources.APP_OK_FUNCTION, MessageBoxResult.OK, isDefault: true);
                AddButton(Properties.Resources.APP_CANCEL_FUNCTION, MessageBoxResult.Cancel, isCancel: true);
                break;
            case ButtonType.YesNo:
                AddButton(Properties.Resources.APP_YES_FUNCTION, MessageBoxResult.Yes, isDefault: true);
                AddButton(Properties.Resources.APP_NO_FUNCTION, MessageBoxResult.No, isCancel: true);
                break;
            case ButtonType.YesNoCancel:
                AddButton(Properties.Resources.APP_YES_FUNCTION, MessageBoxResult.Yes, isDefault: true);
                // No is neither default nor cancel: Enter gives Yes and Esc gives Cancel.
                AddButton(Properties.Resources.APP_NO_FUNCTION, MessageBoxResult.No);
                AddButton(Properties.Resources.APP_CANCEL_FUNCTION, MessageBoxResult.Cancel, isCancel: true);
                break;
            default:
                // OK is both default and cancel, so Enter and Esc both close with OK.
                AddButton(Properties.Resources.APP_OK_FUNCTION, MessageBoxResult.OK, isDefault: true, isCancel: true);
                break;
        }
    }

    /// <summary>
    /// Stays None when the window is closed without a button, e.g. from the title bar.
    /// </summary>
    public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

    private static string ImagePath(MessageType messageType) => messageType switch
    {
        MessageType.Confirm => "/UIModules;component/Resources/Images/AlertWindow_confirm.png",
        MessageType.Caution => "/UIModules;component/Resources/Images/AlertWindow_caution.png",
        _ => "/UIModules;component/Resources/Images/AlertWindow_info.png",
    };

    private void AddButton(string text, MessageBoxResult result, bool isDefault = false, bool isCancel = false)
    {
        var button = new Button
        {
            Content = text,
            MinWidth = 80,
            Margin = new Thickness(8, 0, 0, 0),
            IsDefault = isDefault,
            IsCancel = isCancel,
        };
        // Result is set before Close, so it is already there when ShowDialog returns.
        button.Click += (_, _) =>
        {
            Result = result;
            Close();
        };
        // Buttons appear in the order added, which is the order of the switch cases.
        ButtonPanel.Children.Add(button);
    }
}
