// Stand-in for Xceed.Wpf.Toolkit's TimePicker (the package is not served): a text box holding a
// time in FormatString's form, with Value parsed from the text and the hooks subclasses override.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        LongDate,
        LongTime,
        MonthDay,
        RFC1123,
        ShortDate,
        ShortTime,
        SortableDateTime,
        UniversalSortableDateTime,
        YearMonth,
        Custom
    }

    public class TimePicker : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TimePicker),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TimePicker)d).OnTextChanged((string)e.OldValue, (string)e.NewValue)));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TimePicker)d).OnValueChanged((DateTime?)e.NewValue)));

        private bool syncing;

        public TimePicker()
        {
            // Only a text box: no spinner buttons or drop-down list of times, which the toolkit's
            // TimePicker has.
            TextBox = new TextBox();
            TextBox.TextChanged += (s, e) => Text = TextBox.Text;
            Template = null;
            AddVisualChild(TextBox);
            AddLogicalChild(TextBox);
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public DateTime? Value { get => (DateTime?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public string FormatString { get; set; }

        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        public DateTimeFormat Format { get; set; } = DateTimeFormat.ShortTime;

        protected TextBox TextBox { get; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => TextBox;

        protected override Size MeasureOverride(Size constraint)
        {
            TextBox.Measure(constraint);
            return TextBox.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            TextBox.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected virtual void OnTextChanged(string previousValue, string currentValue)
        {
            if (syncing) return;
            syncing = true;
            if (TextBox.Text != currentValue) TextBox.Text = currentValue;
            Value = DateTime.TryParseExact(currentValue, Pattern, CultureInfo, DateTimeStyles.None, out var time) ? time : (DateTime?)null;
            syncing = false;
        }

        /// <summary>Selects the part of the text (hours or minutes) that starts after the given index.</summary>
        protected void PerformKeyboardSelection(int nextSelectionStart)
        {
            var text = TextBox.Text ?? string.Empty;
            var start = Math.Min(Math.Max(nextSelectionStart + 1, 0), text.Length);
            var end = text.IndexOf(':', start);
            TextBox.Select(start, (end < 0 ? text.Length : end) - start);
        }

        /// <summary>
        /// Every Format but Custom uses the short time pattern here; the toolkit uses the pattern
        /// of the chosen Format, such as the long time pattern for LongTime.
        /// </summary>
        private string Pattern => Format == DateTimeFormat.Custom ? FormatString : CultureInfo.DateTimeFormat.ShortTimePattern;

        private void OnValueChanged(DateTime? value)
        {
            if (syncing) return;
            syncing = true;
            Text = value?.ToString(Pattern, CultureInfo) ?? string.Empty;
            TextBox.Text = Text;
            syncing = false;
        }
    }
}
