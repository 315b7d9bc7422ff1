/*
 * Tells a TreeViewItem whether it is the last child of the items control that owns it, giving a
 * boolean for bindings; converting back always gives false.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bralenix.Views.Converter
{

    #region TreeViewLineConverter

    /// <summary>
    /// TreeView Line Converter
    /// </summary>
    public class TreeViewLineConverter : IValueConverter
    {
        /// <summary>
        /// Convert Method
        /// </summary>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture
        )
        {
            var item = (TreeViewItem)value;
            var itemsControl =
                ItemsControl.ItemsControlFromItemContainer(item);
            // Compares the item's zero-based container index with the item count: with three
            // children, only index 2 equals 3 - 1 and gives true, while indexes 0 and 1 give
            // false.
            return itemsControl.ItemContainerGenerator.
            IndexFromContainer(item) == itemsControl.Items.Count - 1;
        }

        /// <summary>
        /// Convert Back Method
        /// </summary>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture
        )
        {
            // The binding is one-way in practice: any value written back turns into false.
            return false;
        }
    }
    #endregion TreeViewLineConverter
}
