/*
 * Edits the broadcast address list. Its addresses are wrapped as IPAddressInformation, handed to a
 * shared list control, and read back by GetSettings. A dialog service is created when none is
 * injected, and the caller's enable property turns on the control's checkbox style.
 */
using UmbrellaUIModules.Properties;
using Livet;
using Reactive.Bindings;
using System.Linq;
using UmbrellaUIModules.Services;
using UmbrellaUIModules.Models;

namespace UmbrellaUIModules.ViewModels
{
    //View model for Device Search Broadcasting settings
    public class DeviceSearchBroadcastSettingViewModel : ViewModel
    {
        private DeviceSearchBroadcastSettings BroadcastSettings { get; }
        public CollectionControlListViewVM SettingListVm { get; }

        public DeviceSearchBroadcastSettingViewModel(DeviceSearchBroadcastSettings broadcastSettings, ReactiveProperty<bool> enableSearchNetworkDeviceByBroadcast, IBroadcastAddressSettingWindowService? iWindowService = null)
        {
            this.BroadcastSettings = broadcastSettings;
            // The default service is built here only when the caller injects none.
            IBroadcastAddressSettingWindowService windowService = iWindowService ?? new BroadcastAddressSettingWindowService(null);
            this.SettingListVm = new CollectionControlListViewVM(ISettingInformationHelper.ToISettingInformation(broadcastSettings.BroadcastAddressList), UmbrellaUIModules.ApplicationSettings.Models.DiscoverySettingDefines.MaxItemCount, windowService, new BroadcastCollectionControlMessageData(), enableSearchNetworkDeviceByBroadcast, Resources.SEARCH_SETTINGS_IP_BROADCAST);
        }

        public DeviceSearchBroadcastSettings GetSettings()
        {
            // Only IPAddressInformation entries are read back. Entries of any other type are left
            // out of the settings.
            return new DeviceSearchBroadcastSettings(SettingListVm.SettingList.OfType<IPAddressInformation>().Select(a => a.Address).ToList());
        }
    }

    /// <summary>
    /// Supplies the duplicate-item message that the list control shows when an added or edited item
    /// already exists.
    /// </summary>
    internal class BroadcastCollectionControlMessageData : ICollectionControlMessageData
    {
        public string AddSameItemMessage => Properties.Resources.MESSAGE_ERROR_DUPLICATE_ITEM;
    }
}
