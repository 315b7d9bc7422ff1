/*
 * Code-behind for a user control whose data-grid mouse-up handler deselects the one selected row
 * when the pointer is not over that row, so a click on empty grid space clears the selection.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// Interaction logic for AutoConfigurationUserControl.xaml
    /// </summary>
    public partial class AutoConfigurationUserControl : UserControl
    {
        public AutoConfigurationUserControl()
        {
            InitializeComponent();
        }

        private void ActionList_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if(dataGrid == null || dataGrid.SelectedItems.Count != 1)
            {
                return;
            }
              
            DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) as DataGridRow;
            // A row with no generated container gives null and stays selected.
            if (row != null && !row.IsMouseOver)
            {
                row.IsSelected = false;
            }
        }
    }
}
