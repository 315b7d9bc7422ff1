using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;

namespace Bralenix.Views
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class ColumnGroupSettingsWindow : Window
    {
        public ColumnGroupSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>The view model's SelectedItems mirror the shown columns the user selects (as in ColumnSettingsWindow).</summary>
        private void ColumnListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataContext = (ColumnSettingsWindowViewModel)DataContext;
            dataContext.SelectedItems.Clear();
            ((ListView)sender).SelectedItems.OfType<ColumnSetting>().ToList().ForEach(dataContext.SelectedItems.Add);
        }
    }
}
