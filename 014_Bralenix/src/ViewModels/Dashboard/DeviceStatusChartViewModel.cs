/*
 * Turns a group's devices into a stacked-row chart of device states. UpdateData classifies each
 * device's data copy into a dashboard status, groups the devices, drops the Others group, pads the
 * four charted statuses with empty groups, and hands the result to SetChartData. SetChartData
 * rebuilds the series and a parallel color list in enum order and sets the chart maximum. The
 * command forwards the clicked status, together with the group most recently passed to UpdateData,
 * through the supplied subject so the caller can switch to the device tab. UpdateData can be
 * called repeatedly to refresh the same instance.
 */
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using LiveCharts.Wpf;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;

namespace Bralenix.ViewModels.Dashboard;

public class DeviceStatusChartViewModel : Livet.ViewModel
{
    /// <summary>
    /// Replaced on every UpdateData call, so the command always reports the latest group.
    /// </summary>
    private GroupVm _groupVm = default!;
    public ReactiveCommand<DashboardDeviceStatus> ChangeToDeviceTabCommand { get; } = new ReactiveCommand<DashboardDeviceStatus>();
    public SeriesCollection SeriesCollection { get; } = new SeriesCollection();
    public ColorsCollection ColorCollection { get; } = new ColorsCollection();

    /// <summary>
    /// Chartの縦の最大値(何台の端末があるか)
    /// </summary>
    public ReactiveProperty<int> MaxValue { get; } = new ReactiveProperty<int>();

    /// <summary>
    /// 総数
    /// </summary>
    public ReactiveProperty<int> TotalCount { get; } = new ReactiveProperty<int>();

    public DeviceStatusChartViewModel(List<DeviceDataVm> groupList, GroupVm group,
        Subject<(DeviceStatus, GroupVm)> moveToDeviceTab)
    {
        UpdateData(groupList, group);
        ChangeToDeviceTabCommand.Subscribe(
            x =>
            {
                // Maps the chart status to DeviceStatus by its name; if the text does not parse,
                // nothing is sent.
                if (Enum.TryParse(x.ToString(), out DeviceStatus status))
                {
                    moveToDeviceTab.OnNext((status, _groupVm));
                }
            });
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    /// <param name="groupList"></param>
    /// <param name="group"></param>
    public void UpdateData(List<DeviceDataVm> groupList, GroupVm group)
    {
        _groupVm = group;
        SetChartData(GetDeviceStatusInfo(groupList));
        // TotalCount counts every device, including those classified as Others, while MaxValue
        // excludes them. For example, 5 devices with 1 connected APIPA device give TotalCount 5
        // and MaxValue 4.
        TotalCount.Value = groupList.Count;
    }

    /// <summary>
    /// 現在表示しているグループ内の各端末の状態情報
    /// </summary>
    /// <param name="deviceList"></param>
    /// <returns></returns>
    private List<(DashboardDeviceStatus status, string iconPath, List<DeviceData> deviceList)> GetDeviceStatusInfo(
        List<DeviceDataVm> deviceList)
    {
        // Groups by GetDeviceStatus. Because that method only returns the four charted statuses or
        // Others, filtering out Others leaves at most one entry per charted status.
        var deviceInfo = deviceList.Select(t => t.DeviceDataCopy).GroupBy(GetDeviceStatus, x => x,
            (key, g) => (status: key, iconPath: GetIconPath(key), deviceList: g.ToList())).Where(x => x.status != DashboardDeviceStatus.Others)
            .ToList();

        // 値が0でもChart表示するためのダミー追加処理群
        if (deviceInfo.All(x => x.status != DashboardDeviceStatus.Ready))
        {
            deviceInfo.Add((DashboardDeviceStatus.Ready, GetIconPath(DashboardDeviceStatus.Ready), new List<DeviceData>()));
        }

        if (deviceInfo.All(x => x.status != DashboardDeviceStatus.Warning))
        {
            deviceInfo.Add((DashboardDeviceStatus.Warning, GetIconPath(DashboardDeviceStatus.Warning), new List<DeviceData>()));
        }

        if (deviceInfo.All(x => x.status != DashboardDeviceStatus.Error))
        {
            deviceInfo.Add((DashboardDeviceStatus.Error, GetIconPath(DashboardDeviceStatus.Error), new List<DeviceData>()));
        }

        if (deviceInfo.All(x => x.status != DashboardDeviceStatus.ConnectionError))
        {
            deviceInfo.Add((DashboardDeviceStatus.ConnectionError, GetIconPath(DashboardDeviceStatus.ConnectionError),
                new List<DeviceData>()));
        }

        return deviceInfo;
    }

    /// <summary>
    /// Others and any unlisted status get an empty path.
    /// </summary>
    private string GetIconPath(DashboardDeviceStatus status)
    {
        return status switch
        {
            DashboardDeviceStatus.Ready => "pack://application:,,,/Resources/Image/Ready.png",
            DashboardDeviceStatus.Error => "pack://application:,,,/Resources/Image/Warning.png",
            DashboardDeviceStatus.Warning => "pack://application:,,,/Resources/Image/Caution.png",
            DashboardDeviceStatus.ConnectionError => "pack://application:,,,/Resources/Image/CommunicationError.png",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// 表示しているグループ内の各端末の状態情報を振り分ける
    /// </summary>
    /// <param name="dev"></param>
    /// <returns></returns>
    public DashboardDeviceStatus GetDeviceStatus(DeviceData dev)
    {
        // Connection is checked first, so a disconnected device counts as ConnectionError even if
        // its APIPA flag is set.
        if (!dev.Connected)
        {
            return DashboardDeviceStatus.ConnectionError;
        }

        // Only a true flag matches; a connected device with the flag set goes to Others and so
        // stays off the chart.
        if (dev.ApipaFlag == true)
        {
            return DashboardDeviceStatus.Others;
        }

        // Any status color besides green, yellow and red also falls into Others.
        return dev.DeviceStatusColor switch
        {
            DeviceStatusColor.Green => DashboardDeviceStatus.Ready,
            DeviceStatusColor.Yellow => DashboardDeviceStatus.Warning,
            DeviceStatusColor.Red => DashboardDeviceStatus.Error,
            _ => DashboardDeviceStatus.Others,
        };

    }

    /// <summary>
    /// グラフの値を設定する
    /// </summary>
    /// <param name="deviceInfo"></param>
    public void SetChartData(List<(DashboardDeviceStatus status, string iconPath, List<DeviceData> deviceList)> deviceInfo)
    {
        // Both collections are cleared and refilled in the same order, so series i is drawn with
        // color i.
        SeriesCollection.Clear();
        ColorCollection.Clear();
        // Ordering by the enum value keeps the stacking order the same on every refresh, whatever
        // order the padding added entries in.
        deviceInfo.OrderBy(x => x.status).ForEach(x =>
        {
            SeriesCollection.Add(new StackedRowSeriesEx()
            {
                Title = GetTitle(x.status),
                Values = new ChartValues<int> { x.deviceList.Count },
                IconPath = x.iconPath,
                DeviceCount = x.deviceList.Count.ToString(),
                MaxRowHeight = 24,
                Status = x.status,
            });
            ColorCollection.Add(GetColor(x.status));
        });
        // The sum of the charted counts, which is 0 for an empty group.
        MaxValue.Value = deviceInfo.Sum(x => x.deviceList.Count);
    }

    /// <summary>
    /// 固定された色を返す
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    public Color GetColor(DashboardDeviceStatus status)
    {
        // Any status outside the four charted ones gets white.
        return status switch
        {
            DashboardDeviceStatus.Error => Color.FromRgb(179, 0, 0),
            DashboardDeviceStatus.Warning => Color.FromRgb(255, 191, 0),
            DashboardDeviceStatus.ConnectionError => Color.FromRgb(128, 128, 128),
            DashboardDeviceStatus.Ready => Color.FromRgb(0, 138, 0),
            _ => Color.FromRgb(255, 255, 255)
        };
    }

    /// <summary>
    /// Others and any unlisted status share the unconfigured tooltip text.
    /// </summary>
    private string GetTitle(DashboardDeviceStatus status)
    {
        return status switch
        {
            DashboardDeviceStatus.Ready => Bralenix.Properties.Resources.DeviceListDataGrid_ToolTip_Ready,
            DashboardDeviceStatus.Warning => Bralenix.Properties.Resources.DeviceListDataGrid_ToolTip_Attention,
            DashboardDeviceStatus.Error => Bralenix.Properties.Resources.DeviceListDataGrid_ToolTip_Error,
            DashboardDeviceStatus.ConnectionError => Bralenix.Properties.Resources.DeviceListDataGrid_ToolTip_ConnectionError,
            DashboardDeviceStatus.Others => Bralenix.Properties.Resources.DeviceListDataGrid_ToolTip_Unconfigured,
            _ => Bralenix.Properties.Resources.DeviceListDataGrid_ToolTip_Unconfigured,
        };
    }
}

/// <summary>
/// Extends the library's stacked row series with the status, count text and icon path that the
/// chart's item template can bind to; DeviceCount holds the same number as the single chart value,
/// as a string.
/// </summary>
public class StackedRowSeriesEx : StackedRowSeries
{
    public DashboardDeviceStatus Status { get; set; }
    public string DeviceCount { get; set; } = string.Empty;
    public string IconPath { get; set; } = string.Empty;
    public StackedRowSeriesEx()
    {
    }
}
