/*
 * Code-behind for the firmware update page. It binds FirmwareUpdatePageViewModel as DataContext,
 * builds the XAML, and plays the shared slide-in-from-right transition on load.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// FirmwareUpdatePage.xaml の相互作用ロジック
    /// </summary>
    public partial class FirmwareUpdatePage : Page
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public FirmwareUpdatePage(FirmwareUpdatePageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Uses the same helper and transition type as the other pages, so every page enters the
        /// same way.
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
