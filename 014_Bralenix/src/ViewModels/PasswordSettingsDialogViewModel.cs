/*
 * Collects a new settings-lock password; when a hash is already stored, the current password must
 * match it before a new one is accepted. OK runs CheckSettingsValid and closes only when every
 * check passes; otherwise it shows the first failing check's message and keeps the dialog open.
 * Cancel closes with IsAccept still false, and GetResult then returns the accept flag together
 * with the new password text as typed.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Bralenix.Models;
using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util.Security;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels
{
    public class PasswordSettingsDialogViewModel : ViewModel
    {
        private bool IsAccept { get; set; }
        private string SavedPasswordHash { get; }

        public ReactiveProperty<bool> PasswordExist { get; }
        public ReactiveProperty<string> NewPasswordLabelText { get; }
        public ReactiveProperty<string> ConfirmPasswordLabelText { get; }
        public ReactiveProperty<string> CurrentPassword { get; }
        public ReactiveProperty<string> NewPassword { get; }
        public ReactiveProperty<string> ConfirmNewPassword { get; }
        private ConfigurationSectionSecurity Security { get; }

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public PasswordSettingsDialogViewModel(ConfigurationSectionSecurity security, Action<string> showMessage, Action closeAction)
        {
            // SavedPasswordHash is captured here and later used to verify the current password.
            Security = DeepCopyHelper.DeepCopy(security);
            SavedPasswordHash = Security.LockPasswordHash;
            CurrentPassword = Security.CreateReactiveErrorCheckedProperty(p => p.LockPasswordHash);
            NewPassword = Security.CreateReactiveErrorCheckedProperty(p => p.LockPasswordHash);
            ConfirmNewPassword = Security.CreateReactiveErrorCheckedProperty(p => p.LockPasswordHash);
            // PasswordExist picks the label texts and decides whether CheckSettingsValid verifies
            // the current password.
            PasswordExist = new ReactiveProperty<bool>(!string.IsNullOrEmpty(Security.LockPasswordHash));
            NewPasswordLabelText = new ReactiveProperty<string>(PasswordExist.Value ? Resources.Common_Text_NewPw_Mess : Resources.Common_Text_Password_Mess);
            ConfirmPasswordLabelText = new ReactiveProperty<string>(PasswordExist.Value ? Resources.Common_Text_ConfirmNewPw_Mess : Resources.PasswordSettingsDlg_Label_Confirm);

            // Set to empty after creation so that all three fields start blank.
            CurrentPassword.Value = string.Empty;
            NewPassword.Value = string.Empty;
            ConfirmNewPassword.Value = string.Empty;

            OkCommand.Subscribe(() =>
            {
                var (check, message) = CheckSettingsValid();
                if (!check)
                {
                    showMessage?.Invoke(message);
                    return;
                }

                IsAccept = true;
                closeAction();
            });

            CancelCommand.Subscribe(closeAction);
        }

        /// <summary>
        /// Checks run in order and the first failure wins: current password (only when one exists),
        /// new and confirm equal, not empty, then allowed characters. Two empty fields pass the
        /// equality check and are caught by the empty check, which gives the no-password message.
        /// </summary>
        private (bool, string) CheckSettingsValid()
        {
            // check old password exits or not
            if (PasswordExist.Value && !PasswordHash.IsIdenticalPasswordHash(CurrentPassword.Value, SavedPasswordHash))
            {
                return (false, Resources.Message_Error_IncorrectPassword);
            }

            // check new password and confirm are matched or not
            if (string.Compare(NewPassword.Value, ConfirmNewPassword.Value, StringComparison.Ordinal) != 0)
            {
                return (false, Resources.Message_Error_PasswordMismatch);
            }

            // check input is necessary or not
            if (string.IsNullOrEmpty(NewPassword.Value) || string.IsNullOrEmpty(ConfirmNewPassword.Value))
            {
                return (false, Resources.Message_Error_NoPassword);
            }

            // check password format is valid or not
            if (!Regex.IsMatch(NewPassword.Value, @"^[\x20-\x7E\s]+$"))
            {
                return (false, Resources.Message_Error_IncorrectPassword);
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// Get Result
        /// </summary>
        public (bool isAccept, string password) GetResult()
        {
            // The password is returned as plain text, and the flag stays false unless OK passed
            // validation.
            return (IsAccept, NewPassword.Value);
        }
    }
}
