/*
 * Turns a bound value into a localized "configured" or "not configured" label; only a boolean true
 * gives the configured text, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Bralenix.Properties;

namespace Bralenix.Views.Converter
{
    /// <summary>
    /// ブール値の表記を"設定済み" or "未設定"に変換
    /// </summary>
    public class BoolToString_IsSet : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a boolean, including null, falls through to the not-configured
            // text, just as false does.
            if (value is bool)
            {
                if (!(bool)value)
                {
                    return Resources.Common_Text_NotConfigured;
                }
                return Resources.Common_Text_Configured;
            }
            return Resources.Common_Text_NotConfigured;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
