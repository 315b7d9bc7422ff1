/*
 * Builds the dashboard copy of a static sub-group tree. Each node takes its name, devices, id,
 * depth kind, expansion state and group setting from a StaticGroupSubVm, then recurses into that
 * node's SubMenu. Each selection change is pushed, with the node itself, to one static subject
 * shared by all instances.
 */
using Bralenix.Models;
using Bralenix.Properties;
using NLog;
using Reactive.Bindings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;


namespace Bralenix.ViewModels.ContentVMs
{
    public class StaticGroupSubDashboardVm: StaticGroupDashboardBaseVm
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
        public ReactiveProperty<ObservableCollection<StaticGroupDashboardBaseVm>> SubMenu { get; }

        public ReactiveProperty<string> HeaderWithCount { get; }

        public Action<bool> SetSubIsSelect { get; }

        /// <summary>The dashboard copy of a group below parent, with the same name, devices and groups below it as subVm; selecting it reaches the parent through setParentIsSelect.</summary>
        public StaticGroupSubDashboardVm(GroupVm parent, StaticGroupSubVm subVm, Action<bool> setParentIsSelect)
            : base(subVm.NoteType, subVm.GroupName.Value, subVm.DeviceIdList.Value.ToList(), subVm.AllDeviceIds, subVm.GroupId.Value)
        {
            ParentNodeVm = parent;
            // A snapshot from GetGroupInfo, so it holds the source node's name, devices and show
            // flag as they are at this moment.
            Group = subVm.GetGroupInfo();
            SetSubIsSelect = setParentIsSelect;
            IsExpanded = new ReactiveProperty<bool>(subVm.IsExpanded.Value);
            // Set once from the name and Number at construction; nothing in this class updates it
            // later.
            HeaderWithCount = new ReactiveProperty<string>(GroupName.Value + " " + Number.Value);
            SubMenu = new ReactiveProperty<ObservableCollection<StaticGroupDashboardBaseVm>>(new ObservableCollection<StaticGroupDashboardBaseVm>(
                subVm.SubMenu.Value.Select(s => new StaticGroupSubDashboardVm(this, s, x => IsSelect.Value = x))));
            IsSelect.Subscribe(x => FilterDashboardSubject.OnNext((x, this)));
        }

        public static Subject<(bool, StaticGroupSubDashboardVm)> FilterDashboardSubject = new Subject<(bool, StaticGroupSubDashboardVm)>();

    }
}
