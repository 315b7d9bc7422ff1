/*
 * Code-behind for the send files page: it sets the view model as its data context, gives it a page
 * service built around this page, releases its subscriptions on unload, and slides the page in
 * from the right when its grid loads.
 */
using System.Windows;
using Bralenix.Services;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class SendFilesPage
    {
        private readonly SendFilesTaskPageViewModel _vm;
        private IPageNavigationService Service { get; }

        public SendFilesPage(IPageNavigationService pageNavigationService, SendFilesTaskPageViewModel vm)
        {
            DataContext = vm;
            _vm = vm;
            Service = pageNavigationService;
            InitializeComponent();

            // The service is created after InitializeComponent, so the page it wraps already has
            // its markup elements built.
            var SendFilesPageService = new SendFilesPageService(this);
            vm.SetPageService(SendFilesPageService);

            Unloaded += MainPage_Unloaded;
        }

        /// <summary>
        /// ユーザーコントロールのアンロード時
        /// </summary>
        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _vm?.DisposeIObservable();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.BeginTransitAnimation(PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight);
        }
    }
}
