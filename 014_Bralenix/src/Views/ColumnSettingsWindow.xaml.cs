/*
 * Code-behind for the column settings window. Once the native window exists, it removes the
 * title-bar icon. On each list view selection change, it rebuilds the view model's SelectedItems
 * from the list's current selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Helper;

namespace Bralenix.Views
{
    /// <summary>
    /// ColumnSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ColumnSettingsWindow
    {
        public ColumnSettingsWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);

            // remove the icon
            IconHelper.RemoveIcon(this);
        }

        private void ColumnListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataContext = (ColumnSettingsWindowViewModel) DataContext;
            var sendObject = (ListView) sender;
            // Clearing first makes SelectedItems mirror the whole current selection instead of
            // accumulating earlier picks, and OfType drops any selected entry that is not a
            // ColumnSetting.
            dataContext.SelectedItems.Clear();
            sendObject.
                SelectedItems.
                OfType<ColumnSetting>().
                ToList().
                ForEach(dataContext.SelectedItems.Add);
        }
    }
}
