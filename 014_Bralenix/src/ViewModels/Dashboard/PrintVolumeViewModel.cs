/*
 * Builds the dashboard's print volume summary from PrintVolumeDataUtils.PrintDataList, a shared
 * list loaded for the configured period. Records are grouped per machine, and each device with at
 * least two records yields its page deltas over that period. FilterData keeps the three devices
 * with the most pages and totals mono and color pages across all devices for the pie chart. It
 * also sets ShowPageType to NoData or Data and restores the arrow cursor. The time range control
 * triggers a reload through the UpdateUi callback, and while that load runs the page is in Waiting
 * state and mouse movement shows a wait cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Bralenix.Models.Dashboard;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using LiveCharts;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.PrintVolume;

namespace Bralenix.ViewModels.Dashboard
{
    /// <summary>
    /// Print Volume
    /// </summary>
    public class PrintVolumeViewModel : ViewModel
    {
        private List<DeviceDataVm> _deviceVmList;
        private ConfigurationControl _config;
        private List<DevicePrintVolumeVm> _devicePrintList = new List<DevicePrintVolumeVm>();
    
        public ReactiveCommand DetailsCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<int> MonoPrintedPages { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<int> ColorPrintedPages { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<ChartValues<int>> ChartMonoPages { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>{0}, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        public ReactiveProperty<ChartValues<int>> ChartColorPages { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>{0}, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        public ReactiveCollection<DevicePrintVolumeVm> MostPrintDeviceList { get; } = new ReactiveCollection<DevicePrintVolumeVm>();
        public ReactiveProperty<bool> IsChartVisible { get; } = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        public ReactiveProperty<PageType> ShowPageType { get; } = new ReactiveProperty<PageType>();
        public ReactiveProperty<TimeRangeUserControlViewModel> CustomComboboxViewModel { get; } = new ReactiveProperty<TimeRangeUserControlViewModel>();
        public ReactiveCommand MouseMoveCommand { get; } = new ReactiveCommand();
        public ReactiveCommand MouseLeaveCommand { get; } = new ReactiveCommand();
    
        public PrintVolumeViewModel(List<DeviceDataVm> deviceVmList, ConfigurationControl config)
        {
            // Must be assigned before UpdateConfig, which dereferences
            // CustomComboboxViewModel.Value.
            CustomComboboxViewModel.Value = new PrintVolumeTimeRangeUserControlViewModel(config)
            {
                UpdateUi = UpdatePrintVolumeChart,
            };
            UpdateConfig(config);
            Update(deviceVmList);
        
            DetailsCommand.Subscribe( t =>
            {
                // The details window receives the current per-device list and the display name of
                // the period at the selected index.
                new DashboardService()
                    .ShowDetailsOfUsageWindow(_devicePrintList, 
                        CustomComboboxViewModel.Value.PeriodList[CustomComboboxViewModel.Value.SelectedIndex.Value].Name.Value);
            });
            MouseMoveCommand.Subscribe(()=>
            {
                // The cursor changes only during a pending load, and every exit of FilterData sets
                // it back to the arrow.
                if (ShowPageType.Value == PageType.Waiting)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
            });

            MouseLeaveCommand.Subscribe(()=>
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            });
        }
    
        /// <summary>
        /// Update Config
        /// </summary>
        /// <param name="config">Configuration parameters</param>
        public void UpdateConfig(ConfigurationControl config)
        {
            _config = config;
            CustomComboboxViewModel.Value.UpdateConfig(_config);
            CustomComboboxViewModel.Value.SetPeriodInfo(_config.SectionDashBoard.PrintInfoTimeRangeCustomStart, _config.SectionDashBoard.PrintInfoTimeRangeCustomEnd);
            CustomComboboxViewModel.Value.SelectedIndex.Value = (int) _config.SectionDashBoard.PrintInfoTimeRange;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="devices">Device List</param>
        public void Update(List<DeviceDataVm> devices)
        {
            _deviceVmList = devices;
            // False means no database read, so the chart is refiltered from whatever PrintDataList
            // already holds.
            UpdatePrintVolumeChart(false);
        }
        
        /// <summary>
        /// When a reload is requested, Waiting is shown before the awaited load, and FilterData
        /// runs only after the load completes, so it also replaces the Waiting state.
        /// </summary>
        public async void UpdatePrintVolumeChart(bool isNeedReadDb)
        {
            if (isNeedReadDb)
            {
                ShowPageType.Value = PageType.Waiting;
                await PrintVolumeDataUtils.GetPrintVolumeData(_config);
            }
            FilterData();
        }

        public void UpdatePrintVolumeChart(List<DeviceDataVm> devices)
        {
            _deviceVmList = devices;
            // During a pending load the new device list is only stored, and the load's own
            // FilterData call then uses it.
            if (ShowPageType.Value == PageType.Waiting)
            {
                return;
            }
            FilterData();
        }
        
        public void FilterData()
        {
            if (PrintVolumeDataUtils.PrintDataList == null || !PrintVolumeDataUtils.PrintDataList.Any())
            {
                ShowPageType.Value = PageType.NoData;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            DealListData();
            
            // Drops null entries and those with a null or non-positive total, sorts by total, and
            // keeps at most three, so totals 50, 0, 120, 80 and 10 yield 120, 80 and 50.
            var printDeviceList = _devicePrintList.Where(t =>  t != null && t.TotalPageRangeCount.Value != null && int.Parse(t.TotalPageRangeCount.Value.ToString()) > 0).OrderByDescending(x => x.TotalPageRangeCount.Value).Take(3).ToList();
            if (!printDeviceList.Any())
            {
                ShowPageType.Value = PageType.NoData;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                return;
            }
            
            MostPrintDeviceList.Clear();
            printDeviceList.ForEach( x =>
            {
                // Each listed device refreshes its image before it is added to the bound
                // collection.
                x.DeviceVm.Value.UpdateDeviceImage();
                MostPrintDeviceList.Add(x);
            });
            SetPieChart();
            ShowPageType.Value = PageType.Data;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        
        public void DealListData()
        {
            // Sorting by PrintDateId before grouping keeps each machine's records in date order,
            // because GroupBy preserves source order; this makes First and Last in
            // DevicePrintVolumeVm the earliest and latest records.
            var groupList = PrintVolumeDataUtils.PrintDataList?.OrderBy(y => y.PrintDateId).GroupBy(x => x.MachineId).ToList();
            _devicePrintList.Clear();
            _devicePrintList.AddRange(_deviceVmList.AsParallel().Select(t =>
            {
                var deviceData = groupList?.FirstOrDefault(x => x.Key == t.MachineId.Value)?.ToList();
                // A device with no records or only one has no range to measure, so it yields null.
                if (deviceData == null || deviceData.Count < 2)
                {
                    return null;
                }
                return new DevicePrintVolumeVm(t, deviceData);
            }));
            // The nulls from devices without enough data are filtered out here, and the field is
            // replaced with a new list.
            _devicePrintList = _devicePrintList.Where(t => t != null).ToList();
        }
        
        public void SetPieChart()
        {
            IsChartVisible.Value = true;
            // These sums cover every device with data, not only the three shown in
            // MostPrintDeviceList.
            MonoPrintedPages.Value = _devicePrintList.Sum(x => x?.MonochromePageRangeCount.Value ?? 0);
            ColorPrintedPages.Value = _devicePrintList.Sum(x => x?.ColorPageRangeCount.Value ?? 0);
            // With zero mono and zero color pages the pie chart is hidden.
            if (MonoPrintedPages.Value == 0 && ColorPrintedPages.Value == 0)
            {
                IsChartVisible.Value = false;
            }
            // New ChartValues instances are assigned each time, so DistinctUntilChanged still
            // raises a change even when the counts are unchanged.
            ChartMonoPages.Value = new ChartValues<int> { MonoPrintedPages.Value };
            ChartColorPages.Value = new ChartValues<int> { ColorPrintedPages.Value };
        }
    }

    /// <summary>
    /// Holds one device and its page counts for the selected period, each computed as the last
    /// record's counter minus the first record's counter. The constructor needs at least two
    /// records in date order.
    /// </summary>
    public class DevicePrintVolumeVm
    {
        public ReactiveProperty<DeviceDataVm> DeviceVm { get; } = new ReactiveProperty<DeviceDataVm>();
        public ReactiveProperty<int?> TotalPageRangeCount { get; } = new ReactiveProperty<int?>();
        public ReactiveProperty<int?> ColorPageRangeCount { get; } = new ReactiveProperty<int?>();
        public ReactiveProperty<int?> MonochromePageRangeCount { get; } = new ReactiveProperty<int?>();
        
        public DevicePrintVolumeVm(DeviceDataVm device, List<PrintVolumeData> printDataList)
        {
            DeviceVm.Value = device;
            // A first total of 1000 and a last total of 1250 give 250; a last total below the
            // first gives a negative difference that is clamped to 0.
            TotalPageRangeCount.Value = GetNonnegativeNumber(printDataList.Last().TotalPageCount - printDataList.First().TotalPageCount);
            ColorPageRangeCount.Value = GetNonnegativeNumber(printDataList.Last().ColorPageCount - printDataList.First().ColorPageCount);
            MonochromePageRangeCount.Value = GetNonnegativeNumber(printDataList.Last().MonochromePageCount - printDataList.First().MonochromePageCount);
        }
        
        /// <summary>
        /// Determine if it is a non-negative number
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public int? GetNonnegativeNumber(int? number)
        {
            // A null difference stays null because the comparison with 0 is false for null.
            return number < 0 ? 0 : number;
        }
    }
}
