/*
 * Maps a device's DeviceStatus to the label style used to show it. The styles are read from the
 * shared StatusLabelStyle dictionary, which is loaded once for the type.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Bralenix.ViewModels.ContentVMs;

    public class StatusTemplateConverter : IValueConverter
    {
        private static readonly ResourceDictionary Dictionary = new ResourceDictionary
                                                                    {
                                                                        Source = new Uri(
                                                                            "/UIModules;component/Common/Styles/StatusLabelStyle.xaml",
                                                                            UriKind.RelativeOrAbsolute)
                                                                    };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable cast lets null through. A null, or a status with no case below, falls
            // to the error style at the end.
            var status = (DeviceStatus?)value;
            if (status != null)
            {
                switch (status)
                {
                    case DeviceStatus.Ready:
                        return Dictionary["DeviceReadyStatusLabelStyle"] as Style;

                    case DeviceStatus.ConnectionError:
                        return Dictionary["DeviceConnectionErrorStatusLabelStyle"] as Style;

                    case DeviceStatus.UnConfigured:
                        return Dictionary["DeviceUnConfiguredStatusLabelStyle"] as Style;

                    case DeviceStatus.Warning:
                        return Dictionary["DeviceAttentionStatusLabelStyle"] as Style;
                }
            }

            // Shared fallback: null and every DeviceStatus other than the four listed get this
            // style, so a new status needs its own case to be shown differently.
            return Dictionary["DeviceErrorStatusLabelStyle"] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
