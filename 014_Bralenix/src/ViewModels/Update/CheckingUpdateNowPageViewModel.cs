/*
 * Runs the application update check once, about a second after the page is created, and moves the
 * processing window to the next page. The check runs through AppliUpdator on the UI dispatcher.
 * Its result picks the confirm-download page, the up-to-date result page or the error page through
 * the navigation service. Cancelling only closes the window.
 */
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using Umbrella.Common;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Update;

namespace Bralenix.ViewModels.Update
{
    internal class CheckingUpdateNowPageViewModel : ViewModel
    {
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public IDisposable CheckApplicationUpdateSubject { get; set; }
        private IObservable<int> CheckApplicationUpdateObservable { get; }
        public ReactiveProperty<string> ProcessStatusString { get; } = new ReactiveProperty<string>();

        public CheckingUpdateNowPageViewModel(string body, ConfigurationSectionProxy proxy, Action closeWindowAction,
            IProcessingWindowNavigationService navigationService)
        {
            ProcessStatusString.Value = body;

            CancelCommand.Subscribe(_ =>
            {
                // With no close action, cancel does nothing.
                closeWindowAction?.Invoke();
            });

            // Return on the default scheduler, a one-second delay and ObserveOn the dispatcher
            // start the check after construction and run its handler, including navigation, on the
            // UI thread.
            CheckApplicationUpdateObservable = Observable
                .Return(0, DefaultScheduler.Instance)
                .Delay(TimeSpan.FromSeconds(1))
                .ObserveOn(Application.Current.Dispatcher);
            CheckApplicationUpdateSubject = CheckApplicationUpdateObservable
                .Subscribe(async _ =>
            {
                // The handler is an async lambda, so any exception from the check is caught here
                // and turned into the error page rather than escaping.
                try
                {
                    var (updateResult, downloadFileUrl) = await new AppliUpdator().CheckApplicationUpdateAsync(proxy);

                    // Update carries the download URL on to the confirm page, NoLatest shows the
                    // up-to-date message, and any other result shows the check-failed error.
                    switch (updateResult)
                    {
                        case ApplicationUpdateResult.Update:
                            NavigateToConfirmUpdatePage(downloadFileUrl, closeWindowAction, navigationService);
                            break;
                        case ApplicationUpdateResult.NoLatest:
                            NavigateToResultPage(closeWindowAction, navigationService);
                            break;
                        default:
                            NavigateToErrorPage(closeWindowAction, navigationService);
                            break;
                    }
                }
                catch
                {
                    NavigateToErrorPage(closeWindowAction, navigationService);
                }
            });
        }

        public void DisposeIObservable()
        {
            // Disposing before the one-second delay ends keeps the check from starting; a check
            // that is already running is not stopped.
            CheckApplicationUpdateSubject?.Dispose();
            this.Dispose();
        }

        private void NavigateToErrorPage(Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            var errorVm = new CheckingUpdateErrorPageViewModel(closeWindowAction, Properties.Resources.CheckingAppliUpdateDlg_TextBlock_CheckFailed);
            navigationService.NavigateToErrorPage(errorVm);
        }

        private void NavigateToResultPage(Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            var resultVm = new UpdateResultPageViewModel(closeWindowAction, Properties.Resources.Message_Info_AppUpdated);
            navigationService.NavigateToUpdateResultPage(resultVm);
        }

        private void NavigateToConfirmUpdatePage(string downloadFileUrl, Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            using var confirmUpdateVm = new ConfirmUpdatePageViewModel(downloadFileUrl, closeWindowAction, navigationService);

            navigationService.NavigateToConfirmUpdatePage(confirmUpdateVm);
        }
    }
}
