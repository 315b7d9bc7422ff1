/*
 * Edits the unicast search targets — single addresses, address ranges and node names — in one
 * shared list control limited to IpUtil.SpecifiedDeviceMaxCount items. GetSettings splits the list
 * back into three lists by item type, keeping the relative order within each type.
 */
using UmbrellaUIModules.Properties;
using Livet;
using Reactive.Bindings;
using System.Linq;
using UmbrellaUIModules.Services;
using UmbrellaUIModules.Models;

namespace UmbrellaUIModules.ViewModels
{
    public class DeviceSearchUnicastSettingViewModel : ViewModel
    {
        private DeviceSearchUnicastSettings UnicastSettings { get; }
        public CollectionControlListViewVM SettingListVm { get; }

        public DeviceSearchUnicastSettingViewModel(DeviceSearchUnicastSettings unicastSettings, ReactiveProperty<bool> enableSearchNetworkDeviceByUnicast, IUnicastAddressSetingWindowService? iWindowService = null, bool usePublicPath = false)
        {
            this.UnicastSettings = unicastSettings;
            //Dialogを使用する
            IUnicastAddressSetingWindowService windowService = iWindowService ?? new UnicastAddressSetingWindowService(null, usePublicPath);
            // The initial list holds addresses, then ranges, then node names.
            var settings = unicastSettings.UnicastAddressList.ToISettingInformation().Concat(unicastSettings.UnicastAdressRangeList.ToISettingInformation()).Concat(unicastSettings.NodeNameList.ToISettingInformation());
            this.SettingListVm = new CollectionControlListViewVM(settings, Umbrella.Common.Util.IpUtil.SpecifiedDeviceMaxCount, windowService, new UnicastCollectionControlMessageData(), enableSearchNetworkDeviceByUnicast, Resources.SEARCH_SETTINGS_IP_UNICAST);
        }

        public DeviceSearchUnicastSettings GetSettings()
        {
            // Builds DeviceSearchUnicastSettings from the three type-filtered lists.
            return new (SettingListVm.SettingList.OfType<IPAddressInformation>().Select(i => i.Address).ToList(),
                        SettingListVm.SettingList.OfType<IPAddressRangeInformation>().Select(i => i.UnicastAddressRange).ToList(),
                        SettingListVm.SettingList.OfType<NodeNameInformation>().Select(i => i.NodeName).ToList());
        }
    }

    /// <summary>
    /// Supplies the duplicate-item message for the unicast list control.
    /// </summary>
    internal class UnicastCollectionControlMessageData : ICollectionControlMessageData
    {
        public string AddSameItemMessage => Properties.Resources.MESSAGE_ERROR_DUPLICATE_ITEM;
    }
}
