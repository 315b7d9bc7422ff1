/*
 * Code-behind for the task setting page: it binds the given view model as its data context and
 * plays the slide-in-from-right animation once its root grid has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class TaskSettingPage
    {
        public TaskSettingPage(IPageNavigationService pageNavigationService, TaskSettingViewModel vm)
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
