/*
 * Rejects text containing any of ; * ? < > , $ % | in a TextBox. After each change, such text is
 * replaced by the last accepted value and the caret moves to the rejected insertion point; any
 * other text becomes the new accepted value.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace UmbrellaUIModules.Common.Behavior
{
    /// <summary>
    /// Textboxがファイル名に指定できない文字を除外するビヘイビア
    /// </summary>
    public class FilePathTextboxBehavior : Behavior<TextBox>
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

            // Backslash, slash and colon are not in this set, so full paths such as C:\dir\file
            // remain allowed.
            var notAllowedCharacterSet = @";*?<>,$%|";
            if (tb.Text.Any(x => notAllowedCharacterSet.Contains(x)))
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
                _lastValue = tb.Text;
            }
        }
    }
}
