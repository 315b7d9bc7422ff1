/*
 * Code-behind for the password settings page, bound to PasswordSettingsTaskPageViewModel. It sets
 * the DataContext, builds the XAML and slides the page in from the right when its grid loads.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// PasswordSettingsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordSettingsPage : Page
    {
        #region Properties

        // ページ表示制御
        private IPageNavigationService Service { get; }


        #endregion


        public PasswordSettingsPage(PasswordSettingsTaskPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Loaded handler: starts the slide-in transition with this page passed to the helper as
        /// the element to animate.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            PageStyleAnimationHelper.BeginTransitAnimation(
                this, 
                PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight
            );
        }
    }
}
