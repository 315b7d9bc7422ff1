/*
 * Code-behind for the remote panel page. It binds RemotePanelPageViewModel as DataContext before
 * InitializeComponent and plays the slide-in-from-right transition when the grid loads.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// RemotePanelPage.xaml の相互作用ロジック
    /// </summary>
    public partial class RemotePanelPage : Page
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public RemotePanelPage(RemotePanelPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Runs on Loaded, after the grid has been laid out and rendered, so the animation starts
        /// on visible content.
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
