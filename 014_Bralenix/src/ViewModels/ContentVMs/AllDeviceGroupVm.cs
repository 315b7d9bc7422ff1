/*
 * The tree node that holds a whole device list: the base group gets the given ids as both its
 * devices and all of its devices, with an empty id.
 */
using System.Collections.Generic;
using Bralenix.Models;
using Bralenix.Properties;
using NLog;
using Reactive.Bindings;
using System.Windows;
using System.Reactive.Subjects;
using System.Threading.Tasks.Sources;
using Umbrella.Common.Data.Device;

namespace Bralenix.ViewModels.ContentVMs
{
    public class AllDeviceGroupVm: GroupVm
    {
        public AllDeviceGroupVm(string groupname, List<string> deviceIds) : base(groupname,deviceIds,deviceIds, string.Empty) 
        {
        }
    }
}
