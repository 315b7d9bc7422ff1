/*
 * Shows per-device progress while a batch of setting profiles is applied. When the view loads,
 * profiles with no data or an invalid device are failed at once. applyAction then runs on a pool
 * thread and reports each device through a callback, which updates the matching row, logs start
 * and end times and raises the completed count. Progress, completion and the error flag are all
 * derived from that count. Cancelling trips the shared token and disables the cancel command;
 * closing cancels first, then hands each profile and its result type to the completion callback.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MassDeploymentTool.Models;
using MassDeploymentTool.Services;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.BusinessLogic.Deploy;
using System.Reactive;
using System.Reactive.Linq;
using Umbrella.PF.Control.Deploy.Extensions;
using System.Windows.Threading;
using Umbrella.Common.Data.Result;

namespace MassDeploymentTool.ViewModels
{
    /// <summary>
    /// 一括設定適用進捗ウィンドウのViewModel。
    /// </summary>
    public class ApplyProgressWindowViewModel : ViewModel
    {
        /// <summary>
        /// 一括設定設定プロセスのキャンセルを外部から明示的に行います。
        /// </summary>
        private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        public ObservableCollection<ApplySettingProfileDispObj> ApplySettingProfileCollection { get; }
        public ReactiveProperty<int> TotalProgress { get; }
        public ReactiveProperty<int> CurrentCompletedCount { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<bool> IsAllCompleted { get; }
        public ReactiveProperty<int> TotalApplyCount { get; }
        public ReactiveProperty<bool> HasErrorProfile { get; }
        public ReactiveCommand OpenLogFolder { get; } = new ReactiveCommand();
        public ReactiveCommand OpenBackupFolder { get; } = new ReactiveCommand();
        public ReactiveCommand FinishApplySettingCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; }
        public ReactiveCommand ViewLoadedCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ViewClosingCommand { get; } = new ReactiveCommand();
        public bool IsVisibleSettingFile { get; }
        public bool IsVisibleOpenBackupFolderButton { get; }
        public string WindowTitle { get; }
        public ProgressMessages ProgressMessages { get; }

        /// <summary>
        /// Drives whether CancelCommand is enabled. Once it becomes false, nothing sets it back to
        /// true.
        /// </summary>
        private ReactiveProperty<bool> _canCancel { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> IsCanceling { get; } = new ReactiveProperty<bool>(false);

        private readonly Action<IEnumerable<Tuple<SettingProfile, ResultType>>>
            OnApplySettingCompleted;

        public ApplyProgressWindowViewModel(
            IEnumerable<SettingProfile> profiles,
            bool isVisibleSettingFile,
            string backupFolderPath,
            Action<Action<UmbrellaCallbackResult>, CancellationToken> applyAction,
            Action<IEnumerable<Tuple<SettingProfile, ResultType>>> onApplySettingCompleted,
            string windowTitle,
            ProgressMessages progressMessages)
        {
            IsVisibleSettingFile = isVisibleSettingFile;
            IsVisibleOpenBackupFolderButton = backupFolderPath != null;
            WindowTitle = windowTitle;
            ProgressMessages = progressMessages;
            OnApplySettingCompleted = onApplySettingCompleted;

            // Each row starts with the working status text. The row count taken here fixes
            // TotalApplyCount.
            ApplySettingProfileCollection = new ObservableCollection<ApplySettingProfileDispObj>(
                profiles.Select(e => new ApplySettingProfileDispObj(e, progressMessages.StatusWorking)));

            TotalApplyCount = new ReactiveProperty<int>(ApplySettingProfileCollection.Count);

            // Integer percentage. With 3 rows, 1 done gives 33, 2 give 66 and 3 give 100, so 100
            // is reached only when every row is counted.
            TotalProgress = CurrentCompletedCount.Select(c => c * 100 / TotalApplyCount.Value).ToReactiveProperty();

            IsAllCompleted = TotalProgress.Select(p => p == 100).ToReactiveProperty();
            // Recomputed each time IsAllCompleted emits. It is true if any row's result type is
            // anything other than Success at that moment.
            HasErrorProfile = IsAllCompleted.Select(_ => ApplySettingProfileCollection.Any(e => e.ResultType.Value != ResultType.Success)).ToReactiveProperty();

            // ログファイルオープンのコマンド定義。
            OpenLogFolder.Subscribe(() => ApplicationService.OpenLogFolder());

            // バックアップフォルダオープンのコマンド定義。
            OpenBackupFolder.Subscribe(() => ApplicationService.OpenFolder(backupFolderPath));

            // 一括設定適用結果ウィンドウ表示のコマンド定義。
            FinishApplySettingCommand.Subscribe(() => Close());

            // Registered so the token source is disposed along with the view model.
            CompositeDisposable.Add(_cancelTokenSource);

            ViewLoadedCommand.Subscribe(() =>
            {
                // This runs before the background work starts, so rows that fail up front are
                // already counted when callbacks arrive. A null profile reports WriteFileFailed;
                // an invalid device reports Error.
                ApplySettingProfileCollection.ToList().ForEach(o =>
                {
                    var p = o.SettingProfile.Profile;

                    if (p == null || !p.Device.IsValidForMdt())
                    {
                        o.State.Value = UIState.Finished;
                        o.ResultType.Value = ResultType.Error;
                        o.ResultDescription.Value = p == null
                            ? CallbackResult.WriteFileFailed
                            : CallbackResult.Error; // デバイスが未評価の場合はエラー。

                        CurrentCompletedCount.Value++;
                    }
                });

                // The apply work runs on a pool thread. It receives the same token that
                // CancelApplying cancels.
                Task.Run(() =>
                {
                    applyAction(umbrellaCallbackResult =>
                    {
                        // Serialises callbacks with each other and with CancelApplying, so row
                        // updates, count increments and the cancel state change one at a time.
                        lock (this)
                        {
                            // Rows are matched by device MachineId, and the first matching row
                            // wins.
                            var target = ApplySettingProfileCollection.FirstOrDefault(
                                o => o.SettingProfile.Profile?.Device?.MachineId == umbrellaCallbackResult.MachineId);
                            var deviceProfile = target .SettingProfile.DeviceInformation;
                            switch (umbrellaCallbackResult.Result)
                            {
                                // Start, Proceeding and Processing mark a start only; every other
                                // result is final and counts toward completion.
                                case CallbackResult.Start:
                                case CallbackResult.Proceeding:
                                case CallbackResult.Processing:
                                    LogManager.Instance.RecordStartTime(deviceProfile);
                                    target.State.Value = UIState.Processing;
                                    break;

                                default:
                                    LogManager.Instance.RecordEndTimeAndResult(deviceProfile, umbrellaCallbackResult);
                                    target.State.Value = UIState.Finished;
                                    // The final callback result is mapped to a ResultType, and the
                                    // raw result is kept as the row's description.
                                    target.ResultType.Value = UIStateConverter.ToResultType(umbrellaCallbackResult.Result);
                                    target.ResultDescription.Value = umbrellaCallbackResult.Result;

                                    CurrentCompletedCount.Value++;
                                    break;
                            }

                            // Cancelling stays possible only while some row is still Waiting. Once
                            // no row waits, it is switched off for good.
                            if (_canCancel.Value)
                            {
                                _canCancel.Value = ApplySettingProfileCollection.Any(
                                    p => p.State.Value == UIState.Waiting);
                            }
                        }
                    }, _cancelTokenSource.Token);
                }).ConfigureAwait(true);
            });

            // Closing the window goes through the same cancel-then-report path as the finish
            // command.
            ViewClosingCommand.Subscribe(() =>
            {
                // ウィンドウを閉じる際に、処理が継続している場合はキャンセルを試みます.
                Close();

            });

            // The command's enabled state follows _canCancel, so it becomes disabled after a
            // cancel or once no row is waiting.
            CancelCommand = _canCancel.ToReactiveCommand();
            CancelCommand.Subscribe(() => CancelApplying());

            // When the percentage reaches 100, this writes the end marker to the log and then
            // stops the application log.
            IsAllCompleted.Subscribe(isAllCompleted =>
            {
                if (isAllCompleted)
                {
                    //一括設定実行終了時のログは、目立つように記入する。
                    LogManager.WriteDevPFLog("Apply - End -");
                    LogManager.Instance.StopAppLog();
                }
            });
        }

        /// <summary>
        /// Disposes the token source after the base disposal; the source is also registered in
        /// CompositeDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cancelTokenSource.Dispose();
        }

        /// <summary>
        /// Select is deferred, so each result type is read only when the completion callback
        /// enumerates the sequence, after cancellation has been requested.
        /// </summary>
        private void Close()
        {
            // ウィンドウを閉じる際に、処理が継続している場合はキャンセルを試みます.
            CancelApplying();

            IEnumerable<Tuple<SettingProfile, ResultType>> appliedSettingProfileResults =
                ApplySettingProfileCollection.Select(e => new Tuple<SettingProfile, ResultType>(e.SettingProfile, e.ResultType.Value));

            OnApplySettingCompleted(appliedSettingProfileResults);
        }

        /// <summary>
        /// IsCanceling is raised before the lock is taken, so it changes even while a callback
        /// holds the lock. Both the command state and the token are changed under the lock, between
        /// callbacks.
        /// </summary>
        private void CancelApplying()
        {
            IsCanceling.Value = true;
            lock (this)
            {
                _canCancel.Value = false;

                _cancelTokenSource.Cancel();
            }
        }
    }
}
