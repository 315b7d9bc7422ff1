using MassDeploymentTool.Models.Update;
using MassDeploymentTool.ViewModels.Update;

namespace MassDeploymentTool.Services
{
    /// <summary>
    /// Opens the window that checks for an update of this program and steps through its pages.
    /// </summary>
    internal interface ICheckingAppliUpdateWindowService
    {
        void ShowDialog(IAppliUpdator appliUpdator = null);
    }

    /// <summary>
    /// Moves the update window from page to page.
    /// </summary>
    internal interface ICheckingAppliUpdateWindowNavigationService
    {
        void NavigateToErrorPage(CheckingUpdateErrorPageViewModel vm);

        void NavigateToConfirmUpdatePage(ConfirmUpdatePageViewModel vm);

        void NavigateToDownloadUpdatePage(DownloadUpdatePageViewModel vm);

        void NavigateToUpdateResultPage(UpdateResultPageViewModel vm);
    }
}
