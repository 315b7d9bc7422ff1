/*
 * Moves the update-check window between its pages through a WPF NavigationService. Each public
 * method builds a new page of the matching type, sets the supplied view model as its DataContext,
 * and navigates the frame to it.
 */
using MassDeploymentTool.ViewModels.Update;
using MassDeploymentTool.Views.Update.Pages;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MassDeploymentTool.Services
{
    internal class CheckingAppliUpdateWindowNavigationService : ICheckingAppliUpdateWindowNavigationService
    {
        /// <summary>
        /// Pages are shown in whatever frame owns this NavigationService;
        /// CheckingAppliUpdateWindowService passes the update window's frame.
        /// </summary>
        public CheckingAppliUpdateWindowNavigationService(NavigationService navigationService)
        {
            this.NavigationService = navigationService;
        }

        public void NavigateToErrorPage(CheckingUpdateErrorPageViewModel vm)
        {
            this.NavigateTo(new CheckingUpdateErrorPage(), vm);
        }

        public void NavigateToConfirmUpdatePage(ConfirmUpdatePageViewModel vm)
        {
            this.NavigateTo(new ConfirmUpdatePage(), vm);
        }

        public void NavigateToDownloadUpdatePage(DownloadUpdatePageViewModel vm)
        {
            this.NavigateTo(new DownloadUpdatePage(), vm);
        }

        public void NavigateToUpdateResultPage(UpdateResultPageViewModel vm)
        {
            this.NavigateTo(new UpdateResultPage(), vm);
        }

        private void NavigateTo<T>(Page page, T vm)
        {
            page.DataContext = vm;
            this.NavigationService.Navigate(page);
        }

        private NavigationService NavigationService { get; }
    }
}
