/*
 * Chooses the status label style for a result row that may be ignored. A true values[3] forces the
 * attention style. A true values[1] or a false values[2] returns null, so no style is applied.
 * Otherwise the CallbackResult in values[0] is mapped to a style from the shared StatusLabelStyle
 * dictionary, much like ResultStatusTemplateConverter, except that DeviceShutdown is not listed
 * here.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Umbrella.Common.Data.Result;

    using static Umbrella.Common.Data.Result.CallbackResult;

    public class IgnoreResultStatusTemplateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Created once for the type and shared by every instance. Each lookup uses as Style, so a
        /// key that is not a style gives null.
        /// </summary>
        private static readonly ResourceDictionary Dictionary = new ResourceDictionary
                                                                    {
                                                                        Source = new Uri(
                                                                            "/UIModules;component/Common/Styles/StatusLabelStyle.xaml",
                                                                            UriKind.RelativeOrAbsolute)
                                                                    };

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The order of checks matters: values[3] is tested before the ignore flags, so a row
            // that is both ignored and flagged still gets the attention style.
            if ((bool?)values[3] == true)
            {
                return Dictionary["TaskAttentionStatusLabelStyle"] as Style;
            }

            if ((bool?)values[1] == true ||
                (bool?)values[2] == false)
            {
                return null;
            }

            var _v = (CallbackResult?)values[0];
            // Results that IsAttention accepts take the attention style before the switch is
            // reached. A null result skips this test.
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
                    return Dictionary["TaskCompleteStatusLabelStyle"] as Style;

                case DeviceNotSupported:
                case UwfNotSupported:
                    return Dictionary["DeviceNotSupportedStatusLabelStyle"] as Style;

                case Working:
                    return Dictionary["TaskWorkingStatusLabelStyle"] as Style;

                // Covers a null result and any result not listed above that IsAttention did not
                // accept.
                default:
                    return Dictionary["TaskErrorStatusLabelStyle"] as Style;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
