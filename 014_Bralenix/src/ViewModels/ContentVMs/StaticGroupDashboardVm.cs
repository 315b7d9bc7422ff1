using Umbrella.Common.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Reactive.Bindings;
using Livet;
using Bralenix.Views.UserControls;
using Bralenix.Properties;


namespace Bralenix.ViewModels.ContentVMs
{
    public class StaticGroupDashboardVm: StaticGroupDashboardBaseVm
    {
        public ReactiveProperty<string> TreeViewToolTip { get; } = new ReactiveProperty<string>(Resources.DeviceGroupsUserControl_ToolTip_Show);
        public ReactiveProperty<bool> IsShown { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> IsHideImageSource { get; } = new ReactiveProperty<string>("pack://application:,,,/Resources/Image/ColmunSetting_up.png");

        public ReactiveProperty<ObservableCollection<StaticGroupSubDashboardVm>> AzureConnectTypes { get; } = new ReactiveProperty<ObservableCollection<StaticGroupSubDashboardVm>>(new ObservableCollection<StaticGroupSubDashboardVm>());

        public StaticGroupDashboardVm(StaticGroupBaseVm staticGroupVm) : base(staticGroupVm.NoteType, staticGroupVm.GroupName.Value, 
            staticGroupVm.DeviceIdList.Value.ToList(), 
            staticGroupVm.AllDeviceIds, staticGroupVm.GroupId.Value)
        {
            this.IsShown.Subscribe(x => 
            {
                IsHideImageSource.Value = IsShown.Value ? "pack://application:,,,/Resources/Image/ColmunSetting_up.png" : "pack://application:,,,/Resources/Image/ColmunSetting_down.png";
                TreeViewToolTip.Value = IsShown.Value ? Resources.DeviceGroupsUserControl_ToolTip_Hide : Resources.DeviceGroupsUserControl_ToolTip_Show;
            });

            this.IsSelect.Subscribe(x =>
            {
                if (!x)
                {
                    this.AzureConnectTypes.Value.ForEach(t =>
                    {
                        t.IsSelect.Value = false;

                        t.SubMenu.Value.ForEach(s =>
                        {
                            s.IsSelect.Value = false;
                        });

                    });
                }
            });

            if (staticGroupVm is StaticGroupVm)
            {
                var staticG = staticGroupVm as StaticGroupVm;
                foreach (var azure in staticG.AzureConnectTypes.Value.ToList())
                {
                    var azureVm = new StaticGroupSubDashboardVm(this, azure, SetIsSelect);
                    AzureConnectTypes.Value.Add(azureVm);
                }
            }
        }

        public void SetIsSelect(bool isSelect)
        {
            this.IsSelect.Value = isSelect;
        }
    }
}
