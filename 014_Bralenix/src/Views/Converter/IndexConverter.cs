/*
 * Produces a one-based row number for a list item container by asking its owning ListBox where
 * that container sits, so the numbering follows the on-screen order rather than the data item's
 * position in its source collection.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bralenix.Views.Converter
{
    /// <summary>
    ///ListView で 連番を表示する ための Converter
    /// </summary>
    [ValueConversion(typeof(Int32), typeof(ListBoxItem))]
    public class IndexConverter : IValueConverter
    {
        /// <summary>
        /// 連番での補足は任意のComboItemの順序(IndexOf)を返すのではなく、
        ///ListViewでの順番(１，２，．．．)を返すことに注意！！
        /// </summary>
        public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
        {
            var item = (ListBoxItem)value;
            var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            // IndexFromContainer is zero-based, so adding one makes the first row read 1, the
            // second 2, and so on.
            return listView.ItemContainerGenerator.IndexFromContainer(item) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
