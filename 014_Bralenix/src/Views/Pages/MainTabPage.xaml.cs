using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class MainTabPage
    {
        private static MainTabPage _mainTabPage;
        public static MainTabPage Current => _mainTabPage;

        public MainTabPage(MainWindowViewModel mainWindowVm)
        {
            DataContext = mainWindowVm;
            InitializeComponent();
            // The last constructed instance wins; Current stays null until a MainTabPage has been
            // created.
            _mainTabPage = this;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // The main tab page enters from the left, unlike the detail pages which enter from the
            // right.
            this.BeginTransitAnimation(PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromLeft);
        }

        /// <summary>
        /// A task list hands its grid to the selection command (it reads the selected rows) and the
        /// double-clicked row to the double-click command (detail or settings page).
        /// </summary>
        private void TaskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
            => ((sender as FrameworkElement)?.DataContext as TaskViewModel)?.TaskSelectionChangedCommand.Execute(sender);

        private void TaskList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
            => ((sender as FrameworkElement)?.DataContext as TaskViewModel)?.TaskDoubleClickCommand.Execute((sender as DataGrid)?.SelectedItem);

        /// <summary>The client list hands its grid to the client tab's selection command.</summary>
        private void ClientList_SelectionChanged(object sender, SelectionChangedEventArgs e)
            => ((sender as FrameworkElement)?.DataContext as ViewModels.Azure.ClientTabViewModel)?.ClientChangedCommand.Execute(sender);
    }
}
