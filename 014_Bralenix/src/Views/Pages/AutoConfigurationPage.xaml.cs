/*
 * Code-behind for the auto-configuration page: it binds the view model, hands it a page service
 * wrapping this page, releases the view model's subscriptions on unload, slides the page in from
 * the right when its grid loads, and corrects data grid row selection after a mouse click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bralenix.Services;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class AutoConfigurationPage
    {
        private readonly AutoConfigurationPageViewModel _vm;
        private IPageNavigationService Service { get; }

        public AutoConfigurationPage(IPageNavigationService pageNavigationService,
            AutoConfigurationPageViewModel vm)
        {
            _vm = vm;
            DataContext = vm;
            Service = pageNavigationService;
            // DataContext is set before InitializeComponent, so the bindings that the markup
            // creates find the view model right away.
            InitializeComponent();

            var autoConfigurationPageService = new AutoConfigurationPageService(this);
            vm.SetPageService(autoConfigurationPageService);

            Unloaded += MainPage_Unloaded;
        }

        /// <summary>
        /// ユーザーコントロールのアンロード時
        /// </summary>
        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded fires each time the page leaves the visual tree, such as on navigating
            // away, and each time it disposes the view model's subscriptions.
            _vm?.DisposeIObservable();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.BeginTransitAnimation(PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight);
        }

        private void TargetDeviceDataGrid_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Shiftキー等で複数選択状態で通常クリックすると
            // 他の項目が選択されているにもかかわらず
            // 現在Overしている項目が選択状態になってしまう。
            // それを回避するため、以下の対応を実施
            if (!(sender is DataGrid dataGrid)) return;
            // Only the single-selection state is corrected; when no rows or several rows are
            // selected, the click is left as it is.
            if (dataGrid.SelectedItems.Count != 1) return;

            // ContainerFromItem gives null when no row has been generated for the selected item,
            // for example one that is virtualized out of view, and then nothing is changed.
            if (!(dataGrid.ItemContainerGenerator.ContainerFromItem(
                dataGrid.SelectedItem) is DataGridRow row)) return;
            // 選択項目のマウスオーバーがされていないもの場合は選択状態から解除する
            if (!row.IsMouseOver) row.IsSelected = false;
        }
    }
}
