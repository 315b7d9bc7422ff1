using UmbrellaUIModules.Views.Helper;
using System.Windows;
using System.Windows.Controls;
using UmbrellaUIModules.ViewModels;

namespace MassDeploymentTool.Views
{
    public partial class ApplicationSettingsWindow : Window
    {
        public ApplicationSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the window handle exists, and the base handler is called first.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// The address list hands its ListView to its view model, which reads the selected items.
        /// </summary>
        private void SettingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as CollectionControlListViewVM)?.ListViewSelectionChangedCommand.Execute(sender);
        }
    }
}
