/*
 * Code-behind that binds the reset network settings view model and plays the slide-in-from-right
 * animation when the page's root grid loads.
 */
using System.Windows;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class ResetNetworkSettingsPage
    {
        public ResetNetworkSettingsPage(ResetNetworkSettingsPageViewModel vm)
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
