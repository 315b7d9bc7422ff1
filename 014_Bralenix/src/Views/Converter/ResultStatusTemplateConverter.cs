/*
 * Maps one CallbackResult to the label style for a task result, using styles from the shared
 * StatusLabelStyle dictionary. Attention results are checked first. The switch then sorts the rest
 * into waiting, complete, not supported, working and error styles.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Umbrella.Common.Data.Result;

    using static Umbrella.Common.Data.Result.CallbackResult;

    public class ResultStatusTemplateConverter : IValueConverter
    {
        /// <summary>
        /// Built once for the type. A key that does not give a style returns null through as Style.
        /// </summary>
        private static readonly ResourceDictionary Dictionary = new ResourceDictionary { Source = new Uri("/UIModules;component/Common/Styles/StatusLabelStyle.xaml", UriKind.RelativeOrAbsolute) };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes the nullable cast, skips the attention test and ends in the
            // default error style.
            var _v = (CallbackResult?)value;
            if (_v != null && UmbrellaCallbackResult.IsAttention((CallbackResult)_v))
            {
                return Dictionary["TaskAttentionStatusLabelStyle"] as Style;
            }

            switch (_v)
            {
                case Waitting:
                    return Dictionary["TaskWaitingStatusLabelStyle"] as Style;

                case Done:
                case AlreadyApplied:
                case RestartNeed:
                case UwfAlreadyChangedError:
                case UwfRebootRequired:
                // DeviceShutdown counts as complete here, while
                // IgnoreResultStatusTemplateConverter does not list it.
                case DeviceShutdown:
                    return Dictionary["TaskCompleteStatusLabelStyle"] as Style;

                case DeviceNotSupported:
                case UwfNotSupported:
                    return Dictionary["DeviceNotSupportedStatusLabelStyle"] as Style;

                case Working:
                    return Dictionary["TaskWorkingStatusLabelStyle"] as Style;

                default:
                    return Dictionary["TaskErrorStatusLabelStyle"] as Style;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
