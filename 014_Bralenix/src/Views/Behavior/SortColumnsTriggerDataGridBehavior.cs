/*
 * Applies column settings to a DataGrid each time a bound flag changes value. Every column but the
 * first is collapsed, and then each setting, in ascending Position order, moves its matched column
 * to that display index and shows or hides it. The flag's value is ignored, so toggling it either
 * way re-runs the layout, and columns that no setting matches stay collapsed.
 */
using Umbrella.Common.Util;
using Bralenix.ViewModels;
using Microsoft.Xaml.Behaviors;
using Reactive.Bindings;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.Behavior
{
    public class SortColumnsTriggerDataGridBehavior : Behavior<DataGrid>
    {
        public static readonly DependencyProperty SortColumnsTriggerProperty =
            DependencyProperty.Register(
                nameof(SortColumnsTrigger),
                typeof(bool),
                typeof(SortColumnsTriggerDataGridBehavior),
                new PropertyMetadata(false, OnSortColumnsTriggerChanged));       

        public bool SortColumnsTrigger
        {
            get => (bool)GetValue(SortColumnsTriggerProperty);
            set => SetValue(SortColumnsTriggerProperty, value);
        }


        /// <summary>
        /// Dependency property callbacks are static, so this one forwards the change to the
        /// behavior instance it was raised on.
        /// </summary>
        private static void OnSortColumnsTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SortColumnsTriggerDataGridBehavior behavior)
            {
                behavior.OnSortColumnsTriggerChanged();
            }
        }

        private void OnSortColumnsTriggerChanged()
        {
            DataGrid dg = AssociatedObject;
            if (ColumnSettings is null)
                return;

            // The first column is skipped here, so it keeps its position and visibility unless a
            // setting matches it.
            dg.Columns.Skip(1).ForEach(col =>col.Visibility = Visibility.Collapsed);

            foreach (var setting in ColumnSettings.OrderBy(x => x.Position.Value))
            {
                // Matches the first column whose SortMemberPath contains the key as a substring; a
                // key with no match is skipped.
                var column = dg.Columns.FirstOrDefault(col => col.SortMemberPath.Contains(setting.Key));
                if (column is null)
                    continue;
                // Example: settings with Key "Ip" at Position 1 hidden and Key "Name" at Position
                // 2 visible are applied Ip first, putting that column at index 1 collapsed and the
                // Name column at index 2 shown.
                column.DisplayIndex = setting.Position.Value;
                column.Visibility = setting.IsVisible.Value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ColumnSettings is read only when the trigger changes, so assigning new settings alone
        /// does not re-lay out the grid.
        /// </summary>
        public static readonly DependencyProperty ColumnSettingsProperty =
            DependencyProperty.Register(
                nameof(ColumnSettings),
                typeof(ReactiveCollection<ColumnSetting>),
                typeof(SortColumnsTriggerDataGridBehavior),
                new PropertyMetadata(default(ReactiveCollection<ColumnSetting>), OnColumnSettingsChanged));       
        
        public ReactiveCollection<ColumnSetting> ColumnSettings
        {
            get => (ReactiveCollection<ColumnSetting>)GetValue(ColumnSettingsProperty);
            set => SetValue(ColumnSettingsProperty, value);
        }
        
        private static void OnColumnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {            
        }
    }
}
