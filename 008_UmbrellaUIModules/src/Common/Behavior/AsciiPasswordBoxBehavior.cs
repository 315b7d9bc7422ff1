/*
 * Limits a PasswordBox to printable ASCII and whitespace. Any change that brings in other
 * characters is reverted to the last accepted password.
 */
using Microsoft.Xaml.Behaviors;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UmbrellaUIModules.Common.Behavior;
public class AsciiPasswordBoxBehavior : Behavior<PasswordBox>
{
    private string _lastValue = string.Empty;
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PasswordChanged += AssociatedObject_PasswordChanged;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.PasswordChanged -= AssociatedObject_PasswordChanged;
        base.OnDetaching();
    }

    private void AssociatedObject_PasswordChanged(object sender, RoutedEventArgs e)
    {
        var pw = (PasswordBox)sender;
        // Turning off the input method on each change keeps composed non-ASCII text from being
        // entered.
        pw.SetValue(InputMethod.IsInputMethodEnabledProperty, false);

        // An empty password is accepted without the regex, which needs at least one character. For
        // example, "abc" is stored, while "abé" restores "abc". That assignment raises
        // PasswordChanged again and is then accepted.
        if (string.IsNullOrEmpty(pw.Password) || Regex.Match(pw.Password, @"^[\x20-\x7E\s]+$").Success)
            _lastValue = pw.Password;
        else
            pw.Password = _lastValue;
    }

}
