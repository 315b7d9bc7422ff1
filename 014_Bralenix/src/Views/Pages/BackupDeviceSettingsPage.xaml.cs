/*
 * Code-behind for the backup device settings page. It binds the view model and also keeps a
 * reference to it, so that on Unloaded it can call the view model's DisposeIObservable. On load
 * the page slides in from the right.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// BackupDeviceSettingsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupDeviceSettingsPage : Page
    {
        #region Properties

        // ページ表示制御
        private IPageNavigationService Service { get; }


        #endregion


        private readonly BackupDeviceSettingsPageViewModel _vm;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public BackupDeviceSettingsPage(BackupDeviceSettingsPageViewModel vm)
        {
            DataContext = vm;
            _vm = vm;
            InitializeComponent();
            Unloaded += MainPage_Unloaded;
        }

        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional call skips disposal when the page was built with a null view
            // model.
            _vm?.DisposeIObservable();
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
