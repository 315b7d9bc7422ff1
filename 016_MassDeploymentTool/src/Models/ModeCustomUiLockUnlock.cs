/*
 * Implements a management mode that locks or unlocks writing of the custom UI on the selected
 * devices. IsLock chooses the direction and, through the private targetPassword, which of
 * LockPassword or UnlockPassword is used, so CanExecute and the lock call see the same password.
 * For example, with IsLock false and an 8-character UnlockPassword, the button is enabled whatever
 * LockPassword holds. IsLock starts as true, so lock is the default. Execute filters the profiles
 * down to valid devices, opens the progress dialog and lets its work delegate start
 * CustomUiLockUnlockAsync on the thread pool. A successful dialog hands the per-profile results to
 * the constructor's callback.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.CustomUiDeploy;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using ApplicationServiceMdt = MassDeploymentTool.Models.ApplicationService;


namespace MassDeploymentTool.Models
{
    /// <summary>
    /// カスタムUIロック／アンロックのManagement Modeクラスを表します。
    /// </summary>
    public class ModeCustomUiLockUnlock : MassDeploymentTool.Models.IMode, IDisposable
    {
        /// <summary>
        /// 適用処理が完了したときに実行されるアクションを表す<see cref="Action"/>オブジェクト。
        /// </summary>
        private Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted;

        /// <summary>
        /// <see cref="ModeCustomUiLockUnlock"/>クラスの新しいインスタンスを取得します。
        /// </summary>
        /// <param name="OnApplySettingCompleted">
        /// 適用処理が完了したときに実行するデリゲート。
        /// </param>
        public ModeCustomUiLockUnlock(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted)
        {
            // Kept as given; Execute calls it only when the progress dialog succeeds.
            this.OnApplySettingCompleted = OnApplySettingCompleted;
        }


        /// <summary>
        /// Management Modeの名称を取得します。
        /// </summary>
        public string ModeName => Resources.MODE_NAME_CUI_WRITE_LOCK;

        /// <summary>
        /// Management Modeで表示するコマンドラベルを取得します。
        /// </summary>
        public string CommandName => Resources.MODE_EXECUTE_BUTTON_APPLY;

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
        /// ターゲットパスワードを表すプロパティです。
        /// <para>ロックの場合は<see cref="LockPassword"/>、アンロックの場合は<see cref="UnlockPassword"/>を取得します。
        /// </para>
        /// </summary>
        private string targetPassword => this.IsLock.Value ? this.LockPassword.Value : this.UnlockPassword.Value;


        /// <summary>
        /// ロックフラグを表すプロパティです。<para>true:ロック,false かつ : アンロック </para>
        /// </summary>
        public ReactiveProperty<bool> IsLock { get; set; } = new ReactiveProperty<bool>(true, ReactivePropertyMode.Default);

        /// <summary>
        /// CustomUIファイルのロック時に使用するパスワードを表すプロパティです。
        /// </summary>
        public ReactiveProperty<string> LockPassword { get; set; } = new ReactiveProperty<string>();

        /// <summary>
        /// CustomUIファイルのアンロック時に使用するパスワードを表すプロパティです。
        /// </summary>
        public ReactiveProperty<string> UnlockPassword { get; set; } = new ReactiveProperty<string>();


        /// <summary>
        /// ログ出力先のファイル名を作成するのに使用する文字列を取得します。
        /// </summary>
        public string LogFileNamePrefix => "CustomUILock";

        /// <summary>
        /// 指定したデータがこのModeで扱い可能な型であることを判定します。
        /// </summary>
        /// <param name="settingProfile">当該Mode内で扱う設定ファイル情報を含んだデータ。</param>
        /// <returns>指定したデータはこのModeで扱い可能な型であるかを示す値。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="settingProfile"/>がnullです。</exception>
        public bool IsSupport(SettingProfile settingProfile)
        {
            // Null is rejected as an argument error instead of being reported as unsupported.
            if (settingProfile == null)
            {
                throw new ArgumentNullException(nameof(settingProfile));
            }

            // Entries with no Profile pass as supported and are later excluded from the device
            // list by Execute; otherwise the device's CustomUiSupport flag decides.
            return settingProfile.Profile == null || settingProfile.Profile.Device.CustomUiSupport;
        }

        /// <summary>
        /// Management Modeの適用ボタンを押下できる状態かどうかを取得します。
        /// </summary>
        public bool CanExecute => (this.targetPassword?.Length >= 8);

        /// <summary>
        /// Management Modeの適用ボタン処理の実行前に行う処理を実装する場合は、処理を実行する前に実施したい処理を実装します。
        /// </summary>
        /// <param name="profiles">
        /// 適用の対象メンバー。
        /// </param>
        /// <returns>処理結果が成功の場合はtrue、失敗の場合はfalse。</returns>
        public (bool, string) PreExecute(IEnumerable<SettingProfile> profiles)
        {
            // This mode has nothing to check beforehand, so it always returns success with no
            // message.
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
            // Deferred query: profiles with a null Profile are dropped and each remaining device
            // must pass IsValidForMdt, with the filtering done when the lock call enumerates it.
            IEnumerable<DeviceData> deviceData = profiles.Where(p => p.Profile != null).Select(p => p.Profile.Device).Where(d => d.IsValidForMdt());

            // Captured by the work delegate, so the background task uses this instance even if the
            // service's property is later reassigned.
            var config = ApplicationServiceMdt.Instance.ConfigurationControl;

            // The dialog gets every profile, while the work delegate only starts
            // CustomUiLockUnlockAsync and returns without awaiting it; progress for each device
            // arrives through callbackAction.
            ResultInfo<IEnumerable<Tuple<SettingProfile, ResultType>>> result = ApplyProgressWindowService.ShowDialog(profiles, (callbackAction, cancellationToken) => { this.CustomUiLockUnlockAsync(callbackAction, deviceData, config, cancellationToken).ConfigureAwait(true); }, ModeName, ProgressMessages.ForApply, false, null);
            // A false IsSuccess skips the completion callback, so no results reach the caller of
            // the constructor.
            if (result.IsSuccess == true)
            {
                OnApplySettingCompleted(result.Value);
            }
            // The result is fixed regardless of the dialog outcome; per-device results travel only
            // through the completion callback.
            return (true, null);
        }


        /// <summary>
        /// カスタムUIロック／アンロック を実行します。
        /// </summary>
        /// <param name="callbackAction">カスタムUIロック／アンロック の処理の結果通知用のデリゲート。</param>
        /// <param name="deviceData">カスタムUIロック／アンロック 送信対象のデバイスの情報配列</param>
        /// <param name="config">国際化設定情報</param>
        /// <param name="cancellationToken">カスタムUIロック／アンロック のキャンセルを行うためのトークン</param>
        /// <returns>一連の処理動作を表す task オブジェクト。 </returns>
        protected virtual Task CustomUiLockUnlockAsync(
            Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceData,
            ConfigurationControl config,
            CancellationToken cancellationToken)
        {
            // Checked before Task.Run, so a null config throws to the caller directly rather than
            // inside the returned task.
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // With the token given to Task.Run, a token cancelled before scheduling yields a
            // cancelled task without running the body.
            return Task.Run(async () =>
            {
                // IsLock.Value and targetPassword are read when this body runs, so the direction
                // and password sent match the properties at that moment. The 30 and 1000 arguments
                // come after the target-address flag here, an order that differs from the deploy
                // call in the send mode.
                await CustomUiDeploy.SetCustomUiDataWriteLock(callbackAction, deviceData,
                    this.IsLock.Value,
                    this.targetPassword,
                    false,
                    config.SectionSnmp.ConvertToSnmpConfig(),
                    cancellationToken,
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                    30, 1000).ConfigureAwait(false);
            }, cancellationToken);
        }

        #region IDisposable Support

        /// <summary>
        /// Standard dispose pattern: disposing is true from Dispose(), and disposedValue makes any
        /// second call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // All three reactive properties are released only on the Dispose() path.
                    // targetPassword and CanExecute read them, so they are unusable afterward.
                    IsLock.Dispose();
                    LockPassword.Dispose();
                    UnlockPassword.Dispose();
                }

                // Set on both paths, so after Dispose(false) a later Dispose() releases nothing.
                disposedValue = true;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization once the managed cleanup above has run.
            GC.SuppressFinalize(this);
        }
        #endregion

        #endregion
    }
}
