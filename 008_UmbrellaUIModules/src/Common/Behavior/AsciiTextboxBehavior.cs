/*
 * Limits a TextBox to printable ASCII. After every change the text is checked against Pattern:
 * accepted text is remembered and then stripped of characters outside space to tilde. Rejected
 * text is replaced by the last accepted value, and the caret returns to where the input was
 * inserted.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Xaml.Behaviors;

namespace UmbrellaUIModules.Common.Behavior
{
    /// <summary>
    /// Textboxが半角英数のみ受け付けるようにするビヘイビア
    /// </summary>
    public class AsciiTextboxBehavior : Behavior<TextBox>
    {
        private string _lastValue = string.Empty;

        /// <summary>
        /// 半角英数の正規表現
        /// </summary>
        protected virtual string Pattern { get; } = @"^[\x20-\x7E\s]+$";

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
            tb.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            // Pattern also allows \s, so tabs and line breaks pass this check and are removed only
            // by the filter below. For example, "a\tb" is stored as is but shown as "ab".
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
                var offset = e.Changes
                    .Where(tc => tc.AddedLength > 0)
                    .Select(tc => tc.Offset)
                    .Last();
                tb.SelectionStart = offset;
            }
        }
    }
}
