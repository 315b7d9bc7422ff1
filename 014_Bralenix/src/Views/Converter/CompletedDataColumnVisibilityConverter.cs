/*
 * Decides whether a data grid column is visible on a given tab. Convert takes the tab header key
 * as the first value and the column's resource key as the second, then checks the pair against a
 * fixed set of visible combinations. Any pair not in that set is collapsed, including a header
 * that matches no tab.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class CompletedDataColumnVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Column resource keys, compared as text with values[1].
        /// </summary>
        private const string NameColumn = "DataCol_Name";

        private const string TypeColumn = "DataCol_Type";

        private const string TargetColumn = "DataCol_Target";

        private const string DiscoveredColumn = "DataCol_Discovered";

        private const string FinishedColumn = "DataCol_Finished";

        private const string ModifiedColumn = "DataCol_Modified";

        /// <summary>
        /// Tab header keys, compared with values[0].
        /// </summary>
        private const string InstantTasks = "TabItemInstantTasks";

        private const string SendDeviceLog = "TabItemSendDeviceLog";

        private const string SendDeviceStatus = "TabItemSendDeviceStatus";

        private const string DeviceMasterSettings = "TabItemDeviceMasterSettings";

        private const string ManageCertificate = "TabItemManageCertificate";

        private const string SendDeviceList = "TabItemSendDeviceList";

        private const string Autoconfiguration = "TabItemAutoconfiguration";

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var header = (string)values[0];
            // values[0] is cast, so it must already be a string, while values[1] goes through
            // ToString. Any object whose text equals a column key therefore matches.
            var resourceKey = values[1].ToString();

            // Each branch returns Visible only for the columns it lists, and any other column
            // falls through to the final Collapsed. For example, "TabItemSendDeviceLog" with
            // "DataCol_Target" is visible, but with "DataCol_Type" it collapses.
            if (header == InstantTasks)
            {
                switch (resourceKey)
                {
                    case TypeColumn:
                    case TargetColumn:
                    case FinishedColumn:
                        return Visibility.Visible;
                }
            }
            else if (header == SendDeviceLog)
            {
                switch (resourceKey)
                {
                    case NameColumn:
                    case TargetColumn:
                        return Visibility.Visible;
                }
            }
            else if (header == DeviceMasterSettings || header == ManageCertificate)
            {
                switch (resourceKey)
                {
                    case NameColumn:
                    case TargetColumn:
                    case ModifiedColumn:
                        return Visibility.Visible;
                }
            }
            else if (header == SendDeviceList || header == SendDeviceStatus)
            {
                switch (resourceKey)
                {
                    case NameColumn:
                        return Visibility.Visible;
                }
            }
            else if (header == Autoconfiguration)
            {
                switch (resourceKey)
                {
                    case NameColumn:
                    case DiscoveredColumn:
                        return Visibility.Visible;
                }
            }

            // Reached by an unknown header and by any column its tab does not list. For example,
            // "DataCol_Modified" on the instant tasks tab collapses.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
