/*
 * Drives the remote panel task page. Its command sends a remote panel request for every target
 * device with the entered device password. ResultObservable reports true after a successful
 * request or false on cancel, and navigates back either way.
 */
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Bralenix.ViewModels {
    /// <summary>
    /// リモートパネルページビューモデルクラス
    /// </summary>
    public class RemotePanelPageViewModel : CreateTaskCommonViewModel {

        #region 公開プロパティ
        
        /// <summary>
        /// リモートパネルコマンド結果Observable
        /// </summary>
        private IObservable<bool> RemotePanelCommandResultObservable { get; }

        /// <summary>
        /// ページタイトル
        /// </summary>
        public string Title => Bralenix.Properties.Resources.Common_Task_RemotePanel;

        /// <summary>
        /// リモートパネルコマンド
        /// </summary>
        public ReactiveCommand RemotePanelCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 取消ボタンコマンド
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        #endregion

        #region 非公開プロパティ

        /// <summary>
        /// リモートパネルコマンド結果Subject
        /// </summary>
        private Subject<bool> RemotePanelCommandResultSubject { get; } = new Subject<bool>();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RemotePanelPageViewModel(IPageNavigationService service,
            DeviceFilterList checkedDeviceList,
            ConfigurationControl configuration) : base(service, checkedDeviceList, configuration) {

            #region RemotePanelコマンド処理

            // The async lambda runs as a fire-and-forget handler; a failed password check ends it
            // before any request is sent.
            RemotePanelCommand.Subscribe(async _ => {

                if (!CheckPassword()) { return; }

                // ConfigureAwait(true) resumes on the captured context, so the error dialog and
                // the subject emission below run on the UI thread.
                var result = await PlatformAccess.Instance.RemotePanelAsync(
                    TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(),
                    DevicePassword.Value).ConfigureAwait(true);

                // A result of -1 shows the background service error and emits nothing, so the page
                // stays open; any other value counts as success.
                if (result == -1){
                    new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    return;
                }
                Logger.Debug(LogCategory.Permit, "Remote Panel :");
                RemotePanelCommandResultSubject.OnNext(true);
            });
            #endregion

            RemotePanelCommandResultObservable = RemotePanelCommandResultSubject;
            // Success maps to true and CancelCommand to false, and each emission calls GoBack.
            // Publish().RefCount() shares one subscription, so GoBack runs once per event however
            // many observers subscribe, and only while at least one is subscribed.
            ResultObservable = Observable.Merge(RemotePanelCommandResultObservable.Where(r => r).Select(_ => true),
                                                CancelCommand.Select(_ => false))
                                                .Do(_ => service?.GoBack()).Publish().RefCount();
        }

        #endregion
    }
}
