using System;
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

        /// <summary>
        /// Static and shared by all connect-type nodes, separate from StaticGroupSubVm's subject of
        /// the same name.
        /// </summary>
        public static Subject<bool> FilterDeviceSubject = new Subject<bool>();
    }
}
