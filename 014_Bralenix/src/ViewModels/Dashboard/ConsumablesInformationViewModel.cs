/*
 * Summarises consumable alerts for the dashboard. From a device list it keeps the devices whose
 * low or end status text is non-empty, counts how many of them flag each of the four ink or toner
 * colours, and builds a combined label and a total for other consumables. UpdateData runs from the
 * constructor and can be called again to refresh; it recomputes every bound property from the
 * filtered list and keeps that list in a field for the detail command.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Resources;
using System.Windows;

namespace Bralenix.ViewModels.Dashboard
{
    public class ConsumablesInformationViewModel : ViewModel
    {
        /// <summary>
        /// Holds the filtered list from the latest UpdateData call; the detail command reads it
        /// when it runs, so it reflects the most recent refresh, not the list given at
        /// construction.
        /// </summary>
        private List<DeviceDataVm> _lowOrEndStatusList;

        public ReactiveProperty<int> CyanCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> MagentaCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> YellowCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> BlackCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<string> OtherConsumables { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<int> OtherConsumablesNumber { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<bool> IsHaveDeviceList { get; } = new ReactiveProperty<bool>();

        public ReactiveCommand DetailCommand { get; } = new ReactiveCommand();

        public ConsumablesInformationViewModel(List<DeviceDataVm> deviceVmList)
        {
            UpdateData(deviceVmList);
            DetailCommand.Subscribe(_ => { ShowConsumableDetail(_lowOrEndStatusList); });
        }

        public void UpdateData(List<DeviceDataVm> deviceVmList)
        {
            _lowOrEndStatusList = deviceVmList.Where(t => !string.IsNullOrEmpty(t.LowStatusConsumables.Value.StatusText) ||
                                                          !string.IsNullOrEmpty(t.EndStatusConsumables.Value
                                                              .StatusText))
                .ToList();
            IsHaveDeviceList.Value = _lowOrEndStatusList.Count > 0;
            CyanCount.Value = GetColorsCount(_lowOrEndStatusList, StatusType.InkTonerCStatus);
            MagentaCount.Value = GetColorsCount(_lowOrEndStatusList, StatusType.InkTonerMStatus);
            YellowCount.Value = GetColorsCount(_lowOrEndStatusList, StatusType.InkTonerYStatus);
            BlackCount.Value = GetColorsCount(_lowOrEndStatusList, StatusType.InkTonerBkStatus);
            var (otherConsumables, otherConsumablesNumber) = GetOtherConsumableInfo(_lowOrEndStatusList);
            OtherConsumables.Value = otherConsumables;
            OtherConsumablesNumber.Value = otherConsumablesNumber;
        }

        /// <summary>
        /// Returns the label text and the total number of other-consumable entries. The total adds
        /// the full length of each device's low and end lists, so an entry present in both counts
        /// twice. The text merges the two lists of each device with Union and then removes
        /// duplicates across devices with Distinct. Example: a device with A in its low list and A
        /// and B in its end list gives a count of 3 but names A and B once each.
        /// </summary>
        public (string, int) GetOtherConsumableInfo(List<DeviceDataVm> lowOrEndStatusList)
        {
            var count = 0;
            var otherConType = new List<(StatusType, string)>();
            lowOrEndStatusList.ForEach(t =>
            {
                count += t.LowStatusConsumables.Value.OthersConsumablesList.Count +
                         t.EndStatusConsumables.Value.OthersConsumablesList.Count;
                var others = t.LowStatusConsumables.Value.OthersConsumablesList.Union(t.EndStatusConsumables.Value
                    .OthersConsumablesList);
                otherConType.AddRange(others);
            });
            // Only StatusType values 9 through 12 are named one by one, in enum order and joined
            // with " / ". Any value of 13 or above adds a single Pfkit resource text at the end,
            // and any value from 4 to 8 adds a single Drum resource text at the front. The result
            // therefore reads Drum / named items / Pfkit. Values below 4 add no text but are still
            // counted.
            var otherText = otherConType.Distinct().OrderBy(t => (int) t.Item1)
                .Where(t => (int) t.Item1 > 8 && (int) t.Item1 < 13)
                .Select(x => x.Item2);
            
            var otherInfo = string.Join(" / ", otherText);
            if (otherConType.Any(t => (int) t.Item1 >= 13))
            {
                otherInfo = string.IsNullOrEmpty(otherInfo) ? Resources.OtherConsumables_Status_Pfkit :
                    otherInfo + " / " + Resources.OtherConsumables_Status_Pfkit;
            }

            if (otherConType.Any(t => (int) t.Item1 >= 4 && (int) t.Item1 <= 8))
            {
                otherInfo = string.IsNullOrEmpty(otherInfo) ? Resources.OtherConsumables_Status_Drum :
                    Resources.OtherConsumables_Status_Drum + " / " + otherInfo;
            }

            return (otherInfo, count);
        }

        /// <summary>
        /// Counts devices, not alerts: a device that lists the colour in both its low and end lists
        /// is counted once.
        /// </summary>
        public int GetColorsCount(List<DeviceDataVm> deviceList, StatusType color)
        {
            return deviceList.Count(t => t.LowStatusConsumables.Value.ColorList.Contains(color) ||
                                         t.EndStatusConsumables.Value.ColorList.Contains(color));
        }

        public void ShowConsumableDetail(List<DeviceDataVm> deviceVmList)
        {
            var service = new DashboardService();
            service.ShowConsumableDetail(deviceVmList);
        }
    }
}
