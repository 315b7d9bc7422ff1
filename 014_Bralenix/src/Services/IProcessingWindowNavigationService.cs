/*
 * Moves the processing window among the update error, confirm, download and result pages, each
 * given its ready-built view model.
 */
using Bralenix.ViewModels.Update;

namespace Bralenix.Services
{
    internal interface IProcessingWindowNavigationService
    {
        void NavigateToErrorPage(CheckingUpdateErrorPageViewModel vm);

        void NavigateToConfirmUpdatePage(ConfirmUpdatePageViewModel vm);

        void NavigateToDownloadUpdatePage(DownloadUpdatePageViewModel vm);

        void NavigateToUpdateResultPage(UpdateResultPageViewModel vm);
    }
}
