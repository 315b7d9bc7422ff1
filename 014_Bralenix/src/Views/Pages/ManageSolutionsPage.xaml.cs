/*
 * Code-behind for the solution management page: it binds the given view model as its data context
 * and slides the page in from the right when its root grid loads.
 */
using System.Windows;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class ManageSolutionsPage
    {
        public ManageSolutionsPage(PageNavigations.IPageNavigationService pageNavigationService, ManageSolutionsPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.BeginTransitAnimation(PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight);
        }
    }
}
