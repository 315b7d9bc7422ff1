/*
 * Keeps characters that are not allowed in an e-mail address out of a TextBox. After every change,
 * text containing any of ( ) < > [ ] : ; , or a space is replaced by the last accepted text, and
 * the caret moves back to where the rejected input was inserted.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace UmbrellaUIModules.Common.Behavior
{
    /// <summary>
    /// 電子メールアドレスを受け付けるビヘイビア
    /// </summary>
    public class EmailTextboxBehavior : Behavior<TextBox>
    {
        private string _lastValue = string.Empty;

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

            const string defaultAttachment = "()<>[]:;, ";
            if (tb.Text.Any(x => defaultAttachment.Contains(x)))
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
            else
            {
                // Only text free of those characters becomes the value that a later rejection
                // restores.
                _lastValue = tb.Text;
            }
        }
    }
}
