/*
 * Builds one Azure profile node of the device tree from a profile setting and the device list,
 * with a single Device connection-kind node below it. Devices belong to the profile when their
 * AzureProfile equals its ProfileName. UpdateAzureProfileInfo refreshes the stored setting and
 * derives the shown name and connection status from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralenix.Models;
using Bralenix.Properties;
using NLog;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using System.Windows;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Util;
using System.Reactive.Linq;
using System.Threading.Tasks.Sources;

namespace Bralenix.ViewModels.ContentVMs
{
    public class AzureProfileVm : GroupVm
    {
        private ConfigurationSectionAzureProfile AzureProfile { get; set; }


        /// <summary>
        /// AzureConnectステータス
        /// </summary>
        public ReactiveProperty<AzureProfileStatus.AzureStatus> IsProfileEnabled { get; }

        /// <summary>
        /// 下位グループの表示フラグ
        /// </summary>
        public ReactiveProperty<bool> IsShown { get; }

        public ReactiveProperty<string> TreeViewToolTip { get; }

        public ReactiveProperty<string> IsHideImageSource { get; }

        /// <summary>
        /// 下位グループ
        /// </summary>
        public ReactiveCollection<AzureConnectTypeVm> AzureConnectTypes { get; }


        public string ProfileName => AzureProfile.ProfileName;

        /// <summary>A profile of the tree: its devices (those whose Azure profile is this one) below one connection-kind node.</summary>
        public AzureProfileVm(ConfigurationSectionAzureProfile azureProfile, List<DeviceData> devices, List<string> allDeviceIds, bool azureOnline, SubGroupType selectedType)
            : base(azureProfile.ProfileName, devices.Where(d => d.AzureProfile == azureProfile.ProfileName).Select(d => d.MachineId).ToList(), allDeviceIds, azureProfile.ProfileId)
        {
            IsProfileEnabled = new ReactiveProperty<AzureProfileStatus.AzureStatus>();
            IsShown = new ReactiveProperty<bool>(azureProfile.ShowMenu);
            TreeViewToolTip = new ReactiveProperty<string>(Resources.DeviceGroupsUserControl_ToolTip_Show);
            IsHideImageSource = new ReactiveProperty<string>("pack://application:,,,/Resources/Image/ColmunSetting_up.png");
            // Only the Device kind is created; it starts with a copy of this profile's device ids,
            // and it is selected when selectedType is Device.
            AzureConnectTypes = new ReactiveCollection<AzureConnectTypeVm>
            {
                new AzureConnectTypeVm(SubGroupType.Device, DeviceIdList.Value.ToList(), allDeviceIds, azureProfile.ProfileId, selectedType == SubGroupType.Device)
            };
            // Only true values pass the filter, so selecting a child selects the profile, while
            // deselecting a child leaves the profile selected.
            AzureConnectTypes.ToList().ForEach(t => t.IsSelect.Where(x => x).Subscribe(_ => SetIsSelect(true)));
            // Runs last, so AzureProfile, the name and the status all come from the same profile;
            // until this call AzureProfile is null and ProfileName cannot be read.
            UpdateAzureProfileInfo(azureProfile, azureOnline);
        }

        public ConfigurationSectionAzureProfile GetAzureProfileInfo()
        {
            return AzureProfile;
        }

        public ConfigurationSectionAzureProfile UpdateShowMenu(ConfigurationSectionAzureProfile azureProfile)
        {
            AzureProfile = DeepCopyHelper.DeepCopy(azureProfile);
            // The returned profile carries the flipped flag, so ShowMenu true becomes false;
            // IsShown keeps its value.
            AzureProfile.ShowMenu = !AzureProfile.ShowMenu;
            return AzureProfile;
        }

        public void UpdateAzureProfileInfo(ConfigurationSectionAzureProfile azureProfile, bool azureOnline = true)
        {
            AzureProfile = DeepCopyHelper.DeepCopy(azureProfile);
            GroupName.Value = azureProfile.ProfileName;
            // An inactive profile is InActive whatever else holds. An active one is OffLIne when
            // BlobUri or TableUri is null or empty, or when azureOnline is false. It is Active
            // only when both addresses are set and azureOnline is true.
            IsProfileEnabled.Value = !azureProfile.Active ? AzureProfileStatus.AzureStatus.InActive : String.IsNullOrEmpty(azureProfile.BlobUri) || String.IsNullOrEmpty(azureProfile.TableUri) || !azureOnline ? AzureProfileStatus.AzureStatus.OffLIne : AzureProfileStatus.AzureStatus.Active;
        }

        public void SetIsSelect(bool isSelect)
        {
            IsSelect.Value = isSelect;
        }
    }
}
