/*
 * Code-behind for a page listing task results in a grid. The constructor binds the view model as
 * DataContext and keeps the navigation service. A load handler slides the page in from the right.
 * When the grid selection changes, each row's IsSelected flag is updated before the view model's
 * SelectionChangedCommand runs.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Livet;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// AutoconfigurationDetailPage.xaml の相互作用ロジック
    /// </summary>
    public partial class AutoconfigurationDetailPage : Page
    {
        #region Properties

        // ページ表示制御
        private IPageNavigationService Service { get; }


        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public AutoconfigurationDetailPage(
            IPageNavigationService pageNavigationService, 
            AutoconfigurationDetailViewModel vm)
        {
            // DataContext is set before InitializeComponent so the bindings the XAML creates find
            // the view model from the start.
            DataContext = vm;
            Service = pageNavigationService;
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            PageStyleAnimationHelper.BeginTransitAnimation(this, 
                PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight);
        }

        /// <summary>
        /// Every added or removed item must be a TaskResultViewModel, or Cast throws. Flags are
        /// cleared first and set second, so a row in both lists ends up selected. The command runs
        /// last so it sees the updated flags.
        /// </summary>
        private void DiscoveryResultDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var deselected in e.RemovedItems.Cast<Bralenix.ViewModels.ContentVMs.TaskResultViewModel>())
            {
                deselected.IsSelected.Value = false;
            }

            foreach (var selected in e.AddedItems.Cast<Bralenix.ViewModels.ContentVMs.TaskResultViewModel>())
            {
                selected.IsSelected.Value = true;
            }

            // The view model recomputes which of Ignore and Resume the selection allows.
            ((AutoconfigurationDetailViewModel)DataContext).SelectionChangedCommand.Execute();
        }



    }
}
