/*
 * A connection-kind node below an Azure profile, built as a base group whose id joins the parent
 * id and the kind name, for example p1 and Device give p1_Device. Its header follows the device
 * count, and each selection change goes to one subject shared by all instances.
 */
using System;
using System.Collections.Generic;
using Bralenix.Models;
using Bralenix.Properties;
using NLog;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using Reactive.Bindings;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Policy;

namespace Bralenix.ViewModels.ContentVMs
{
    public class AzureConnectTypeVm: GroupVm
    {
        public SubGroupType Type { get; }
        public ReactiveProperty<bool> IsExpanded { get; }
        public ReactiveCollection<AzureConnectTypeVm> SubMenu { get; }

        public ReactiveProperty<string> HeaderWithCount { get; }

        public static Subject<bool> FilterDeviceSubject = new Subject<bool>();

        /// <summary>The devices of one connection kind below an Azure profile.</summary>
        public AzureConnectTypeVm(SubGroupType type, List<string> deviceIds, List<string> allDeviceIds, string parentId, bool isSelected = false)
            : base(type.ToString(), deviceIds, allDeviceIds, parentId + "_" + type, isSelected)
        {
            Type = type;
            IsExpanded = new ReactiveProperty<bool>(false);
            SubMenu = new ReactiveCollection<AzureConnectTypeVm>();
            // Each Number change rebuilds the header from the name as it is at that moment, with
            // the number set in parentheses.
            HeaderWithCount = Number.Select(n => $"{GroupName.Value} ({n})").ToReactiveProperty();
            IsSelect.Subscribe(x => FilterDeviceSubject.OnNext(x));
        }
    }
}
