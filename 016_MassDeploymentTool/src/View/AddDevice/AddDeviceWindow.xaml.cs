/*
 * Dialog code-behind that lists found devices in a DataGrid and keeps each row's IsSelected flag
 * in step with the grid's selection. Window Loaded and Closing events go to the view model's
 * commands. Sorting of the IP address column is replaced by a custom comparer. The select-all
 * checkbox and grid selection changes both write IsSelected, and the selection handler only
 * touches items that the view model's ViewList currently shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MassDeploymentTool.ViewModels.AddDevice;
using MassDeploymentTool.Properties;
using UmbrellaUIModules.Views.Helper;
using System.ComponentModel;

namespace MassDeploymentTool.View.AddDevice
{
    public partial class AddDeviceWindow : Window {
		public AddDeviceWindow() {
            InitializeComponent();
            // The null-conditional makes both hooks do nothing when DataContext is not an
            // AddDeviceWindowViewModel.
            Loaded += (sender, e) => (DataContext as AddDeviceWindowViewModel)?.ViewLoadedCommand.Execute();
            Closing += (sender, e) => (DataContext as AddDeviceWindowViewModel)?.ViewClosingCommand.Execute();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Only the column whose header text equals the IP address resource string is sorted
            // here; every other column falls through to the grid's default sort.
            if (e.Column.Header.ToString() != Properties.Resources.MAIN_PROFILE_LIST_HEADER_IPADDRESS) { return; }
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(((DataGrid)sender).ItemsSource);
            // Marking the event handled stops the grid from applying its own sort on top of
            // CustomSort.
            e.Handled = true;
            // A null or descending state flips to ascending, so the first click sorts ascending
            // and later clicks alternate.
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            e.Column.SortDirection = direction;
            collectionView.CustomSort = new FoundDeviceDispObjIPAddressComparer(direction);
        }

        private void IsAllCheck_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as AddDeviceWindowViewModel;
            if (viewModel == null) { return; }

            // An indeterminate checkbox state (null) counts as unchecked through
            // GetValueOrDefault.
            if (((CheckBox)sender).IsChecked.GetValueOrDefault())
            {
                this.AddDeviceListDataGrid.SelectAll();
                // ToList takes a snapshot of ViewList before each item's IsSelected is written.
                viewModel.FoundDeviceCollectionView.ViewList.ToList().ForEach(f => f.IsSelected.Value = true);
            }
            else
            {
                this.AddDeviceListDataGrid.UnselectAll();
                viewModel.FoundDeviceCollectionView.ViewList.ToList().ForEach(f => f.IsSelected.Value = false);
            }
        }

        private void AddDeviceListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = this.DataContext as AddDeviceWindowViewModel;
            if (viewModel == null) { return; }

            //SelectionChangedEventHandler の e.AddedItems/e.RemovedItems には、認識済みリストに現れない要素も現れる可能性があるので、<br/>
            //認識済みリストに現れる要素だけ、IsSelected に反映させるようにしています
            var displayedList = viewModel.FoundDeviceCollectionView.ViewList;
            // Removed items are cleared before added ones are set, so an item present in both
            // lists ends up selected.
            foreach(var removedItem in e.RemovedItems.Cast<FoundDeviceDispObj>().Where(f => displayedList.Contains(f))) 
            {
                removedItem.IsSelected.Value = false;
            }
            foreach(var addedItem in e.AddedItems.Cast<FoundDeviceDispObj>().Where(f => displayedList.Contains(f))) 
            {
                addedItem.IsSelected.Value = true;
            }
        }
    }

    // IPアドレスで比較するコンパレイター
    public class FoundDeviceDispObjIPAddressComparer : IComparer
    {
        private ListSortDirection Direction { get; }
        public FoundDeviceDispObjIPAddressComparer(ListSortDirection direction)
        {
            this.Direction = direction;
        }

        /// <summary>
        /// Both items are reduced to the helper's sort string and compared with culture-aware
        /// ordering. For descending order the sign is flipped, so a negative result becomes
        /// positive and the order reverses.
        /// </summary>
        public int Compare(object x, object y)
        {
            var X = x as FoundDeviceDispObj;
            var Y = y as FoundDeviceDispObj;
            int result = string.Compare(FoundDeviceDispObjHelper.GetIPAddressOrUSBForSorting(X),
                                        FoundDeviceDispObjHelper.GetIPAddressOrUSBForSorting(Y),
                                        StringComparison.CurrentCulture);
            return Direction == ListSortDirection.Descending ? -result : result;
        }
    }
}
