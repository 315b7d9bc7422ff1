/*
 * Backs a password-entry dialog whose label text, maximum length and OK-button rule depend on the
 * dialog type passed to the constructor. The constructor wires the whole flow. Typing into
 * Password drives BtnEnable, and BtnEnable gates OkCommand. OK and Close both run the caller's
 * close action. After the dialog closes, the caller reads GetPassword to learn whether OK was
 * pressed and what was typed.
 */
using System;
using System.Reactive.Linq;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    internal class EnterPasswordDialogViewModel : Livet.ViewModel
    {
        /// <summary>
        /// Set to true only by OkCommand, so it stays false when the dialog is dismissed through
        /// CloseCommand.
        /// </summary>
        private bool _isAccept;

        public ReactiveCommand OkCommand { get; }
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<string> Password { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> PasswordText { get; } = new ReactiveProperty<string>(string.Empty);
        private const int MaxIniFilePasswordLength = 255;
        private const int MaxZipFilePasswordLength = 254;
        private const int MaxEdpkFilePasswordLength = 32;
        public ReactiveProperty<int> MaxLength { get; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool> BtnEnable { get; } = new ReactiveProperty<bool>(true);

        public EnterPasswordDialogViewModel(Action closeAction,
            PasswordDialogType dialogType = PasswordDialogType.EdpkFilePassword)
        {
            // An unlisted dialog type falls to default, which leaves PasswordText empty and
            // MaxLength at 0.
            switch (dialogType)
            {
                case PasswordDialogType.EdpkFilePassword:
                    PasswordText.Value = Bralenix.Properties.Resources.EnterPasswordDlg_TextBlock_Password;
                    MaxLength.Value = MaxEdpkFilePasswordLength;
                    break;
                case PasswordDialogType.TypeIniFilePassword:
                    PasswordText.Value = Bralenix.Properties.Resources.EnterPasswordDlg_TextBlock_ClientSettingLockPassword;
                    MaxLength.Value = MaxIniFilePasswordLength;
                    break;
                case PasswordDialogType.CreateIniFilePassword:
                    PasswordText.Value = Bralenix.Properties.Resources.EnterPasswordDlg_TextBlock_CreateClientSettingLockPassword;
                    MaxLength.Value = MaxIniFilePasswordLength;
                    break;
                case PasswordDialogType.ZipFilePassword:
                    PasswordText.Value = Bralenix.Properties.Resources.EnterPasswordDlg_TextBlock_Password;
                    MaxLength.Value = MaxZipFilePasswordLength;
                    break;
                default:
                    break;
            }


            // ReactiveProperty sends its current value on subscribe, so for non-Edpk types
            // BtnEnable turns false at once, because Password starts empty. For the Edpk type
            // BtnEnable is never touched and stays true even with an empty password.
            Password.Subscribe(x =>
                {
                    if (dialogType != PasswordDialogType.EdpkFilePassword)
                    {
                        BtnEnable.Value = x != string.Empty;
                    }
                }
            );

            // OkCommand's CanExecute follows BtnEnable, so the OK button is disabled whenever
            // BtnEnable is false.
            OkCommand = BtnEnable
                .Select(x => x)
                .ToReactiveCommand();

            OkCommand.Subscribe(_ =>
            {
                // The flag is set before closeAction runs, so a caller that reads GetPassword from
                // inside or after the close already sees acceptance.
                _isAccept = true;
                closeAction();
            });

            CloseCommand.Subscribe(closeAction);
        }

        public (bool isAccept, string password) GetPassword()
        {
            // Password.Value is returned even when the dialog was cancelled, so callers must check
            // isAccept before using it.
            return (_isAccept, Password.Value);
        }
    }
}
