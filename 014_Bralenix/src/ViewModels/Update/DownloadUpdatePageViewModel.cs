/*
 * Downloads the latest application from a given URL as soon as the page is created, shows percent
 * progress, and ends on a result or error page. The download runs once through AppliUpdator on the
 * UI dispatcher. It uses the proxy from the default configuration file and a cancellation token
 * owned by the page. Cancel signals that token and closes the window.
 */
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Bralenix.ViewModels.Update
{
    internal class DownloadUpdatePageViewModel : ViewModel
    {
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public IDisposable DownloadUpdateSubject { get; set; }
        public ReactiveProperty<int> ProgressPercentValue { get; } = new ReactiveProperty<int>(0);
        /// <summary>
        /// There is one token source per page, and a cancelled source stays cancelled.
        /// </summary>
        private CancellationTokenSource CancelTokenSource { get; } = new CancellationTokenSource();

        public DownloadUpdatePageViewModel(string downloadFileUrl, Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            CancelCommand.Subscribe(_ =>
            {
                CancelTokenSource.Cancel();
                closeWindowAction();
            });
            // Return on the default scheduler and ObserveOn the dispatcher defer the download
            // until after construction and run its handler on the UI thread, here with no delay.
            DownloadUpdateSubject = Observable
                .Return(0, DefaultScheduler.Instance)
                .ObserveOn(Application.Current.Dispatcher)
                .Subscribe(async _ =>
                {
                    try
                    {
                        // Each reported percentage is written straight to ProgressPercentValue;
                        // for example, a report of 42 shows 42.
                        var progress = new Action<int>(p => ProgressPercentValue.Value = p);

                        // ConfigureAwait(true) resumes on the dispatcher context, so the
                        // navigation that follows runs on the UI thread; the second tuple item is
                        // ignored.
                        var (success, _) = await new AppliUpdator().DownloadLatestApplicationAsync(
                            downloadFileUrl,
                            new ConfigurationFileLoader().LoadDefaultConfigurationControl().Item1.SectionProxy,
                            progress,
                            CancelTokenSource.Token).ConfigureAwait(true);

                        if (!success)
                        {
                            NavigateToErrorPage(closeWindowAction, navigationService);
                        }
                        else
                        {
                            NavigateToResultPage(closeWindowAction, navigationService);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // 何もしない
                    }
                    catch
                    {
                        // Any other exception leads to the download-failed page, as a false result
                        // does; a cancellation exception is swallowed above, so no page follows a
                        // user cancel.
                        NavigateToErrorPage(closeWindowAction, navigationService);
                    }
                });
        }

        public void DisposeIObservable()
        {
            DownloadUpdateSubject?.Dispose();
            this.Dispose();
        }

        private void NavigateToErrorPage(Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            var errorVm = new CheckingUpdateErrorPageViewModel(closeWindowAction, Properties.Resources.CheckingAppliUpdateDlg_TextBlock_DownloadFailed);
            navigationService.NavigateToErrorPage(errorVm);
        }

        private void NavigateToResultPage(Action closeWindowAction, IProcessingWindowNavigationService navigationService)
        {
            var resultVm = new UpdateResultPageViewModel(closeWindowAction, Properties.Resources.CheckingAppliUpdateDlg_TextBlock_DownloadSucced);
            navigationService.NavigateToUpdateResultPage(resultVm);
        }
    }
}
