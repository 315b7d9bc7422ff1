/*
 * Decides visibility of a setting file's watermark text. It returns true only when the bound flag
 * is true and the parameter's item is not among the items set to be sent as empty strings.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Views.Converter
{
    internal class SettingFileWatermarkTextVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool and the parameter an ItemOfSettingFileType, or the casts
            // throw.
            bool flg = (bool)value;
            ItemOfSettingFileType itemType = (ItemOfSettingFileType)parameter;

            if (!flg)
            {
                return false;
            }

            // A null anywhere in the chain counts as "not listed", leaving the watermark visible.
            if(MassDeploymentTool.Models.ApplicationService.Instance?.OptionalSettings?.SendingEmptyStringToDeviceSettings?.GetSendEmptyStringItems()?.Contains(itemType) ?? false)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotImplementedException();
        }
    }
}
