using System;
using System.Globalization;
using System.Windows.Data;
using MassDeploymentTool.Properties;

namespace MassDeploymentTool.Views.Converter
{
    /// <summary>
    /// Shows the text a resource key names (a backup item's message_id); an unknown key as it is.
    /// </summary>
    public class ResourceKeyToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value as string;
            return key == null ? null : Resources.ResourceManager.GetString(key, Resources.Culture) ?? key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
