using System.Net;
using Livet;
using Reactive.Bindings;
using UmbrellaUIModules.Models;

namespace UmbrellaUIModules.ViewModels
{
    public class BroadcastAddressSettingWindowViewModel : ViewModel
    {
        public ReactiveProperty<IPAddress> CurrentIPAddress { get; }

        public BroadcastAddressSettingWindowViewModel(IPAddress ipAddress = null)
        {
            CurrentIPAddress = new ReactiveProperty<IPAddress>(ipAddress ?? IPAddress.Parse("0.0.0.0"));
        }

        public IPAddress Get()
        {
            return CurrentIPAddress.Value;
        }
    }
}
