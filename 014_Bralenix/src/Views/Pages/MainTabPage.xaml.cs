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
    }
}
