/*
 * Builds a day-by-day count of newly discovered devices for a chart, with one value and one label
 * per day up to the given end day. It also sets up a window of DisplayCount days that a slider
 * moves over them. The constructor fills the values and labels, then sets the slider range and the
 * starting window. After that, each MinValue change goes through the subscription and moves
 * MaxValue, so the window stays DisplayCount wide but never runs past the last day.
 * DisposeIObservable tears the subscription down and disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using Livet;
using Reactive.Bindings;
using System.Windows;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.Dashboard
{
    /// <summary>
    /// ViewModel for drawing discover chart.
    /// </summary>
    public class DiscoverInfo : ViewModel
    {
        /// <summary>
        /// Number of Days displayed at once
        /// </summary>
        public const int DisplayCount = 14;

        public ReactiveProperty<ChartValues<int>> DeviceInfo { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveCollection<string> PeriodInfo { get; } = new ReactiveCollection<string>();

        public ReactiveProperty<double> MinValue { set; get; } = new ReactiveProperty<double>();

        public ReactiveProperty<double> MaxValue { get; } = new ReactiveProperty<double>();

        public ReactiveProperty<double> SliderMaxValue { get; } = new ReactiveProperty<double>();

        public ReactiveProperty<Visibility> SliderVisibility { get; } = new ReactiveProperty<Visibility>();

        private IDisposable MinValueSubscribe { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="devices">Device information list.</param>
        /// <param name="period">Number of days to shows.</param>
        /// <param name="end">End day.</param>
        public DiscoverInfo(IEnumerable<DeviceDataVm> devices, int period, DateTimeOffset end)
        {
            // Skip(1) ignores the value replayed on subscribe, and fractional slider positions are
            // rounded up: MinValue 3.2 with 20 days gives min(4 + 14, 20) = 18.
            MinValueSubscribe = MinValue
                .Skip(1)
                .Select(Math.Ceiling)
                .Subscribe(x =>
                {
                    var count = x + DisplayCount;
                    MaxValue.Value = count > PeriodInfo.Count ? PeriodInfo.Count : count;
                });

            // Days run oldest first, so for period 3 the offsets are 2, 1, 0 and the last point is
            // end. A device counts on a day when its InitialDiscoveryDate date equals that day's
            // date. Labels use the "M" month-day pattern.
            Enumerable.Range(0, period)
                .Reverse()
                .Select(x => (end.AddDays(-x).ToString("M"),
                    devices.Count(dev => dev.InitialDiscoveryDate.Date == end.AddDays(-x).Date)))
                .ForEach(x =>
                {
                    DeviceInfo.Value.Add(x.Item2);
                    PeriodInfo.Add(x.Item1);
                });

            // With 20 days the slider runs from 0 to 6 and starts at 6, showing days 6 to 20. With
            // 14 days or fewer it stays at 0, is collapsed, and the whole range shows.
            var sliderMaxPoint = PeriodInfo.Count - DisplayCount;
            SliderMaxValue.Value = sliderMaxPoint < 0 ? 0 : sliderMaxPoint;

            SliderVisibility.Value = PeriodInfo.Count > DisplayCount ? Visibility.Visible : Visibility.Collapsed;

            // Set before MinValue so the window still spans every day when MinValue stays at its
            // initial 0 and no change fires.
            MaxValue.Value = PeriodInfo.Count;

            if (PeriodInfo.Count > DisplayCount)
            {
                MinValue.Value = PeriodInfo.Count - DisplayCount;
            }
            else
            {
                MinValue.Value = 0;
            }
        }

        public void DisposeIObservable()
        {
            // Stops the MinValue subscription and clears the property before disposing; MinValue
            // is null afterwards, so the instance must not be used again.
            MinValueSubscribe?.Dispose();
            MinValue = null;
            Dispose();
        }
    }
}
