/*
 * Moves the update-checking window between its pages. Each public method creates a new page, sets
 * the supplied view model as its DataContext, and then navigates the NavigationService given at
 * construction to that page, so the view model is in place before the page is shown.
 */
using System.Windows.Navigation;
using Bralenix.ViewModels.Update;
using Bralenix.Views.Update.Pages;

namespace Bralenix.Services
{
    class CheckingAppliUpdateWindowNavigationService : IProcessingWindowNavigationService
    {
        private NavigationService NavigationService { get; }

        public CheckingAppliUpdateWindowNavigationService(NavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public void NavigateToErrorPage(CheckingUpdateErrorPageViewModel vm)
        {
            NavigateTo(new CheckingUpdateErrorPage(), vm);
        }

        public void NavigateToConfirmUpdatePage(ConfirmUpdatePageViewModel vm)
        {
            NavigateTo(new ConfirmUpdatePage(), vm);
        }

        public void NavigateToDownloadUpdatePage(DownloadUpdatePageViewModel vm)
        {
            NavigateTo(new DownloadUpdatePage(), vm);
        }

        public void NavigateToUpdateResultPage(UpdateResultPageViewModel vm)
        {
            NavigateTo(new UpdateResultPage(), vm);
        }

        /// <summary>
        /// T has no constraint, so any object can become the page's DataContext.
        /// </summary>
        private void NavigateTo<T>(System.Windows.Controls.Page page, T vm)
        {
            page.DataContext = vm;
            NavigationService.Navigate(page);
        }
    }
}
