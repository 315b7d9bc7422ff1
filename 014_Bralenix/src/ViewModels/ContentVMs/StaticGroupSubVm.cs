/*
 * A static sub-group node of the device tree that holds its own child nodes, tracks whether it is
 * expanded and shows its device count in its header. Second-level nodes build third-level children
 * from the given sub-groups, but those children get empty sub-group lists, so the tree stops
 * there. Selection and expansion changes go to static subjects shared by all instances.
 */
using Bralenix.Models;
using NLog;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels.ContentVMs
{
    public class StaticGroupSubVm : StaticGroupBaseVm
    {

        /// <summary>
        /// 親
        /// </summary>
        public GroupVm ParentNodeVm { get; set; }

        /// <summary>
        /// 展開
        /// </summary>
        public ReactiveProperty<bool> IsExpanded { get; }

        /// <summary>
        /// サブメニュー
        /// </summary>
        public ReactiveProperty<ObservableCollection<StaticGroupSubVm>> SubMenu { get; }

        public ReactiveProperty<string> HeaderWithCount { get; }

        public Action<bool> SetSubIsSelect { get; }

        /// <summary>A group below parent; its own groups (the next level) come from subGroups, and selecting it selects the top-level group through setParentIsSelect.</summary>
        public StaticGroupSubVm(GroupVm parent, ConfigurationSectionStaticGroup group, List<ConfigurationSectionStaticGroup> subGroups, List<string> allDeviceIds,
            Action<bool> setParentIsSelect, StaticGroupSubNoteType noteType)
            : base(noteType, group, group.GroupName, group.DeviceId, allDeviceIds, group.Id)
        {
            ParentNodeVm = parent;
            SetSubIsSelect = setParentIsSelect;
            // Only the exact text yes expands the node; no, null or any other value leaves it
            // collapsed.
            IsExpanded = new ReactiveProperty<bool>(group.ShowMenu == "yes");
            HeaderWithCount = new ReactiveProperty<string>(GroupName.Value + " " + Number.Value);
            SubMenu = new ReactiveProperty<ObservableCollection<StaticGroupSubVm>>(new ObservableCollection<StaticGroupSubVm>(
                subGroups.Select(g => new StaticGroupSubVm(this, g, new List<ConfigurationSectionStaticGroup>(), allDeviceIds, setParentIsSelect, StaticGroupSubNoteType.Three))));
            // Selecting the node selects its top-level group too, and the device list shows the node's devices.
            IsSelect.Subscribe(x =>
            {
                if (x) SetSubIsSelect(true);
                FilterDeviceSubject.OnNext(x);
            });
            // Skip(1) drops the value ReactiveProperty raises on subscription, so only later
            // toggles are reported.
            IsExpanded.Skip(1).Subscribe(x => NotificationShowMenu.OnNext(x));
        }

        protected override void ModifyDeviceNumber()
        {
            DeviceIdList.Subscribe(x =>
            {
                // Counts the ids in AllDeviceIds that the node's list contains: with AllDeviceIds
                // A, B, C and a list B, C, X the number is (2), because X is not in AllDeviceIds.
                Number.Value =
                    string.Format("({0})",
                        AllDeviceIds.Count(d => DeviceIdList.Value.Contains(d)));
                // HeaderWithCount stays null until the constructor body assigns it, so any value
                // pushed before then skips the header update.
                if (HeaderWithCount != null)
                {
                    HeaderWithCount.Value = GroupName.Value + " " + Number.Value;
                }
            });
        }

        /// <summary>
        /// ダッシュボードのフィルタリング通知用
        /// </summary>
        public static Subject<bool> FilterDeviceSubject = new Subject<bool>();

        /// <summary>
        /// 初期時の初期フォルダーの切替時の通知用
        /// </summary>
        public static Subject<bool> NotificationShowMenu = new Subject<bool>();
    }
}
