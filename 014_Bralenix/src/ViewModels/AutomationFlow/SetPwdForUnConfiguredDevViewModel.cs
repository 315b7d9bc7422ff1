/*
 * Edits the set-password action of an auto-configuration profile for unconfigured devices. The
 * outer view model finds the profile's SetPassword scenario and hands it to a child view model,
 * which loads the stored password into its fields. On accept the child validates the input: an
 * error goes to the showMessage callback and the window stays open, while success sets the accept
 * flag and closes the window. GetResult, called afterwards, replaces the profile's scenario list
 * with the single scenario the child builds.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.DeviceActionScenario;
using Bralenix.Properties;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class SetPwdForUnConfiguredDevViewModel : Livet.ViewModel
    {
        private bool _isAccept;
        public ReactiveProperty<int> SelectedTab { get; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<SetUnconfigDevPwdUserControlViewModel> SetUnconfigDevPwdUserControlVm { get; }
        public ReactiveCommand AcceptCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private readonly AutoConfigurationProfile _profile;

        public SetPwdForUnConfiguredDevViewModel(Func<string, MessageDialogViewModel.MessageType, bool?> showMessage,
            AutoConfigurationProfile profile, Window afWindow)
        {
            _profile = profile;
            // This is null when the profile has no SetPassword scenario, and LoadData then leaves
            // both password fields empty.
            var actionScenario = GetScenarioDate(DeviceActionScenarioData.ActionType.SetPassword);
            SetUnconfigDevPwdUserControlVm =
                new ReactiveProperty<SetUnconfigDevPwdUserControlViewModel>(
                    new SetUnconfigDevPwdUserControlViewModel(actionScenario));

            AcceptCommand.Subscribe(_ =>
            {
                var (isOk, message) = CheckSettings();
                if (!isOk)
                {
                    // Only the error dialog appears; the window stays open so the user can correct
                    // the input and accept again.
                    showMessage.Invoke($@"{message}{Environment.NewLine}",
                        MessageDialogViewModel.MessageType.Error);
                }
                else
                {
                    _isAccept = true;
                    afWindow.Close();
                }
            });

            CancelCommand.Subscribe(_ =>
            {
                _isAccept = false;
                afWindow.Close();
            });
        }

        /// <summary>
        /// Returns the first scenario whose main action type matches, or null if none does.
        /// </summary>
        private DeviceActionScenarioData GetScenarioDate(DeviceActionScenarioData.ActionType type)
        {
            return _profile.DeviceActionScenarioDataList.FirstOrDefault(x => x.ActionTypeMainId == type);
        }

        public (bool IsAccept, AutoConfigurationProfile Profile) GetResult()
        {
            // The profile is rewritten only on accept: the list is emptied and then holds just the
            // password scenario, so any other scenarios are dropped. On cancel the profile comes
            // back as it was passed in.
            if (_isAccept)
            {
                _profile.DeviceActionScenarioDataList.Clear();
                _profile.DeviceActionScenarioDataList.Add(SetUnconfigDevPwdUserControlVm.Value.GetSetting<DeviceActionScenarioData>());
            }

            return (_isAccept, _profile);
        }

        /// <summary>
        /// The result is OK only if every check passes. The non-empty messages are joined with a
        /// blank line between them; with the single check here, the message is simply that check's
        /// text.
        /// </summary>
        private (bool IsOk, string Message) CheckSettings()
        {
            var settingsCheck =
                new List<(bool IsOk, string Message)>
                {
                    SetUnconfigDevPwdUserControlVm.Value.CheckSetting(),
                };

            return (settingsCheck.All(e => e.IsOk), string.Join($@"{Environment.NewLine}{Environment.NewLine}",
                settingsCheck.Select(x => x.Message).Where(x => x.Length > 0)));
        }
    }

    /// <summary>
    /// Holds the new and confirmation password fields for the set-password action. IsSet records
    /// whether a new password has been entered and goes into the scenario that GetSetting builds.
    /// </summary>
    public class SetUnconfigDevPwdUserControlViewModel : Livet.ViewModel
    {
        public ReactiveProperty<bool> IsSet { get; }
        public ReactiveProperty<string> NewPassword { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ConfirmNewPassword { get; } = new ReactiveProperty<string>(string.Empty);

        public SetUnconfigDevPwdUserControlViewModel(DeviceActionScenarioData scenario)
        {
            LoadData(scenario);
            // IsSet is derived after LoadData has run, so its first value already reflects a
            // loaded password. It is true whenever NewPassword is non-empty.
            IsSet = NewPassword.Select(password => !string.IsNullOrEmpty(password))
                .ToReactiveProperty();
        }

        public void LoadData(DeviceActionScenarioData scenario)
        {
            if (scenario != null)
            {
                // Both fields receive the same stored password, so a loaded setting passes the
                // mismatch check.
                var param = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                if (param?.AutoConfigurationTask != null)
                {
                    NewPassword.Value = param.AutoConfigurationTask.SetDevicePassword.DevicePassword;
                    ConfirmNewPassword.Value = param.AutoConfigurationTask.SetDevicePassword.DevicePassword;
                }
            }

        }

        /// <summary>
        /// The checks run in order, and a later failure overwrites the earlier message. Length is
        /// checked first, then equality; the weak and prohibited checks run only while everything
        /// still passes. For example, "abc" against "abd" fails both length and equality, and only
        /// the mismatch message is returned.
        /// </summary>
        public (bool IsOk, string Message) CheckSetting()
        {
            var isOk = true;
            var message = string.Empty;

            if (!CheckLength(NewPassword.Value, ConfirmNewPassword.Value))
            {
                isOk = false;
                message = Resources.Common_ACType_DevicePassword_Mess + Environment.NewLine +
                          Resources.Message_Error_PasswordTooShort;
            }

            if (!CheckPasswordIsSame())
            {
                isOk = false;
                message = Resources.Common_ACType_DevicePassword_Mess + Environment.NewLine +
                          Resources.Message_Error_PasswordMismatch;
            }

            if (isOk && StringUtil.IsMatchWithWeakPassword(NewPassword.Value))
            {
                isOk = false;
                message = Resources.Common_ACType_DevicePassword_Mess + Environment.NewLine +
                          Resources.Message_Error_WeakPassword;
            }

            if (isOk && StringUtil.IsProhibitedPassword(NewPassword.Value))
            {
                isOk = false;
                message = Resources.Common_ACType_DevicePassword_Mess + Environment.NewLine +
                          Resources.Message_Error_ProhibitedPassword;
            }
            return (isOk, message);
        }

        public bool CheckLength(params string[] items)
        {
            // Each item must be non-null and at least 8 characters long. For null, x?.Length is
            // null and the lifted comparison yields false.
            return items.All(x => x?.Length >= 8);
        }

        private bool CheckPasswordIsSame()
        {
            // The comparison is ordinal, so any difference in case or culture-specific form counts
            // as a mismatch.
            if (string.Compare(NewPassword.Value, ConfirmNewPassword.Value, StringComparison.Ordinal) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The cast through object lets a caller request DeviceActionScenarioData. Asking for a T
        /// that the built scenario is not throws InvalidCastException.
        /// </summary>
        public T GetSetting<T>()
        {
            var dataScenario = AutoConfigurationSettingsUtil.CreateDevicePasswordChangeInitialPasswordScenarioData(IsSet.Value, NewPassword.Value);
            return (T)(object)dataScenario;
        }
    }
}
