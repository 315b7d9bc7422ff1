/*
 * Keeps a text box to characters the Pattern allows by reverting any change that fails it to the
 * last accepted text. It also turns off the input method on each change.
 */
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace SettingFileEditor.Views.Behavior
{
    /// <summary>
    /// 入力フォームの動作統一処理
    /// </summary>
    public class MapplyKeywordTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// 動作進む処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += AssociatedObject_TextChanged;
        }

        /// <summary>
        /// イベント終了時、戻る処理
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            base.OnDetaching();
        }

        private string _lastValue = string.Empty;

        /// <summary>
        /// Virtual so a subclass can change the accepted characters; empty text is accepted
        /// whatever the pattern is.
        /// </summary>
        protected virtual string Pattern { get; } = "^[0-9a-zA-Z-_]+$";

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Switched off on every change, so IME composition cannot enter text.
            textBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);

            // 正規表現で判定する
            if (string.IsNullOrEmpty(textBox.Text) || Regex.Match(textBox.Text, Pattern).Success == true)
            {
                // The accepted text is saved before the filter below, and becomes the value
                // restored after a rejected edit.
                _lastValue = textBox.Text;

                // 半角文字のみ判定する
                textBox.Text = new string(textBox.Text?.Where(x => (x <= 126 && x >= 32)).ToArray());
            }
            else
            {
                // Assigning the old text raises TextChanged again; the old text passes the check,
                // so no loop follows.
                textBox.Text = _lastValue;

                // キャレットの位置を操作する
                if ((e.Changes ?? Enumerable.Empty<TextChange>()).Any())
                {
                    // Moves the caret to the offset of the last change that added text. For
                    // example, typing "!" at offset 3 leaves the caret at 3.
                    var targetPos = (e.Changes ?? Enumerable.Empty<TextChange>()).Where(tc => tc.AddedLength > 0).Select(tc => tc.Offset).Last();
                    textBox.SelectionStart = targetPos;
                }

            }
        }
    }
}
