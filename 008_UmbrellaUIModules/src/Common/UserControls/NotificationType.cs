using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace UmbrellaUIModules.Common.UserControls
{
/// <summary>
/// Whether a notification is shown as normal or as an error.
/// </summary>
public enum NotificationType
{
    Normal, // 通常
    Error, //エラー
    // used by 014 (SnackBarViewModel's default: a normal notice)
    info = Normal
}
}
