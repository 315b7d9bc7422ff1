/*
 * Backs the page that offers a found update and asks where to save it. Choosing a folder creates
 * the download page's view model and navigates there. That view model gets the URL, the folder,
 * and the shared close action, navigation service and updater. The close command only closes the
 * window.
 */
using System;
using Livet;
using MassDeploymentTool.Models.Update;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using UmbrellaUIModules.Models;

namespace MassDeploymentTool.ViewModels.Update
{
    internal class ConfirmUpdatePageViewModel : ViewModel
    {
        public ReactiveCommand SelectFolderCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public ConfirmUpdatePageViewModel(string downloadFileUrl, Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService, IAppliUpdator updater = null)
        {
            this.CloseCommand.Subscribe(_ =>
            {
                closeWindowAction.Invoke();
            });

            this.SelectFolderCommand.Subscribe(_ =>
            {
                var constDirPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                var selectedDirectory = new StandardFileDialogService().OpenDirectory(constDirPath);
                // A null or empty path, as when the folder picker is cancelled, leaves the user on
                // this page.
                if (string.IsNullOrEmpty(selectedDirectory))
                {
                    return;
                }

                var vm = new DownloadUpdatePageViewModel(downloadFileUrl, selectedDirectory, closeWindowAction, navigationService, updater);
                navigationService.NavigateToDownloadUpdatePage(vm);
            });
        }
    }
}
