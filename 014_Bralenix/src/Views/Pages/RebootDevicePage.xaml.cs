/*
 * Code-behind for the device reboot page: it sets the given view model as its data context and
 * slides the page in from the right once its root grid has loaded.
 */
using System.Windows;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// RebootDevicePage.xaml の相互作用ロジック
    /// </summary>
    public partial class RebootDevicePage
    {
        public RebootDevicePage(RebootDevicePageViewModel vm)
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
