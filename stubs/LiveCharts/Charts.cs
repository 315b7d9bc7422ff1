// Stand-in for LiveCharts / LiveCharts.Wpf (not served): chart values, a series collection and a
// stacked-row series that holds its title, values and colours; drawing is left to the view.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Definitions.Series;

namespace LiveCharts
{
    /// <summary>The values one series plots, in order.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues() { }

        public ChartValues(IEnumerable<T> values) : base(values) { }
    }

    /// <summary>The series one chart shows.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}

namespace LiveCharts.Definitions.Series
{
    /// <summary>What a chart knows of each of its series.</summary>
    public interface ISeriesView
    {
        string Title { get; set; }
        IList<int> Values { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>The colours a chart gives its series, the nth colour to the nth series.</summary>
    public class ColorsCollection : List<Color>
    {
    }

    /// <summary>What a legend shows of a series.</summary>
    public class SeriesViewModel
    {
        public string Title { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    /// <summary>A series drawn as horizontal bars stacked on one another.</summary>
    public class StackedRowSeries : FrameworkElement, ISeriesView
    {
        public string Title { get; set; }
        public IList<int> Values { get; set; }
        public double MaxRowHeight { get; set; } = double.PositiveInfinity;
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }
}
