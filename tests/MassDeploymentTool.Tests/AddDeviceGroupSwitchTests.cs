using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.ViewModels.AddDevice;
using Reactive.Bindings;
using System.Reactive.Concurrency;
using Umbrella.Common.Data.Device;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The add-device window's list as its view model fills it at each group change (the window itself is WPF).</summary>
    public class AddDeviceGroupSwitchTests
    {
        [Fact]
        public void BackToAGroup_ItsRowsCanStillBeSelected()
        {
            // As on the window's UI thread, the lists follow at once.
            ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
            var group = new Group();
            group.DeviceDatas.Add(new DeviceData { Ip = "127.0.0.81" });
            var first = new GroupViewModel(group);
            var list = new FilteringList<FoundDeviceDispObj>((f, word) => f.ContainsKeywordInElements(word));

            foreach (var g in new[] { first, new GroupViewModel(new Group()), first })
            {
                list.Clear();
                list.AddRange(g.FoundDeviceDispObjs);
            }

            try { list.ViewList[0].IsSelected.Value = true; }
            finally { ReactivePropertyScheduler.SetDefaultSchedulerFactory(null); }
        }
    }
}
