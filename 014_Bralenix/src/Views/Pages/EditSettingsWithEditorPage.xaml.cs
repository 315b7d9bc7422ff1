/*
 * Code-behind for the settings editor page. The constructor binds
 * EditSettingsWithEditorPageViewModel and builds the XAML, and the grid's Loaded handler animates
 * the page in from the right.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// EditSettingsWithEditorPage.xaml の相互作用ロジック
    /// </summary>
    public partial class EditSettingsWithEditorPage : Page
    {
        #region Properties

        // ページ表示制御
        private IPageNavigationService Service { get; }


        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public EditSettingsWithEditorPage(EditSettingsWithEditorPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Loaded fires each time the grid enters the visual tree, so the page slides in again
        /// whenever it is shown anew.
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
