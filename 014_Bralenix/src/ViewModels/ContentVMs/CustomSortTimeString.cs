using System;
using System.ComponentModel;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// A time shown in the user's date format that sorts by the time itself, not by its text.
    /// </summary>
    public class CustomSortTimeString : IComparable, IComparable<CustomSortTimeString>, INotifyPropertyChanged, IDisposable
    {
        public CustomSortTimeString(DateTimeOffset time, string dateFormat = null)
        {
            Time = time;
            DateFormat = dateFormat;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTimeOffset Time { get; }

        public string DateFormat { get; private set; }

        /// <summary>The time in the date format; the default time shows as empty.</summary>
        public string Text => Time == default ? string.Empty : DeviceDataUtil.ConvertDateFormat(Time, DateFormat);

        /// <summary>Shows the time in another date format.</summary>
        public void UpdateDateTimeFormat(string dateFormat)
        {
            DateFormat = dateFormat;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }

        public int CompareTo(CustomSortTimeString other) => other == null ? 1 : Time.CompareTo(other.Time);

        public int CompareTo(object obj) => CompareTo(obj as CustomSortTimeString);

        public override string ToString() => Text;

        public void Dispose()
        {
            PropertyChanged = null;
        }
    }
}
