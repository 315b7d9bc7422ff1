/*
 * Models one legend entry of the device status chart. Title and colour are read live from the
 * LiveCharts series view model. Device count, icon path and status are copied only when the series
 * view is a StackedRowSeriesEx. IsVisible reads and writes the Visibility of the series element
 * itself, so hiding a legend entry collapses the plotted series.
 */
using System.Reactive;
using System.Windows.Media;
using LiveCharts.Definitions.Series;
using LiveCharts.Wpf;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Bralenix.ViewModels.Dashboard.CustomChartLegend
{
    /// <summary>
    /// カスタムチャート用の凡例クラス
    /// </summary>
    public class DeviceStatusChartLegendViewModel
    {
        // ビジュアル要素
        public SeriesViewModel SeriesViewModel { get; }
        public string Title => this.SeriesViewModel.Title;
        /// <summary>
        /// Falls back to Stroke when the series has no Fill, so series drawn only with a stroke
        /// still get a colour.
        /// </summary>
        public Brush Fill => this.SeriesViewModel.Fill ?? this.SeriesViewModel.Stroke;

        public DashboardDeviceStatus Status { get; }
        public string DeviceCount { get; } = string.Empty;
        public string IconPath { get; } = string.Empty;
        public ISeriesView View { get; }

        public bool IsVisible
        {
            // View must be a UIElement or the cast throws; both Hidden and Collapsed read as not
            // visible.
            get => ((System.Windows.UIElement)this.View).Visibility == System.Windows.Visibility.Visible;
            set
            {
                // False maps to Collapsed rather than Hidden, so the series gives up its layout
                // space.
                if (this.IsVisible != value)
                {
                    ((System.Windows.UIElement)this.View).Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
        }

        public DeviceStatusChartLegendViewModel(SeriesViewModel svm, ISeriesView view)
        {
            this.SeriesViewModel = svm;
            View = view;
            // For any other view type, DeviceCount and IconPath stay empty strings and Status
            // keeps its default value.
            if (view is StackedRowSeriesEx data)
            {
                this.DeviceCount = data.DeviceCount;
                this.IconPath = data.IconPath;
                this.Status = data.Status;
            }
        }
    }
}
