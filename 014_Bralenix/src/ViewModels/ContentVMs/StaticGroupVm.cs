/*
 * The top-level static group node: it owns the second-level sub-group nodes, tracks whether they
 * are shown, and keeps the header image and tooltip in step with that flag. Sub-groups are added
 * by CreateSubGroupInit after construction, and each gets SetIsSelect, so selecting any node below
 * selects this one. Deselecting this node deselects every second- and third-level node under it.
 */
using Bralenix.Models;
using Bralenix.Properties;
using NLog;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.ContentVMs
{
    public class StaticGroupVm : StaticGroupBaseVm
    {

        /// <summary>
        /// 下位グループの表示フラグ
        /// </summary>
        public ReactiveProperty<bool> IsShown { get; } = new ReactiveProperty<bool>(false, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveProperty<string> TreeViewToolTip { get; } = new ReactiveProperty<string>(Resources.DeviceGroupsUserControl_ToolTip_Show, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);


        public ReactiveProperty<string> IsHideImageSource { get; } = new ReactiveProperty<string>("pack://application:,,,/Resources/Image/ColmunSetting_up.png", mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);


        public ReactiveProperty<ObservableCollection<StaticGroupSubVm>> AzureConnectTypes { get; } = new ReactiveProperty<ObservableCollection<StaticGroupSubVm>>(new ObservableCollection<StaticGroupSubVm>(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);


        public StaticGroupVm(ConfigurationSectionStaticGroup group, List<string> allDeviceIds, bool isEnable = true, bool isChecked = false, bool isSelected = false) :
           base(StaticGroupSubNoteType.One, group, group.GroupName, group.DeviceId, allDeviceIds, group.Id, isSelected)
        {
            Group = DeepCopyHelper.DeepCopy(group);
            // Only the exact text yes shows the sub-groups; any other value leaves IsShown false.
            IsShown.Value = Group.ShowMenu == "yes";

            IsChecked = new ReactiveProperty<bool>(isChecked, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            IsEnable = new ReactiveProperty<bool>(isEnable, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);


            // With RaiseLatestValueOnSubscribe this runs at once for the current value, so the
            // image and tooltip match IsShown from the start. True gives the up image and the hide
            // tooltip; false gives the down image and the show tooltip.
            IsShown.Subscribe(x =>
            {
                IsHideImageSource.Value = IsShown.Value
                    ? @"pack://application:,,,/Resources/Image/ColmunSetting_up.png"
                    : @"pack://application:,,,/Resources/Image/ColmunSetting_down.png";
                TreeViewToolTip.Value = IsShown.Value ? Resources.DeviceGroupsUserControl_ToolTip_Hide : Resources.DeviceGroupsUserControl_ToolTip_Show;
            });

            IsSelect.Subscribe(x =>
            {
                // Only deselection cascades down; selecting the root leaves its sub-groups as they
                // are.
                if (!x)
                {
                    AzureConnectTypes.Value.ForEach((t) =>
                    {
                        t.IsSelect.Value = false;
                        t.SubMenu.Value.ForEach(s => s.IsSelect.Value = false);
                    });
                }
            });
        }

        /// <summary>
        /// サブグループの初期作成
        /// </summary>
        /// <param name="groupSub">現在グループのサブグループ</param>
        public void CreateSubGroupInit(List<(ConfigurationSectionStaticGroup, List<ConfigurationSectionStaticGroup>)> groupSub)
        {
            // Each tuple pairs a sub-group setting with its own sub-groups and becomes a
            // second-level node; nodes are appended, so calling this again adds the same groups a
            // second time.
            foreach (var item in groupSub)
            {
                var groupSubIds = item.Item2.ToList();

                var groupVm = new StaticGroupSubVm(this,
                    item.Item1,
                    groupSubIds,
                    AllDeviceIds,
                     SetIsSelect,
                    StaticGroupSubNoteType.Two);

                AzureConnectTypes.Value.Add(groupVm);
            }
        }

        public void SetIsSelect(bool isSelect)
        {
            IsSelect.Value = isSelect;
        }

        /// <summary>
        /// DeviceDashBoardUserConrolの上部「グループ：数量」の反応
        /// DeviceIdListが変更するときだけの変化
        /// </summary>
        protected override void ModifyDeviceNumber()
        {
            DeviceIdList.Subscribe(x =>
            {
                // Unlike StaticGroupSubVm, only Number is refreshed here. For example,
                // AllDeviceIds A, B and a list B, Z give (1), because Z is not in AllDeviceIds.
                Number.Value =
                    string.Format("({0})",
                        AllDeviceIds.Count(d => DeviceIdList.Value.Contains(d)));
            });
        }
    }
}
