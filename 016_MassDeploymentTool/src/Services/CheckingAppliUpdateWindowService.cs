/*
 * Opens the update-check window modally, starting on the page that checks for a new version. The
 * window's frame gets a navigation service. The first page's view model receives it along with an
 * action that closes the window, so later pages can move on or close the window.
 */
using MassDeploymentTool.Models.Update;
using MassDeploymentTool.ViewModels.Update;
using MassDeploymentTool.Views.Update;
using MassDeploymentTool.Views.Update.Pages;
using System;
using System.Windows;

namespace MassDeploymentTool.Services
{
    internal class CheckingAppliUpdateWindowService : DialogServiceCommon, ICheckingAppliUpdateWindowService
    {
        public CheckingAppliUpdateWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public void ShowDialog(IAppliUpdator appliUpdator = null)
        {
            var updateWindow = new CheckingAppliUpdateWindow();
            var navigationService = new CheckingAppliUpdateWindowNavigationService(updateWindow.Frame.NavigationService);

            var vm = new CheckingUpdateNowPageViewModel(new Action(() =>
            {
                updateWindow.Close();
            }),
            navigationService,
            appliUpdator);

            var checkingUpdatePage = new CheckingUpdateNowPage() { DataContext = vm };

            updateWindow.SetStartPage(checkingUpdatePage);

            ShowDialog(updateWindow);
        }
    }
}
