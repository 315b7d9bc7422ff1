/*
 * Backs the page that downloads the update into the chosen folder and shows its progress. Right
 * after construction it starts the download with the configured proxy settings and feeds
 * percentages into ProgressPercentValue. On success it moves to the result page, whose close also
 * opens the folder. A false result or an exception leads to the error page. Cancel signals the
 * token given to the download and closes the window.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using Livet;
using MassDeploymentTool.Models;
using MassDeploymentTool.Models.Update;
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Microsoft.VisualStudio.Threading;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels.Update
{
    internal class DownloadUpdatePageViewModel : ViewModel
    {
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<int> ProgressPercentValue { get; } = new ReactiveProperty<int>(0);

        /// <summary>
        /// Shared between the Cancel command and the download call, so Cancel can signal the
        /// running download.
        /// </summary>
        private CancellationTokenSource CancellTokenSource { get; } = new CancellationTokenSource();

        public DownloadUpdatePageViewModel(string downloadFileUrl, string downloadFolderPath, Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService, IAppliUpdator updater = null)
        {
            this.CancelCommand.Subscribe(_ =>
            {
                this.CancellTokenSource.Cancel();
                closeWindowAction.Invoke();
            });

            // nullならインスタンス生成する（引数で指定できるのは単体てすと用）
            var appliUpdater = updater ?? new AppliUpdator();

            // Return on the default scheduler followed by ObserveOn starts the work in a later
            // pass of the captured UI context, after the constructor has returned.
            // JoinableTaskFactory.Run then waits on that thread for the async download.
            Observable
                .Return(0, DefaultScheduler.Instance)
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ => new JoinableTaskFactory(new JoinableTaskContext()).Run(async () =>
                {
                    // A cancellation ends the task silently, since Cancel has already closed the
                    // window.
                    try
                    {
                        // The progress callback writes percentages straight into the bound
                        // property.
                        Action<int> downloadProgressPercentageAction = p => this.ProgressPercentValue.Value = p;
                        // ネットワークが遅い問題を避けるため、設定ファイルを検索する
                        var configurationControl = ApplicationService.Instance.ConfigurationControl;
                        var (result, message) = await appliUpdater.DownloadLatestApplicationAsync(downloadFileUrl, downloadFolderPath, configurationControl.SectionProxy, downloadProgressPercentageAction, this.CancellTokenSource.Token).ConfigureAwait(true);

                        if (result)
                        {
                            // The action passed as the result page's close action first closes the
                            // window and then opens the download folder with Process.Start.
                            NavigateToResultPage(() =>
                            {
                                try
                                {
                                    closeWindowAction.Invoke();
                                    System.Diagnostics.Process.Start(downloadFolderPath);
                                }
                                catch
                                {
                                    // ここでの失敗はとくに報告しない（アップデートは完了しているので）
                                }
                            }, navigationService);
                        }
                        else
                        {
                            // A false result from the download leads to the error page with the
                            // download error message.
                            NavigateToErrorPage(closeWindowAction, navigationService);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // ignore
                    }
                    catch
                    {
                        // Any other exception also ends on the download error page.
                        NavigateToErrorPage(closeWindowAction, navigationService);
                    }
                }));
        }

        #region プライベートメソッド

        /// <summary>
        /// Both helpers build page view models that reuse the given close action and navigation
        /// service.
        /// </summary>
        private static void NavigateToErrorPage(Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService)
        {
            using (var vm = new CheckingUpdateErrorPageViewModel(closeWindowAction, Resources.SOFTWARE_UPDATE_DOWNLOAD_ERROR))
            {
                navigationService.NavigateToErrorPage(vm);
            }
        }

        private static void NavigateToResultPage(Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService)
        {
            using (var vm = new UpdateResultPageViewModel(closeWindowAction, Resources.SOFTWARE_UPDATE_DOWNLOAD_COMPLETE))
            {
                navigationService.NavigateToUpdateResultPage(vm);
            }
        }

        #endregion
    }
}
