/*
 * A time picker that fixes its format to H:mm with en-US culture and keeps its text within a set
 * of partial time patterns. On Loaded it turns off the input method on the inner text box and
 * moves the caret past a selected colon. An edit that turns matching text into non-matching text
 * is undone, and the caret is moved back. Typing a second colon selects at the colon. The base
 * picker never sees Return key presses.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace Bralenix.Views.UserControls
{
    public class TimePickerEx : TimePicker
    {
        /// <summary>
        /// 保持時間の入力欄
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            FormatString = "H:mm";
            CultureInfo = new CultureInfo("en-US");
            Format = DateTimeFormat.Custom;
            Loaded += TimePickerEx_Loaded;
        }

        private void TimePickerEx_Loaded(object sender, RoutedEventArgs e)
        {
            // The hooks are set only when the inner TextBox exists.
            if (TextBox != null)
            {
                //入力モードを無効。なんかやらないと日本語入力になる
                InputMethod.SetIsInputMethodEnabled(TextBox, false);

                //入力欄が選択されたときのイベント。「:」が選択されたらキャレット（カーソルみたいなもの）を１つ後にずらす
                TextBox.SelectionChanged += TextBox_SelectionChanged;
            }

        }

        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            //「:」が現在の選択値なら
            if (TextBox.SelectedText != ":")
            {
                return;
            }

            //キャレットを１つ後にずらす
            TextBox.CaretIndex = TextBox.CaretIndex + 1;
        }

        /// <summary>
        /// キーボードで入力した時のイベント
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            //リターンはなにもしない
            if (e.Key == Key.Return)
            {
                return;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// テキスト編集時のイベント
        /// </summary>
        protected override void OnTextChanged(string previousValue, string currentValue)
        {
            //TextBoxがnullならそのまま
            if (TextBox == null)
            {
                base.OnTextChanged(previousValue, currentValue);
                return;
            }

            //今回入力された値が予め用意した正規表現に合致すればそのまま
            if (IsOKDateTimePattern(currentValue))
            {
                base.OnTextChanged(previousValue, currentValue);
                return;
            }

            //今回入力された値が予め用意した正規表現に合致しない時で、前回入力した値が正規表現に合致する場合
            if (!IsOKDateTimePattern(previousValue))
            {
                base.OnTextChanged(previousValue, currentValue);
                return;
            }

            //「:」を１つ入力した時、フォーカスを移動させる
            var oldPos = TextBox.CaretIndex;
            TextBox.Text = previousValue;
            // The caret goes back by the added length, e.g. previous "1:30", current "1:3a0" with
            // the caret at 4 gives 4 - (5 - 4) = 3, right after "1:3".
            var pos = oldPos - (currentValue.Length - previousValue.Length);
            TextBox.CaretIndex = (pos > 0) ? pos : 0;
            // For example, typing ":" into "12:" gives "12::", which matches no pattern, so the
            // text goes back to "12:" and selection runs at index 2.
            if (currentValue.Count(p => p == ':') == 2)
            {
                if (previousValue.Count(p => p == ':') == 1)
                {
                    PerformKeyboardSelection(previousValue.IndexOf(":"));
                }
            }
        }

        /// <summary>
        /// 入力した値が日時の正規表現と合致しているか
        /// </summary>
        /// <param name="value">入力値</param>
        /// <returns>判定結果</returns>
        private bool IsOKDateTimePattern(string value)
        {
            // Empty text counts as valid, so the box can be cleared.
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            //正規表現リスト
            var pList = new string[] {
                @"([0-9]|1[0-9]|2[0-3]):([0-9]|[0-5][0-9])", //hh:mm
                @"([0-9]|1[0-9]|2[0-3]):", //hh:
                @":", //:
                @":([0-9]|[0-5][0-9])", //:mm
                @"([0-9]|[0-5][0-9])", //mm
        };
            // Each pattern is anchored, so the whole text must match. "23:5" and "45" pass, but
            // "24:00" matches none.
            return pList.Select(p => "^" + p + "$").ToList().Any(p => Regex.IsMatch(value, p));
        }
    }
}
