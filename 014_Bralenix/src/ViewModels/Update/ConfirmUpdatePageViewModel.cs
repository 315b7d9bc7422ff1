/*
 * Asks whether to download an update. Close runs the window close action. Selecting a folder
 * builds a download page, which starts downloading from downloadFileUrl on creation, and navigates
 * to it with the same URL and close action.
 */
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;

namespace Bralenix.ViewModels.Update
{
    internal class ConfirmUpdatePageViewModel : ViewModel
    {
        public ReactiveCommand SelectFolderCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public ConfirmUpdatePageViewModel(string downloadFileUrl, Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            CloseCommand.Subscribe(_ =>
            {
                closeWindowAction();
            });
            SelectFolderCommand.Subscribe(_ =>
            {
                using var downloadVm = new DownloadUpdatePageViewModel(downloadFileUrl, closeWindowAction, navigationService);

                navigationService.NavigateToDownloadUpdatePage(downloadVm);
            });
        }
    }
}
