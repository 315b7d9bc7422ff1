/*
 * Masks a password for display. Any non-empty string becomes the same eight-symbol mask, so the
 * real length is never shown. An empty string, null or a non-string becomes empty text.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class ShowAsPasswordConverter : IValueConverter
    {
        private const string Symbol = "●●●●●●●●";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string str ? str.Length > 0 ? Symbol : "" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
