/*
 * Keeps a TextBox's text usable as a file name. After every change the text must be printable
 * ASCII or whitespace and must contain none of \ / : * ? " < > |. Otherwise the last accepted text
 * is restored and the caret is moved to the rejected insertion point. Accepted text loses one
 * leading whitespace character, and then any whitespace outside the space-to-tilde range.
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
    /// Textboxがファイル名に指定できる文字のみ受け付けるようにするビヘイビア
    /// </summary>
    public class AsciiFileNameTextboxBehavior : Behavior<TextBox>
    {
        private string _lastValue = string.Empty;

        /// <summary>
        /// ファイル名に指定できる文字の正規表現
        /// </summary>
        protected string Pattern { get; } = @"^(?!.*[\\/:*?""<>|])(?=^[\x20-\x7E\s]+$)";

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
            if (String.IsNullOrEmpty(tb.Text) || Regex.Match(tb.Text, Pattern).Success)
            {
                // Drops a single leading whitespace character; for example, " ab" becomes "ab".
                tb.Text = Regex.Replace(tb.Text, @"^\s", String.Empty);
                // This is stored before the filter below, so _lastValue can still hold a tab or
                // line break that the pattern's \s let through.
                _lastValue = tb.Text;

                // 不正な文字を消去
                if (tb.Text?.Where(x => x <= '~' && x >= ' ').ToArray() is var val and not null)
                {
                    tb.Text = new string(val);
                }
            }
            else
            {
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
}
