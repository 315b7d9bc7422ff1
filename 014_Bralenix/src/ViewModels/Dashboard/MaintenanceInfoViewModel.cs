/*
 * Works out the maintenance dashboard figures from a device list. It counts devices missing
 * location or contact, HP devices with newer firmware, and devices needing a certificate update,
 * each firmware and certificate figure as a pair of chart values. UpdateData recomputes everything
 * and keeps the list. The two commands filter that list again when they run: the firmware command
 * publishes a firmware-update task type with a filter of outdated devices to showPage, and the
 * detail command opens a window listing devices that need a certificate update. The constructor
 * calls UpdateData before wiring the subscriptions, and later calls refresh the same properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bralenix.Models.Filtering;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using Livet;
using Reactive.Bindings;
using Bralenix.Properties;
using Bralenix.Services;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;

namespace Bralenix.ViewModels.Dashboard
{
    /// <summary>
    /// ViewModel for Maintenance Information Dashboard
    /// </summary>
    public class MaintenanceInfoViewModel : ViewModel
    {
        /// <summary>
        /// Replaced on each UpdateData call; the commands read it when they execute, so they act on
        /// the latest list.
        /// </summary>
        private List<DeviceDataVm> _deviceVmList;

        public ReactiveCommand UpdateFirmwareCommand { get; }

        public ReactiveProperty<ChartValues<int>> OldFirmwareDeviceCount { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveProperty<ChartValues<int>> NewestFirmwareDeviceCount { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveProperty<int> NotSetLocationInfoDeviceCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<string> NotSetLocationInfoMessage { get; } = new ReactiveProperty<string>(string.Empty, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveProperty<int> TotalCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> OldFirmwareCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> TotalCertificateCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> OldCertificateCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<ChartValues<int>> OldCertificateDeviceCount { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveProperty<ChartValues<int>> NewestCertificateDeviceCount { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveCommand ShowDetailCommand { get; } = new ReactiveCommand();

        public MaintenanceInfoViewModel(List<DeviceDataVm> deviceVmList,
            Subject<(CreateTaskType, DeviceFilterList)> showPage,
            ConfigurationControl configuration = null)
        {
            // Runs before the subscription below; the count property replays its current value on
            // subscribe, so the warning text is still built for the initial data.
            UpdateData(deviceVmList);

            // Update Notification Message
            NotSetLocationInfoDeviceCount.Subscribe(x =>
            {
                // Each later change to the count, for example from UpdateData, rebuilds the
                // warning by inserting the count into the resource format.
                NotSetLocationInfoMessage.Value = string.Format(Resources.MaintenanceInformation_TextBlock_Warning, x);
            });

            // Set Command for Firmware Upgrades
            UpdateFirmwareCommand = OldFirmwareCount.Select(x => x > 0).ToReactiveCommand();
            // The command can execute only while OldFirmwareCount is above zero. Its filter uses
            // the same predicate as OldFirmwareCount, so the task page receives exactly the
            // devices that were counted.
            UpdateFirmwareCommand.Subscribe(x =>
            {
                // Initialize Device Filter
                var filter = new DeviceFilterList(
                    _deviceVmList.Where(dev =>
                        dev.DeviceMaker.Value == DeviceMaker.Hp && dev.NewFirmwareIsAvailableFlag.Value == true));

                // Go to Task page with initialized filter
                showPage.OnNext((CreateTaskType.FirmwareUpdate, filter));
            });

            // Set Command for Certificate Update
            ShowDetailCommand.Subscribe(_ =>
            {
                // Same condition as OldCertificateCount. The configuration is passed on as given
                // and is null when the constructor was called without one.
                var list = _deviceVmList.Where(dev => dev.NeedUpdateCertificateFlag.Value == true).ToList();
                new DashboardService().ShowDetailsOfRequiringCertificateUpdateWindow(list,configuration);
            });
        }

        /// <summary>
        /// Update datas
        /// </summary>
        public void UpdateData(List<DeviceDataVm> deviceVmList)
        {
            _deviceVmList = deviceVmList;

            TotalCount.Value = deviceVmList.Count;

            // A device counts when either Location or Contact is null or empty.
            NotSetLocationInfoDeviceCount.Value = deviceVmList.Count(x => string.IsNullOrEmpty(x.Location.Value) || string.IsNullOrEmpty(x.Contact.Value));

            // Update Firmware Counts
            OldFirmwareCount.Value = deviceVmList.Count(x => x.DeviceMaker.Value == DeviceMaker.Hp && x.NewFirmwareIsAvailableFlag.Value == true);

            // Each series gets a new one-element ChartValues instead of being edited in place, so
            // the property sees a new reference and raises a change.
            OldFirmwareDeviceCount.Value = new ChartValues<int> { OldFirmwareCount.Value };
            NewestFirmwareDeviceCount.Value = new ChartValues<int>
            {
                GetNormalDevice(TotalCount.Value, OldFirmwareCount.Value)
            };

            // Update Certificate Counts
            OldCertificateCount.Value = deviceVmList.Count(x => x.NeedUpdateCertificateFlag.Value == true);

            // The certificate total counts only devices with a non-empty
            // ManageCertificateProfileId.
            TotalCertificateCount.Value = deviceVmList.Count(x => !string.IsNullOrEmpty(x.ManageCertificateProfileId.Value));

            OldCertificateDeviceCount.Value = new ChartValues<int> { OldCertificateCount.Value };
            NewestCertificateDeviceCount.Value = new ChartValues<int>
            {
                GetNormalDevice(TotalCertificateCount.Value, OldCertificateCount.Value)
            };
        }

        /// <summary>
        /// When there are no devices, this method return '1'.
        /// Because we want to show '1' as normal value on Chart.
        /// </summary>
        /// <param name="total">Total device count</param>
        /// <param name="error"> Error device count</param>
        public int GetNormalDevice(int total, int error)
        {
            // With total 10 and error 3 the result is 7; error is not checked against total.
            if (total == 0)
            {
                return 1;
            }

            return total - error;
        }
    }
}
