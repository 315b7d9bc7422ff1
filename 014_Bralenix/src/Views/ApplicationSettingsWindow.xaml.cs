using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class ApplicationSettingsWindow : Window
    {
        public ApplicationSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>A discovery list's view model reads the list view's selected items.</summary>
        private void SettingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as UmbrellaUIModules.ViewModels.CollectionControlListViewVM)?.ListViewSelectionChangedCommand.Execute(sender);
        }
    }
}
