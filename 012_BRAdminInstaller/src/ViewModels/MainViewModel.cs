using System;
using System.Threading.Tasks;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;

namespace BRAdmin.Installer.ViewModels
{
    /// <summary>
    /// The installer's last window: it starts the device discovery when asked to and tells how the
    /// installation ended; Close hands back to the App, which exits with IsSuccess.
    /// </summary>
    public class MainViewModel
    {
        public static bool IsSuccess { get; private set; }

        public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>();

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public MainViewModel(Action closeAction, bool isDiscover)
        {
            CloseCommand.Subscribe(_ => closeAction());
            IsSuccess = true;
            Message.Value = Properties.Resources.Message_InstallCompleted;
            if (isDiscover)
            {
                _ = DiscoverAsync();
            }
        }

        private async Task DiscoverAsync()
        {
            Message.Value = Properties.Resources.Message_Discovering;
            // The service reports the end of the discovery to App.CallbackAction, which exits.
            if (await PlatformAccess.Instance.DiscoverAsync().ConfigureAwait(true) == -1)
            {
                IsSuccess = false;
                Message.Value = Properties.Resources.Message_Error_BackgroundService;
            }
        }
    }
}
