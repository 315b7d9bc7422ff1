/*
 * Backs the security page, showing whether a settings-lock password is set and letting the user
 * set, change or delete it. Both commands write to the security object given to the constructor
 * and then refresh PasswordExist from it.
 */
using System.Windows;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class SecurityViewModel : ViewModel
    {
        public ReactiveProperty<bool> PasswordExist { get; }
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
        public ReactiveCommand OpenPasswordSettingDialogCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeletePasswordCommand { get; } = new ReactiveCommand();

        public SecurityViewModel(IApplicationSettingWindowService service, ConfigurationSectionSecurity security)
        {
            PasswordExist = new ReactiveProperty<bool>(!string.IsNullOrEmpty(security.LockPasswordHash));
            OpenPasswordSettingDialogCommand.Subscribe(() =>
            {
                // The cast throws InvalidCastException for any other implementation of the service
                // interface, and when changed is false the stored hash is left as it was.
                var (changed, newPasswordHash) = ((ApplicationSettingWindowService)service).ShowPasswordSettingsDialog(security);
                if (changed)
                {
                    security.CheckAndSet(config => config.LockPasswordHash, newPasswordHash);
                }
                // PasswordExist follows whether a password hash is stored.
                PasswordExist.Value = !string.IsNullOrEmpty(security.LockPasswordHash);
            });

            DeletePasswordCommand.Subscribe(() =>
            {
                // Clears the stored hash and PasswordExist.
                security.CheckAndSet(config => config.LockPasswordHash, string.Empty);
                PasswordExist.Value = false;
            });
        }
    }
}
