/*
 * Picks the status text for a device result row. If values[2] is false, the plain message in
 * values[3] is shown. Otherwise a true values[1] gives the localized ignored text, and any other
 * case asks AutoconfigurationDetailViewModel.GetStatusString using the result in values[0] and the
 * overwrite flag in values[4].
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Bralenix.Properties;
    using Bralenix.ViewModels;

    using Umbrella.Common.Data.Result;

    public class IgnoreResultStatusMessageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null values[2] does not compare equal to false, so it goes on to the status
            // branch.
            if ((bool?)values[2] == false)
            {
                return (string)values[3];
            }

            var result = (CallbackResult)values[0];
            var isOverwrited = (bool)values[4];

            return (bool?)values[1] == true ? Resources.Common_DeviceResult_Info_Ignored : AutoconfigurationDetailViewModel.GetStatusString(result, isOverwrited);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
