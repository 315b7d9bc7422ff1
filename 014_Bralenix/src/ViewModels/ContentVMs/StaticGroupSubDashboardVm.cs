using Bralenix.Models;
using Bralenix.Properties;
using NLog;
using Reactive.Bindings;
using System;
using System.Collections.ObjectModel;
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

        /// <summary>
        /// Static, so one stream carries the selection flag together with its sender for every
        /// dashboard sub-node.
        /// </summary>
        public static Subject<(bool, StaticGroupSubDashboardVm)> FilterDashboardSubject = new Subject<(bool, StaticGroupSubDashboardVm)>();

    }
}
