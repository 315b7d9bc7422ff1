/*
 * Backs the first page of the update window, which checks for a newer version and then moves on.
 * About a second after construction it runs the check on the UI context, using the configured
 * proxy settings. It then navigates to the confirm page when an update exists and to the result
 * page when none is needed. Any other outcome, or an exception, leads to the error page.
 * Cancelling only runs the close action.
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
using Reactive.Bindings;
using Umbrella.Common.Update;

namespace MassDeploymentTool.ViewModels.Update
{
    internal class CheckingUpdateNowPageViewModel : ViewModel
    {
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public CheckingUpdateNowPageViewModel(Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService, IAppliUpdator updater = null)
        {
            this.CancelCommand.Subscribe(_ =>
            {
                closeWindowAction?.Invoke();
            });

            // nullならインスタンス生成する（引数で指定できるのは単体てすと用）
            var appliUpdater = updater ?? new AppliUpdator();

            // 1秒後に呼び出して少し待たせることで、バックグラウンドで自動アップデートチェック
            // から呼ばれた場合の画面のちらつきを抑える
            Observable
                .Return(0, DefaultScheduler.Instance)
                .Delay(TimeSpan.FromSeconds(1))
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(async _ =>
                {
                    // The subscriber is an async lambda, so this catch turns any failure of the
                    // check into the error page instead of letting the exception escape the
                    // handler.
                    try
                    {
                        // ネットワークが遅い問題を避けるため、設定ファイルを検索する
                        var configurationControl = ApplicationService.Instance.ConfigurationControl;
                        // ConfigureAwait(true) resumes on the UI context captured by ObserveOn, so
                        // the page navigation below runs on the thread that owns the window.
                        var (result, downloadFileUrl) = await appliUpdater.CheckApplicationUpdateAsync(configurationControl.SectionProxy).ConfigureAwait(true);

                        switch (result)
                        {
                            case ApplicationUpdateResult.Update:
                                NavigateToConfirmUpdatePage(downloadFileUrl, closeWindowAction, navigationService, appliUpdater);
                                break;
                            case ApplicationUpdateResult.NotUpdate:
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

        #region プライベートメソッド

        /// <summary>
        /// Each helper builds the next page's view model with the same close action and navigation
        /// service, so every page can close the window.
        /// </summary>
        private static void NavigateToErrorPage(Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService)
        {
            using (var vm = new CheckingUpdateErrorPageViewModel(closeWindowAction, Resources.SOFTWARE_UPDATE_ERROR_SERVER_CHECK))
            {
                navigationService.NavigateToErrorPage(vm);
            }
        }

        private static void NavigateToResultPage(Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService)
        {
            // The result page's message is two resource strings joined by a line break.
            using (var vm = new UpdateResultPageViewModel(closeWindowAction, Resources.SOFTWARE_UPDATE_ALREADY_LATEST + Environment.NewLine + Resources.SOFTWARE_UPDATE_NOT_NECESSARY))
            {
                navigationService.NavigateToUpdateResultPage(vm);
            }
        }

        private static void NavigateToConfirmUpdatePage(string downloadFileUrl, Action closeWindowAction, ICheckingAppliUpdateWindowNavigationService navigationService, IAppliUpdator updater)
        {
            // The download URL and updater are carried forward so the later download uses the same
            // updater instance.
            using (var vm = new ConfirmUpdatePageViewModel(downloadFileUrl, closeWindowAction, navigationService, updater))
            {
                navigationService.NavigateToConfirmUpdatePage(vm);
            }
        }

        #endregion
    }
}
