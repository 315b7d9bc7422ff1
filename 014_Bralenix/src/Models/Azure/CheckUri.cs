/*
 * Checks access first to a blob URI and then to a table URI while a waiting dialog is open, shows
 * the outcome in a message box and returns true only when both succeed. ConnectionCheck opens the
 * dialog through ShowDialog on a pool thread, which marshals to the UI dispatcher. It closes the
 * dialog through CloseDialogAsync, which waits until ShowDialog has signalled _dialogStarted and
 * then pushes true into CloseSubject. A failed blob check returns false before the table is
 * checked at all.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Bralenix.Properties;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.Models.Azure
{
    public class CheckUri
    {
        /// <summary>
        /// When false, a successful table check returns true with no message; failure messages are
        /// shown either way.
        /// </summary>
        private readonly bool _showSuccessMessage;

        /// <summary>
        /// Recreated on each ConnectionCheck; CloseDialogAsync awaits it, so the close can never be
        /// sent before the dialog has started.
        /// </summary>
        private TaskCompletionSource<bool> _dialogStarted;

        public Subject<bool> CloseSubject { get; }

        public CheckUri(bool showSuccessMessage = true, Subject<bool> closeSubject = null)
        {
            _showSuccessMessage = showSuccessMessage;
            // A subject passed in by the caller is kept, so the caller holds the same subject that
            // closes the dialog.
            CloseSubject = closeSubject ?? new Subject<bool>();
        }

        public async Task<bool> ConnectionCheck(string blobUri, string tableUri, ConfigurationControl config)
        {
            _dialogStarted = new TaskCompletionSource<bool>();
            _ = Task.Run(() => { ShowDialog(); });

            // The first result is subscribed to before the check starts, so a result pushed while
            // CheckAccessToBlob runs is still caught.
            var blobCheckTask = DbModule.Current.CheckBlobUrlSubject.FirstAsync().ToTask();
            PlatformAccess.Instance.CheckAccessToBlob(blobUri, config.SectionProxy);

            var blobCheck = await blobCheckTask;

            // 接続結果が失敗だった場合
            if (blobCheck.Item1 != Umbrella.Common.Util.Azure.AzureCommon.AccessCheckResult.Success)
            {
                // 接続中メッセージを非表示
                await CloseDialogAsync();

                // For an unlisted result the tuple stays at its default: its null text adds
                // nothing to the message, and the message type is the enum default. Only the first
                // line of the detail is shown, e.g. "timeout\nmore" gives "timeout".
                MessageUtil.AccessCheckResultMessageDict.TryGetValue(
                    blobCheck.Item1,
                    out (string, Bralenix.ViewModels.MessageDialogViewModel.MessageType) checkBlobResultkMessageParam);
                MessageUtil.ShowMessage(
                    null,
                    Resources.Common_Application_Title,
                    Resources.Message_Error_CheckAccessToAzureFailed_Blob + Environment.NewLine + Environment.NewLine
                        + checkBlobResultkMessageParam.Item1 + blobCheck.Item2.Split('\n')[0] + Environment.NewLine,
                    checkBlobResultkMessageParam.Item2);

                return false;
            }

            var tableCheckTask = DbModule.Current.CheckTableUrlSubject.FirstAsync().ToTask();
            PlatformAccess.Instance.CheckAccessToTable(tableUri, config.SectionProxy);
            var tableCheck = await tableCheckTask;

            // 接続中メッセージを非表示
            await CloseDialogAsync();

            MessageUtil.AccessCheckResultMessageDict.TryGetValue(
                tableCheck.Item1,
                out (string, Bralenix.ViewModels.MessageDialogViewModel.MessageType) checkTableResultkMessageParam);

            // 成功
            if (tableCheck.Item1 == Umbrella.Common.Util.Azure.AzureCommon.AccessCheckResult.Success)
            {
                if (_showSuccessMessage)
                {
                    MessageUtil.ShowMessage(
                        null,
                        Resources.Common_Application_Title,
                        checkTableResultkMessageParam.Item1,
                        checkTableResultkMessageParam.Item2);
                }

                return true;
            }

            // 失敗
            MessageUtil.ShowMessage(
                null,
                Resources.Common_Application_Title,
                Resources.Message_Error_CheckAccessToAzureFailed_Table + Environment.NewLine + Environment.NewLine
                    + checkTableResultkMessageParam.Item1 + tableCheck.Item2.Split('\n')[0] + Environment.NewLine,
                checkTableResultkMessageParam.Item2);
            return false;
        }

        private void ShowDialog()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _dialogStarted.TrySetResult(true);
                // The start signal is set before the dialog call, so a waiting closer is not held
                // up by that call.
                new Services.MainWindowService().ShowWaitingDialog(CloseSubject, true);
            });
        }

        private async Task CloseDialogAsync()
        {
            await _dialogStarted.Task;
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => CloseSubject.OnNext(true)));
        }
    }
}
