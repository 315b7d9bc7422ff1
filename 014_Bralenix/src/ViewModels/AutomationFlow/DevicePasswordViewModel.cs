/*
 * Backs the device-password step: it loads either a change-password or a keep-password scenario,
 * validates the entered passwords and builds the matching scenario data. The saved scenario's
 * sub-id picks the mode. The mode then decides which fields CheckSetting inspects and which helper
 * GetSetting calls. IsSet is not loaded but derived from the mode and the keep-password field, so
 * it follows edits without extra code.
 */
using System.Linq;
using System.Reactive.Linq;
using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class DevicePasswordViewModel : ViewModel, IAutomationFlowBase
    {
        /// <summary>
        /// LoadData maps these two sub-ids of the saved scenario to the two modes; any other sub-id
        /// leaves the defaults in place.
        /// </summary>
        private const int ChangeDevicePasswordSubId = 3;
        private const int NoChangeDevicePasswordSubId = 7;

        public ReactiveProperty<bool> IsSet { get; }
        public ReactiveProperty<PassWordMode> PassWordType { get; } = new ReactiveProperty<PassWordMode>(PassWordMode.NoChange);

        public ReactiveProperty<string> NoChangePassword { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<string> CurrentDevicePassword { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<string> NewPassword { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<string> ConfirmNewPassword { get; } = new ReactiveProperty<string>(string.Empty);


        public DevicePasswordViewModel(DeviceActionScenarioData scenario)
        {
            LoadData(scenario);
            // Built after LoadData, and ReactiveProperty sends its current value on subscribe, so
            // the combined flag starts from the loaded values. For example, mode Change gives true
            // at once, while mode NoChange gives true only once the keep-password text is
            // non-empty.
            IsSet = Observable.CombineLatest(PassWordType, NoChangePassword,
                    (x, y) => x != PassWordMode.NoChange || !string.IsNullOrEmpty(y)
                ).ToReactiveProperty();
        }

        public void LoadData(DeviceActionScenarioData scenario)
        {
            if (scenario != null)
            {
                var parameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                if (parameter?.AutoConfigurationTask == null)
                {
                    return;
                }

                switch (scenario.ActionTypeSubId)
                {
                    case ChangeDevicePasswordSubId:
                        PassWordType.Value = PassWordMode.Change;
                        CurrentDevicePassword.Value = parameter.AutoConfigurationTask.CurrentDevicePassword;
                        // The new and confirm fields both get the one stored password, so a loaded
                        // change scenario passes the match check.
                        NewPassword.Value = parameter.AutoConfigurationTask.SetDevicePassword.DevicePassword;
                        ConfirmNewPassword.Value = parameter.AutoConfigurationTask.SetDevicePassword.DevicePassword;
                        break;
                    case NoChangeDevicePasswordSubId:
                        PassWordType.Value = PassWordMode.NoChange;
                        NoChangePassword.Value = parameter.AutoConfigurationTask.CurrentDevicePassword;
                        break;
                }
            }
        }

        public (bool, string) CheckSetting()
        {
            var check = true;
            var message = string.Empty;
            // Checks run in order, and a later failure overwrites an earlier message; the weak and
            // prohibited checks run only while nothing has failed yet. Example: current
            // "12345678", new "abcdefgh", confirm "abc". The length check fails, the mismatch
            // message then replaces its message, and the last two checks are skipped.
            if(PassWordType.Value == PassWordMode.Change && !CheckLength(CurrentDevicePassword.Value,NewPassword.Value,ConfirmNewPassword.Value))
            {
                check = false;
                message = Resources.Common_ACType_DevicePassword_Mess + System.Environment.NewLine +
                          Resources.Message_Error_PasswordTooShort;
            }
            // The match check does not depend on the length result, so it runs for any mode other
            // than NoChange.
            if(PassWordType.Value != PassWordMode.NoChange && !CheckPasswordIsSame())
            {
                check = false;
                message = Resources.Common_ACType_DevicePassword_Mess + System.Environment.NewLine +
                          Resources.Message_Error_PasswordMismatch;
            }
            if(check && PassWordType.Value != PassWordMode.NoChange && StringUtil.IsMatchWithWeakPassword(NewPassword.Value))
            {
                check = false;
                message = Resources.Common_ACType_DevicePassword_Mess + System.Environment.NewLine +
                          Resources.Message_Error_WeakPassword;
            }
            if (check && PassWordType.Value != PassWordMode.NoChange && StringUtil.IsProhibitedPassword(NewPassword.Value))
            {
                check = false;
                message = Resources.Common_ACType_DevicePassword_Mess + System.Environment.NewLine +
                          Resources.Message_Error_ProhibitedPassword;
            }
            return (check,message);
        }

        public bool CheckLength(params string[] items)
        {
            // Every item needs eight or more characters. A null item yields a null length, so the
            // comparison is false and the check fails. With no items, All returns true.
            return items.All(x => x?.Length >= 8);
        }

        private bool CheckPasswordIsSame()
        {
            if (string.Compare(NewPassword.Value, ConfirmNewPassword.Value, System.StringComparison.Ordinal) != 0)
            {
                return false;
            }
            return true;
        }

        public T GetSetting<T>()
        {
            // Only Change writes the current and new passwords; every other mode stores the
            // keep-password value.
            if (PassWordType.Value == PassWordMode.Change)
            {
                return (T)(object)AutoConfigurationSettingsUtil.CreateDevicePasswordSetDevicePasswordScenarioData(IsSet.Value, CurrentDevicePassword.Value, NewPassword.Value);
            }
            else
            {
                return (T)(object)AutoConfigurationSettingsUtil.CreateDevicePasswordNoChangeScenarioData(IsSet.Value, NoChangePassword.Value);
            }
        }
    }
}
