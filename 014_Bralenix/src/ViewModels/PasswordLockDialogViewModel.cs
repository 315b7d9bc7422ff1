using System;
using Bralenix.Models;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels 
{
    internal class PasswordLockDialogViewModel : ViewModel
    {
        /// <summary>
        /// Stays false until Enter succeeds, and Cancel resets it to false.
        /// </summary>
        private bool _isAccept;
        public ReactiveProperty<string> LockPassword { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveCommand EnterCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ShowApplicationInfoCommand { get; } = new ReactiveCommand();

        public PasswordLockDialogViewModel(Action<string> showMessage, Action closeAction, string passwordHash)
        {
            ShowApplicationInfoCommand.Subscribe(() => new ApplicationSettingWindowService().ShowInformationDialog(Umbrella.Common.Util.AppInfo.GetProductName(Umbrella.Common.Util.AppInfo.Pro4RegistryPath), Umbrella.Common.Util.AppInfo.GetProductVersion(Umbrella.Common.Util.AppInfo.Pro4RegistryPath), Umbrella.Common.Util.AppInfo.GetCopyRight(Umbrella.Common.Util.AppInfo.Pro4RegistryPath)));

            EnterCommand.Subscribe(() =>
            {
                _isAccept = Umbrella.Common.ServiceSetting.ServiceSettingManager.CheckPassword(LockPassword.Value, passwordHash);
                if (_isAccept)
                {
                    closeAction();
                }
                else
                {
                    // Clearing the field makes the user retype the whole password after each
                    // failed attempt.
                    LockPassword.Value = string.Empty;
                    showMessage?.Invoke(Properties.Resources.Message_Error_RetryPassword);
                }
            });

            CancelCommand.Subscribe(() =>
            {
                _isAccept = false;
                closeAction();
            });
        }

        public bool GetResult()
        {
            return _isAccept;
        }
    }
}
