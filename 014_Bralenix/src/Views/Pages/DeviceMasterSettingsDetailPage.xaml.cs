/*
 * Code-behind for the device master settings detail page. It binds the detail view model as
 * DataContext and runs the slide-in-from-right animation on load.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// DeviceMasterSettingsDetailPage.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceMasterSettingsDetailPage : Page
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public DeviceMasterSettingsDetailPage(
            IPageNavigationService pageNavigationService, 
            DeviceMasterSettingsDetailViewModel vm)
        {
            // Binding comes before InitializeComponent so the XAML bindings resolve against the
            // view model as they attach.
            DataContext = vm;
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            PageStyleAnimationHelper.BeginTransitAnimation(
                this, 
                PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight
            );
        }
    }
}
