/*
 * Restricts a TextBox to ASCII letters and digits by checking the whole text after every change.
 * Empty or matching text is remembered as the last good value; any other text is replaced by that
 * value, and the caret is put back where the rejected input was inserted. Subclasses can change
 * the rule by overriding Pattern.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace UmbrellaUIModules.Common.Behavior
{
    public class AlphanumericTextBoxBehavior : Behavior<TextBox>
    {
        private string _lastValue = String.Empty;

        /// <summary>
        /// 半角英数の正規表現
        /// </summary>
        protected virtual string Pattern { get; } = @"^[a-zA-Z0-9]+$";


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += AssociatedObject_TextChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            base.OnDetaching();
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            // Switches the input method off, so characters arrive as direct keystrokes rather than
            // through composition.
            tb.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            if (String.IsNullOrEmpty(tb.Text) || Regex.Match(tb.Text, Pattern).Success)
            {
                _lastValue = tb.Text;

                // 不正な文字を消去
                tb.Text = new string(tb.Text.Where(x => x <= '~' && x >= ' ').ToArray());

                return;
            }

            tb.Text = _lastValue;
            if (e.Changes.Any())
            {
                // The caret goes to the offset of the last change that inserted text. For example,
                // typing '!' at index 3 of "abc" restores "abc" with the caret at 3.
                var offset = e.Changes
                    .Where(tc => tc.AddedLength > 0)
                    .Select(tc => tc.Offset)
                    .Last();
                tb.SelectionStart = offset;
            }
        }
    }
}
