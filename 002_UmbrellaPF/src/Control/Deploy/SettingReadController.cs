/*
 * Reads a local file's bytes, sends them to the target device through
 * SettingCommunicator.Retrieve, and returns the device's reply wrapped in a ReadResult. Execute
 * runs this on the thread pool and reports Started, Sending and Finished through the callback.
 * Failures inside its try block become Error or Canceled results rather than exceptions. Every
 * run, however it ends, removes the session object keyed by ReadOptions.ReadID and logs an end
 * marker. Log lines go to a per-device debugger instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// SNMP deploy data を読み込むために利用する通信制御クラスです。
    /// </summary>
    public class SettingReadController
    {
        /// <summary>
        /// Execute overwrites this device's Interface.CommunicationPort before sending;
        /// WriteDebugLog skips logging when it is null.
        /// </summary>
        readonly DeviceProfile _targetDevice;
        readonly string _filePath;
        readonly ReadOptions _readOptions;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="device">ターゲットのデバイス</param>
        /// <param name="file">読み込み対象ファイルパス</param>
        /// <param name="options">読み込み時のオプション</param>
        public SettingReadController(DeviceProfile device, string file, ReadOptions options = null)
        {
            this._targetDevice = device;
            this._filePath = file;
            // Without options, a fresh ReadOptions supplies a new GUID ReadID and the enum's
            // default CommunicationMode.
            this._readOptions = options ?? new ReadOptions();
        }

        /// <summary>
        /// SNMP Deploy Data の読み込みを実行
        /// </summary>
        /// <param name="stateCallback">状態変更時のコールバック</param>
        /// <param name="ct">読み込みキャンセル用のトークン</param>
        /// <returns>読み込み結果</returns>
        public async System.Threading.Tasks.Task<ReadResult> Execute(Action<ReadProgress> stateCallback, CancellationToken ct)
        {
            // Task.Run moves the blocking file read and the synchronous stateCallback onto a pool
            // thread, so a UI subscriber must marshal back to its own thread itself.
            return await System.Threading.Tasks.Task.Run(async () =>
            {
                await WriteDebugLog(SettingLogger.LogLevel.Information, $"**** Start Read ****").ConfigureAwait(false);

                // One list serves every return path; Done and Canceled results both carry it
                // empty.
                List<SettingErrorInfo> errors = new List<SettingErrorInfo>();

                try
                {
                    stateCallback(new ReadProgress(ReadProgress.StateType.Started));

                    // A missing file returns Error with FileNotFound carrying the path, before
                    // Sending is ever reported; the finally block still cleans up.
                    if (!File.Exists(_filePath))
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Trace, $"[File Check] {_filePath} is not found.").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.FileNotFound, _filePath));
                        return new ReadResult(ReadResult.ResultType.Error, null, errors);
                    }
                    // Cancellation is checked only here and after the reply, and the token is also
                    // handed to Retrieve; any resulting OperationCanceledException becomes a
                    // Canceled result.
                    ct.ThrowIfCancellationRequested();

                    stateCallback(new ReadProgress(ReadProgress.StateType.Sending));

                    // The whole file is loaded into memory; it is the payload sent to the device,
                    // not the data that is returned.
                    byte[] data = File.ReadAllBytes(_filePath);
                    await WriteDebugLog(SettingLogger.LogLevel.Trace, $"[Data Retrieve] Start data retrieving...").ConfigureAwait(false);
                    await WriteDebugLog(SettingLogger.LogLevel.Information, $"[Data Retrieve] Data.Length : {data.Length}").ConfigureAwait(false);

                    // Secure mode is rejected only when the device also supports the data port;
                    // the NotSupportedException falls into the general catch and becomes
                    // Error/Other with its message.
                    if (_readOptions.CommunicationMode == SettingCommunicationMode.SecureConnection 
                        && await PhoenixPortController.IsDataPortSupported(_targetDevice).ConfigureAwait(false))
                    {
                        throw new System.NotSupportedException("Sorry... Currently sucure port has not supported this request.");
                    }
                    // 通信モードが指定されている場合はデバイスが対象としていることが前提なのでチェック処理をスキップ
                    _targetDevice.Interface.CommunicationPort = await SettingUtils.CheckCommunicationPort(_targetDevice, null, _readOptions.CommunicationMode);

                    // データ読み込み
                    var reply = await new SettingCommunicator(5000).Retrieve(_targetDevice, data, ct).ConfigureAwait(false);

                    // Only a null reply counts as a transfer failure; an empty byte array passes
                    // through as a Done result.
                    if (reply.Bytes == null)
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Trace, $"[Data Retrieve] Data retrieve has failed.").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, "Communication Error"));
                        return new ReadResult(ReadResult.ResultType.Error, null, errors);
                    }
                    // Cancellation here discards bytes already received and reports Canceled
                    // instead of Done.
                    ct.ThrowIfCancellationRequested();

                    stateCallback(new ReadProgress(ReadProgress.StateType.Finished));
                    await WriteDebugLog(SettingLogger.LogLevel.Information, $"Read has successfully completed.").ConfigureAwait(false);

                    // Success returns the device's reply bytes and the still-empty error list.
                    return new ReadResult(ReadResult.ResultType.Done, reply.Bytes, errors);
                }
                catch (OperationCanceledException e)
                {
                    // This catch sits before the general one so cancellation, including
                    // TaskCanceledException which derives from OperationCanceledException, is
                    // reported as Canceled with no error entry rather than as Other.
                    await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                    return new ReadResult(ReadResult.ResultType.Canceled, null, errors);
                }
                catch (Exception e)
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                    return new ReadResult(ReadResult.ResultType.Error, null, errors);
                }
                finally
                {
                    // セッションオブジェクトのクリーンアップを行う
                    PhoenixSessionManager.Instance.RemoveSessionObject(_readOptions.ReadID);

                    // The finally block runs after each return above, so the end marker is logged
                    // even for early Error results.
                    await WriteDebugLog(SettingLogger.LogLevel.Information, $"**** End Read ****").ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// ログ保存を行う
        /// </summary>
        /// <param name="level"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task WriteDebugLog(SettingLogger.LogLevel level, string log)
        {
            // Devices are the key into SettingDebugger.Instance, so each device writes to its own
            // log.
            if (_targetDevice != null)
            {
                await SettingDebugger.Instance[_targetDevice].WriteLineAsync(level, log).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// 読み込み結果を返すクラス
    /// </summary>
    public class ReadResult
    {
        /// <summary>
        /// 読み込み結果の種類を表す列挙体
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// 正常終了
            /// </summary>
            Done,

            /// <summary>
            /// エラー
            /// </summary>
            Error,

            /// <summary>
            /// 処理キャンセル
            /// </summary>
            Canceled
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">読み込みの結果</param>
        /// <param name="data">読み込んだ結果</param>
        /// <param name="errors">エラー情報</param>
        public ReadResult(ResultType result, byte[] data, List<SettingErrorInfo> errors)
        {
            // Result and Errors are fixed after construction while Data stays settable; Error and
            // Canceled results are built with null Data.
            Result = result;
            Data = data;
            Errors = errors;
        }

        /// <summary>
        /// 読み込んだデータをbyte[]で保存する
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 読み込みの結果を保存する
        /// </summary>
        public ResultType Result { get; }

        /// <summary>
        /// エラー情報を保存する
        /// </summary>
        public List<SettingErrorInfo> Errors { get; }
    }

    /// <summary>
    /// 読み込みの進捗情報
    /// </summary>
    public class ReadProgress
    {
        /// <summary>
        /// 進捗情報の状態を表す列挙体
        /// </summary>
        public enum StateType
        {
            /// <summary>
            /// 開始
            /// </summary>
            Started,

            /// <summary>
            /// 送信中
            /// </summary>
            Sending,

            /// <summary>
            /// 完了
            /// </summary>
            Finished
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="state">読み込み状態</param>
        public ReadProgress(StateType state)
        {
            // Progress objects are immutable; Execute creates a new one for each state change.
            State = state;
        }

        /// <summary>
        /// 現時点の状態
        /// </summary>
        public StateType State { get; }
    }

    /// <summary>
    /// 読み込み時のオプション
    /// </summary>
    public class ReadOptions
    {
        /// <summary>
        /// 読み込み時の一意識別ID (初期状態でGUIDを格納する)
        /// </summary>
        public string ReadID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 通信モード指定 (指定時にデバイスの設定が許す限り強制的に利用する通信達方式を切り替える。)
        /// </summary>
        public SettingCommunicationMode CommunicationMode { get; set; }
    }
}
