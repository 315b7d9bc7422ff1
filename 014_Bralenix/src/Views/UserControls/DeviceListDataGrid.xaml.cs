using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bralenix.Services;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// DeviceListDataGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceListDataGrid
    {
        public DeviceListDataGrid()
        {
            InitializeComponent();
        }

        private void CheckAll_Clicked(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set for the duration because selecting or clearing every row can
            // take a while on long device lists.
            Mouse.OverrideCursor = Cursors.Wait;
            if( ((CheckBox)sender).IsChecked == true )
            {
                DeviceList.SelectAll();
            }
            else
            {
                DeviceList.UnselectAll();
            }
            // This restores the arrow cursor. The reset is not in a finally block, so an exception
            // in either branch would leave the wait cursor showing.
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// SelectedItems変更通知
        /// </summary>
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This mirrors the grid's selection into each row's IsSelected, so selection state
            // lives on the view models. It assumes every row item is a DeviceDataVm, and the cast
            // throws otherwise.
            foreach(var v in e.RemovedItems.Cast<DeviceDataVm>())
            {
                v.IsSelected.Value = false;
            }

            foreach(var v in e.AddedItems.Cast<DeviceDataVm>())
            {
                v.IsSelected.Value = true;
            }
        }

        /// <summary>
        /// The column settings are applied once the grid has its columns: the behavior applies them
        /// on each change of the trigger.
        /// </summary>
        private void DeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainWindowViewModel vm)
            {
                vm.SortColumnsTrigger.Value = !vm.SortColumnsTrigger.Value;
            }
        }

        /// <summary>
        /// The details item of the menu opens the selected device's details; the transferred-file
        /// item opens the files the selected device holds.
        /// </summary>
        private void DeviceDetails_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceList.SelectedItem is DeviceDataVm device)
            {
                new MainWindowService().ShowDeviceDetailsWindow(device);
            }
        }

        private void TransferredFiles_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceList.SelectedItem is DeviceDataVm device)
            {
                new MainWindowService().ShowDeviceTransferredFileWindow(new DeviceTransferredFileVm(device.DeviceDataCopy));
            }
        }

        private void WrapPanelBottom_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // GridStatus sits beside GridWarning only while the remaining width still fits the
            // icons; otherwise it takes the full width, so the wrap panel moves it to its own
            // line.
            GridStatus.Width = (WrapPanelBottom.ActualWidth - GridWarning.ActualWidth) > StackPanelIcon.ActualWidth ? WrapPanelBottom.ActualWidth - GridWarning.ActualWidth : WrapPanelBottom.ActualWidth;
        }
    }
}
