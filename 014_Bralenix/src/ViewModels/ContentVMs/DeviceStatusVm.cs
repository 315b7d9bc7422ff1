using Reactive.Bindings;
using Livet;


namespace Bralenix.ViewModels.ContentVMs
{
    public class DeviceStatusVm : Livet.ViewModel
    {
        public ReactiveProperty<DeviceStatus> Status { get; set; }

        public DeviceStatusVm(DeviceStatus status)
        {
            this.Status = new ReactiveProperty<DeviceStatus>(status);
        }
    }

}
