/*
 * Base class for tasks that apply a setting file to a target device. The constructor fixes the
 * setting data, the apply options, the progress callback and the user-data flag. Result,
 * RebootRequired, CommunicationPort and ApplyingSettingData have protected setters, so subclasses
 * fill them in while applying. Each subclass also supplies the follow-up step through
 * CreateFinalizeApplyTask. Log lines go through WriteLogAsync to whichever sink the options carry.
 */
using System;
using System.Threading.Tasks;

using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    public abstract class ApplySettingCommonTask : SettingTask
    {
        /// <summary>
        /// NeedWaitTime returns the negation of this flag. Nothing here assigns it, so it stays
        /// false and NeedWaitTime stays true unless a subclass sets it.
        /// </summary>
        protected bool _skipVerify;

        /// <summary>
        /// Taken from the constructor's optional argument, so it is false unless a caller asks for
        /// user-data processing.
        /// </summary>
        protected internal bool _needUserDataProcess;

        /// <summary>
        /// 反映用の設定データ.
        /// </summary>
        protected readonly SettingFileData _settingFileData;

        /// <summary>
        /// 状態を通知するためのCallback.
        /// </summary>
        protected readonly Action<ApplyProgress> _stateCallback;

        /// <summary>
        /// 反映しようとしているSettingDataを返します.
        /// </summary>
        public SettingData ApplyingSettingData { get; protected set; }

        /// <summary>
        /// 反映データの長さを返します.
        /// </summary>
        public int SendDataLength { get; set; }

        /// <summary>
        /// ApplyCommand処理の結果を返します.
        /// </summary>
        public ApplyResult Result { get; protected set; }

        /// <summary>
        /// 再起動が必要かどうかを返します.
        /// </summary>
        /// <remarks>ApplyCommand実行後に有効となります。</remarks>
        public bool RebootRequired { get; protected set; }

        /// <summary>
        /// 使用する通信ポート.
        /// </summary>
        public SettingCommunicationPort CommunicationPort { get; protected set; }

        /// <summary>
        /// ApplyOption.
        /// </summary>
        public ApplyOptions ApplyOptions { get; }

        /// <summary>
        /// 反映時の挙動.
        /// <para> SkipVerify = True の場合はApply時の検証処理を行いません. </para>
        /// </summary>
        public bool NeedWaitTime { get { return !this._skipVerify; } }

        protected ApplySettingCommonTask(DeviceProfile device, SettingFileData settingFileData, ApplyOptions option, Action<ApplyProgress> stateCallback, bool needUserDataProcess = false) : base(device)
        {
            this.TargetDevice = device;
            this._settingFileData = settingFileData;
            this.ApplyOptions = option;
            this._stateCallback = stateCallback;
            _needUserDataProcess = needUserDataProcess;
        }


        /// <summary>
        /// Apply完了時の対応。各モデルのFinalizeApplyCommonTaskを記述する
        /// </summary>
        public abstract FinalizeApplyCommonTask CreateFinalizeApplyTask(bool needToWaitForDeviceReady, bool needUserDataProcess = false);

        /// <summary>
        /// The Recorder takes priority. If both sinks are set, only the Recorder gets the line. If
        /// neither is set, the line is dropped without error. ConfigureAwait(false) keeps the
        /// continuation off any captured context.
        /// </summary>
        protected async Task WriteLogAsync(SettingLogger.LogLevel level, string log)
        {
            if (this.ApplyOptions.Recorder != null)
            {
                this.ApplyOptions.Recorder.RecordLine(level, log);
            }
            else if (this.ApplyOptions.Logger != null)
            {
                await this.ApplyOptions.Logger.WriteLineAsync(level, log).ConfigureAwait(false);
            }
        }
    }
}
