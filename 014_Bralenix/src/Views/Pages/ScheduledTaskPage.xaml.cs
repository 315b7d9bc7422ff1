/*
 * Code-behind for the scheduled task page: it binds the view model, slides the page in from the
 * right when its grid loads, and disposes the view model's subscriptions whenever the page
 * unloads.
 */
using System.Windows;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// ScheduledTaskPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ScheduledTaskPage
    {
        private readonly ScheduledTaskViewModel _vm;

        public ScheduledTaskPage(ScheduledTaskViewModel vm)
        {
            DataContext = vm;
            _vm = vm;
            InitializeComponent();
            Unloaded += MainPage_Unloaded;
        }

        /// <summary>
        /// ユーザーコントロールのアンロード時
        /// </summary>
        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded fires each time the page leaves the visual tree, such as on navigating
            // away, so the disposal runs at each of those points.
            _vm?.DisposeIObservable();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.BeginTransitAnimation(PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight);
        }
    }
}
