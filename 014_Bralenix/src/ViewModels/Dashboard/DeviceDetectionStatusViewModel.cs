/*
 * Summarizes device connection health for the dashboard. A device counts as an error when it is
 * disconnected and its last update is at least ConnectionErrorPeriod whole days old, and error and
 * normal counts are exposed as single-value chart series. The time range view model calls
 * UpdateChart through its UpdateUi callback to rebuild DiscoverInfo for the selected span. Order
 * matters: the time range view model must exist before UpdateConfig, and _config must be set
 * before Update, because both paths read it. Later changes to ConnectionErrorPeriod recount
 * errors, write the day count to the dashboard section and save the default configuration file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Bralenix.Models.Configurations;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using LiveCharts;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;


namespace Bralenix.ViewModels.Dashboard
{
    public class DeviceDetectionStatusViewModel : ViewModel
    {
        private ConfigurationControl _config;
        private IDisposable ConnectionErrorPeriodSubscribe { get; }
        public ReactiveProperty<ChartValues<int>> ConnectionErrorDevices { get;} = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>());
        public ReactiveProperty<ChartValues<int>> NormalDevices { get; } = new ReactiveProperty<ChartValues<int>>();
        public ReactiveProperty<int> ErrorCount { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<int> TotalCount { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<int> ConnectionErrorPeriod { get; set; } = new ReactiveProperty<int>();
        public ReactiveProperty<DiscoverInfo> DiscoverInfo { get; } = new ReactiveProperty<DiscoverInfo>();
        public ReactiveProperty<TimeRangeUserControlViewModel> TimeRangeViewModel { get; } = new ReactiveProperty<TimeRangeUserControlViewModel>();
        private List<DeviceDataVm> _deviceList = new List<DeviceDataVm>();
    
        public DeviceDetectionStatusViewModel(List<DeviceDataVm> devices, ConfigurationControl config)
        {
            // Assigned first because UpdateConfig dereferences TimeRangeViewModel.Value.
            TimeRangeViewModel.Value = new DdsTimeRangeUserControlViewModel(config)
            {
                UpdateUi = x =>
                {
                    UpdateChart();
                }
            };
            UpdateConfig(config);
            Update(devices);
            // ReactiveProperty replays its current value on subscribe, so Skip(1) keeps the value
            // just loaded from config from being saved back straight away; later changes made by a
            // UpdateConfig call still recount and save.
            ConnectionErrorPeriodSubscribe = ConnectionErrorPeriod
                .Skip(1)
                .Subscribe(x =>
                {
                    UpdateConnectionErrorInfo(_deviceList);
                    _config.SectionDashBoard.CheckAndSet(dashboard => dashboard.ConnectionErrorDurationDay, x);
                    _config.SetFile(new ConfigurationFileLoader().DefaultConfigurationFilePath);
                });
        }
    
        public void DisposeIObservable()
        {
            ConnectionErrorPeriodSubscribe?.Dispose();
            ConnectionErrorPeriod = null;
            DiscoverInfo.Value.DisposeIObservable();
            Dispose();
        }
    
        /// <summary>
        /// Update Config
        /// </summary>
        /// <param name="config">Configuration parameters</param>
        public void UpdateConfig(ConfigurationControl config)
        {
            _config = config;
            TimeRangeViewModel.Value.UpdateConfig(_config);
            ConnectionErrorPeriod.Value = _config.SectionDashBoard.ConnectionErrorDurationDay;
            TimeRangeViewModel.Value.SetPeriodInfo(_config.SectionDashBoard.DeviceDetectionTimeRangeCustomStart, _config.SectionDashBoard.DeviceDetectionTimeRangeCustomEnd);
            TimeRangeViewModel.Value.SelectedIndex.Value = (int) _config.SectionDashBoard.DeviceDetectionTimeRange;
    
        }
        
        public void UpdateChart()
        {
            // Inclusive day count: an End two days after Start gives 2 + 1 = 3.
            var days = (TimeRangeViewModel.Value.End - TimeRangeViewModel.Value.Start).Days + 1;
            // The saved custom end date is the reference point only when the range is Custom; an
            // unparsable value and every other range use today's date.
            var selectTime = DateTimeOffset.TryParse(_config.SectionDashBoard.DeviceDetectionTimeRangeCustomEnd, out var endTime)
                ? endTime
                : DateTimeOffset.Now.Date;
            DiscoverInfo.Value = new DiscoverInfo(_deviceList,days, _config.SectionDashBoard.DeviceDetectionTimeRange == TimeRange.Custom? selectTime : DateTimeOffset.Now.Date);
        }
        
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="devices">Device List</param>
        public void Update(List<DeviceDataVm> devices)
        {
            _deviceList = devices;
            UpdateConnectionErrorInfo(devices);
            UpdateChart();
        }
        
        public void UpdateConnectionErrorInfo(List<DeviceDataVm> devices)
        {
            TotalCount.Value = devices.Count;
            ErrorCount.Value = GetConnectionErrorDevicesCount(devices);
            ConnectionErrorDevices.Value = new ChartValues<int> { ErrorCount.Value };
            // Each series holds one value, so the chart shows the error count against the
            // remaining devices.
            NormalDevices.Value = new ChartValues<int>() { GetNormalDevice(TotalCount.Value, ErrorCount.Value) };
        }
        public int GetNormalDevice(int total,int error)
        {
            // An empty device list yields 1 instead of 0, so the normal series is non-zero;
            // otherwise 10 devices with 3 errors give 7.
            return total == 0? 1 : total - error;
        }
        
        public int GetConnectionErrorDevicesCount(List<DeviceDataVm> devices)
        {
            var deviceList = devices.Select(x => x.DeviceDataCopy).ToList();
            return CreateConnectionErrorDeviceList(ConnectionErrorPeriod.Value, deviceList).Count;
        }
        
        private static List<DeviceData> CreateConnectionErrorDeviceList(int durationDay, List<DeviceData> deviceList)
        {
            var resultDeviceData = new List<DeviceData>();
            foreach (var deviceData in deviceList)
            {
                if (!deviceData.Connected)
                {
                    // Elapsed days are floored, so with a period of 3 a device silent for 2.9 days
                    // is not counted, while a period of 0 counts every disconnected device.
                    if (Math.Floor((DateTimeOffset.Now - deviceData.LastUpdateDate).TotalDays) >= durationDay)
                    {
                        resultDeviceData.Add(deviceData);
                    }
                }
            }
            return resultDeviceData;
        }
    }
}
