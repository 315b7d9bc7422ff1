/*
 * Starts a move drag from a DataGrid when the left button goes down on a row whose item is among
 * the selected devices. The bound collection is filtered to items whose IsSelected.Value is true,
 * and the rows are scanned to find the one under the mouse. The selected list is then packed under
 * the Serializable data format, which the group drop target reads back.
 */
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using Microsoft.Xaml.Behaviors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bralenix.Views.Behavior
{
    public class DeviceDragBehavior: Microsoft.Xaml.Behaviors.Behavior<DataGrid>
    {
        public static readonly DependencyProperty SourceDevicesProperty =
          DependencyProperty.Register("SourceDevices", typeof(IEnumerable<DeviceDataVm>), typeof(DeviceDragBehavior));

        /// <summary>
        /// Each read builds a new list of only the selected items, and with nothing bound it
        /// returns an empty list rather than null.
        /// </summary>
        public List<DeviceDataVm> SourceDevices
        {
            get
            {
                if (GetValue(SourceDevicesProperty) is IEnumerable<DeviceDataVm> devices)
                {
                    return devices.Where(n => n.IsSelected.Value).ToList();
                }

                return new List<DeviceDataVm>();
            }

            set => SetValue(SourceDevicesProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
        }
        
        private bool SelectedDevicesCanDrag()
        {
            if (GetValue(SourceDevicesProperty) is IEnumerable<DeviceDataVm> devices)
            {
                // Rows with no generated container come back null and are skipped, and the first
                // row found under the mouse decides the result.
                for (int count = devices.Count(), i = 0; i < count; i++)
                {
                    DataGridRow row = (DataGridRow)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row is not null)
                    {
                        if (row.IsMouseOver)
                            return SourceDevices.Contains(row.Item as DeviceDataVm);
                    }
                }
            }

            return false;
        }

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SourceDevices.Count > 0 && SelectedDevicesCanDrag())
            {
                DataObject data = new(DataFormats.Serializable, SourceDevices);
                // DoDragDrop blocks until the drop completes or is cancelled.
                DragDrop.DoDragDrop(AssociatedObject, data, DragDropEffects.Move);
            }
        }
    }
}
