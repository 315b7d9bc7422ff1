/*
 * Holds the state of a password prompt: the entered text, whether that text is shown, and IsInput,
 * which says whether the current text can be accepted.
 */
using System;

using Livet;
using Reactive.Bindings;

namespace SettingFileEditor.ViewModels
{
    /// <summary>
    /// 入力パスワード画面のViewModelを取り扱うクラスです
    /// </summary>
    public class InputPasswordWindowViewModel
    {

        private Boolean IsAllowEmpty;

        /// <summary>
        /// パスワード
        /// </summary>
        public ReactiveProperty<string> Password { get; }


        /// <summary>
        /// 入力状態です
        /// </summary>
        public ReactiveProperty<bool> IsInput { get; }


        /// <summary>
        /// パスワード表示状態です
        /// </summary>
        public ReactiveProperty<bool> IsPasswordVisible { get; }

        public InputPasswordWindowViewModel(string password = null, bool isPasswordVisible = false, bool isAllowEmpty = true)
        {
            // A null password starts as an empty string.
            this.Password = new ReactiveProperty<string>(password ?? string.Empty);
            this.IsPasswordVisible = new ReactiveProperty<bool>(isPasswordVisible);
            this.IsAllowEmpty = isAllowEmpty;
            // IsInput is always true when empty input is allowed; otherwise it needs non-empty
            // text. The subscription below recomputes it on each change, so "" gives false and "x"
            // gives true.
            this.IsInput = new ReactiveProperty<bool>(isAllowEmpty || string.IsNullOrEmpty(password) == false);

            this.Password.Subscribe(value =>
            {
                this.IsInput.Value = isAllowEmpty || string.IsNullOrEmpty(value) == false;
            });
        }


    }
}
