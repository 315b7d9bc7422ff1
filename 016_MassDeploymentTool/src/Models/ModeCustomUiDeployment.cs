/*
 * Implements a management mode that sends a custom UI file to the selected devices together with a
 * lock password. The UI binds CustomUiFilePath and LockPassword. CanExecute enables the apply
 * button only when the password has at least 8 characters and a path is set. Execute reduces the
 * selected profiles to device data and opens the progress dialog. The dialog's work delegate
 * starts CustomUiDeploymentAsync, which passes both property values and the SNMP and
 * target-address settings to the deploy call on the thread pool. When the dialog reports success,
 * the per-profile results go to the callback given to the constructor, and Dispose releases both
 * reactive properties.
 */
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.CustomUiDeploy;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// カスタムUI送信のManagement Modeクラスを表します。
    /// </summary>
    public class ModeCustomUiDeployment : MassDeploymentTool.Models.IMode, IDisposable
    {
        /// <summary>
        /// 適用処理が完了したときに実行されるアクションを表す<see cref="Action"/>オブジェクト。
        /// </summary>
        private Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted;

        /// <summary>
        /// <see cref="ModeCustomUiDeployment"/>クラスの新しいインスタンスを取得します。
        /// </summary>
        /// <param name="OnApplySettingCompleted">
        /// 適用処理が完了したときに実行するデリゲート。
        /// </param>
        public ModeCustomUiDeployment(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted)
        {
            // Stored as given and invoked only from Execute, and only when the progress dialog
            // reports success.
            this.OnApplySettingCompleted = OnApplySettingCompleted;
        }

        /// <summary>
        /// Management Modeの名称を取得します。
        /// </summary>
        public string ModeName => Resources.MODE_NAME_SEND_CUI;

        /// <summary>
        /// Management Modeで表示するコマンドラベルを取得します。
        /// </summary>
        public string CommandName => Resources.MODE_EXECUTE_BUTTON_SEND;

        /// <summary>
        /// 取得する値は、このModeでSettingファイルを扱わない値です。
        /// </summary>
        public bool IsTreatSettingFile => false;

        /// <summary>
        /// 取得する値は、このModeで送信ファイルを扱わない値です。
        /// </summary>
        public bool IsTreatSendingFile => false;

        /// <summary>
        /// 取得する値は、このModeでデバイスパスワードを扱う値です。
        /// </summary>
        public bool IsTreatDevicePassword => true;

        /// <summary>
        /// ログ出力先のファイル名を作成するのに使用する文字列を取得します。
        /// </summary>
        public string LogFileNamePrefix => "CustomUIDeploy";

        /// <summary>
        /// 指定したデータがこのModeで扱い可能な型であることを判定します。
        /// </summary>
        /// <param name="settingProfile">当該Mode内で扱う設定ファイル情報を含んだデータ。</param>
        /// <returns>指定したデータはこのModeで扱い可能な型であるかを示す値。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="settingProfile"/>がnullです。</exception>
        public bool IsSupport(SettingProfile settingProfile)
        {
            // A null profile is treated as an argument error rather than as unsupported data, so
            // it throws instead of returning false.
            if (settingProfile == null)
            {
                throw new ArgumentNullException(nameof(settingProfile));
            }

            // A profile whose Profile is null counts as supported, so such entries stay in the
            // list; otherwise the device's CustomUiSupport flag decides. Execute drops the
            // null-Profile entries later, before sending.
            return settingProfile.Profile == null || settingProfile.Profile.Device.CustomUiSupport;
        }

        /// <summary>
        /// Management Modeの適用ボタンを押下できる状態かどうかを取得します。
        /// </summary>
        public bool CanExecute
        {
            get
            {
                // The null-conditional chain turns a missing property or value into a null
                // comparison, which is false, so the button stays disabled. For example, a
                // 7-character password gives false, and an 8-character one with a non-empty path
                // gives true.
                return this.LockPassword?.Value?.Length >= 8 &&
                    !string.IsNullOrEmpty(this.CustomUiFilePath.Value);
            }
        }

        /// <summary>
        /// Management Modeの適用ボタン処理の実行前に行う処理を実装する場合は、処理を実行する前に実施したい処理を実装します。
        /// </summary>
        /// <param name="profiles">
        /// 適用の対象メンバー。
        /// </param>
        /// <returns>処理結果が成功の場合はtrue、失敗の場合はfalse。</returns>
        public (bool, string) PreExecute(IEnumerable<SettingProfile> profiles)
        {
            // This mode needs no pre-check, so it always reports success with no message.
            return (true, null);
        }

        /// <summary>
        /// Management Modeの適用ボタン押下時の処理を実行します。
        /// </summary>
        /// <param name="profiles">
        /// 適用の対象メンバー。
        /// </param>
        /// <returns>処理結果全て成功の場合は<see cref="ResultCode.Success"/>、全て失敗または一部失敗かつ一部成功もしくはキャンセルの場合は<see cref="ResultCode.Success"/>以外を示す値。
        /// 及び<see cref="ResultCode.Failure"/>場合の失敗理由のメッセージ文字列。</returns>
        public (bool, string) Execute(IEnumerable<SettingProfile> profiles)
        {
            // Profiles without device data are skipped and the remaining devices must pass
            // IsValidForMdt. The query is deferred, so the filtering runs when the deploy call
            // enumerates it, not here.
            IEnumerable<DeviceData> deviceData = profiles.Where(p => p.Profile != null).Select(p => p.Profile.Device).Where(d => d.IsValidForMdt());

            // Read once here and captured by the work delegate, so the background task keeps this
            // instance even if the service's property is later reassigned.
            ConfigurationControl config = MassDeploymentTool.Models.ApplicationService.Instance.ConfigurationControl;

            // The dialog receives every profile, including those skipped above. The work delegate
            // only starts CustomUiDeploymentAsync and returns without awaiting it; per-device
            // outcomes travel through callbackAction.
            ResultInfo<IEnumerable<Tuple<SettingProfile, ResultType>>> result = ApplyProgressWindowService.ShowDialog(profiles, (callbackAction, cancellationToken) => { this.CustomUiDeploymentAsync(callbackAction, deviceData, config, cancellationToken).ConfigureAwait(true); }, ModeName, ProgressMessages.ForSend, false, null);
            // When IsSuccess is false, the completion callback is skipped and no results are
            // passed on.
            if (result.IsSuccess)
            {
                OnApplySettingCompleted(result.Value);
            }

            // The return value is the same whatever the dialog result, so callers see per-device
            // outcomes only through OnApplySettingCompleted.
            return (true, null);
        }

        /// <summary>
        /// カスタムUI送信動作を実行します。
        /// </summary>
        /// <param name="callbackAction">カスタムUIデータを送る処理の結果通知用のデリゲート。</param>
        /// <param name="deviceData" >カスタムUI送信対象のデバイスの情報配列</param>
        /// <param name="config" >国際化設定情報</param>
        /// <param name="cancellationToken" >カスタムUI送信処理のキャンセルを行うためのトークン</param>
        /// <returns>一連の処理動作を表す task オブジェクト。 </returns>
        protected virtual Task CustomUiDeploymentAsync(
            Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceData,
            ConfigurationControl config,
            CancellationToken cancellationToken)
        {
            // The check runs before Task.Run, so a null config throws synchronously to the caller
            // instead of faulting the returned task.
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // Because the token is passed to Task.Run, a token already cancelled causes a
            // cancelled task without running the body. The same token also goes to the deploy call
            // for cancellation while it works.
            return Task.Run(async () =>
           {
               // CustomUiFilePath.Value and LockPassword.Value are read when this body runs on the
               // thread pool, not when Execute is called, so the values present at that moment are
               // the ones sent.
               await CustomUiDeploy.SetCustomUiData(
                   callbackAction,
                   deviceData,
                   CustomUiFilePath.Value,
                   LockPassword.Value,
                   false,
                   30,
                   config.SectionSnmp.ConvertToSnmpConfig(),
                   cancellationToken,
                   config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                   1000).ConfigureAwait(false);
           }, cancellationToken);
        }

        #region IDisposable Support

        /// <summary>
        /// CustomUIファイルのパスを表すプロパティ
        /// </summary>
        public ReactiveProperty<string> CustomUiFilePath { get; set; } = new ReactiveProperty<string>();

        /// <summary>
        /// CustomUIファイルのロック／アンロックに使用するパスワードを表すプロパティ
        /// </summary>
        public ReactiveProperty<string> LockPassword { get; set; } = new ReactiveProperty<string>();

        /// <summary>
        /// Follows the standard dispose pattern: disposing is true when called from Dispose(), and
        /// the disposedValue flag turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The reactive properties are released only on the Dispose() path. CanExecute
                    // and the deploy call read their values, so they are unusable afterward.
                    CustomUiFilePath.Dispose();
                    LockPassword.Dispose();
                }

                // Set even when disposing is false, so a later Dispose() call will not release the
                // properties.
                disposedValue = true;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run a finalizer for this object once the managed
            // cleanup above is done.
            GC.SuppressFinalize(this);
        }
        #endregion

        #endregion
    }
}
