/*
 * Extends TabItem with a Notification flag that defaults to false and binds two-way by default.
 * Styles and bindings can read the flag like any dependency property.
 */
using System.Windows.Controls;
using System.Windows;

namespace UmbrellaUIModules.Common.Controls;

public class NotificationTabItem : TabItem
{
    public bool Notification
    {
        get => (bool)GetValue(NotificationProperty);
        set => SetValue(NotificationProperty, value);
    }

    public static readonly DependencyProperty NotificationProperty
        = DependencyProperty.Register(nameof(Notification), typeof(bool), typeof(NotificationTabItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
}
