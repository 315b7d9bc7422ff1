/*
 * Wraps each management-server request made by ServerConnect and turns its raw HTTP result into a
 * response entity plus a ServerControllerStatus. Every public request method waits synchronously
 * on the ServerConnect task through Result. It then passes the body and HTTP status code to
 * MakeReturnData, which deserializes a 200 response and maps other codes to proxy or connection
 * errors. ServerStatusResultCheck and ConvertCalBackResult then interpret that status for callers.
 * The first logs the server's messages and decides pass or fail, and the second maps the status
 * onto a CallbackResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.PF.BusinessLogic.LightSolution;

namespace Umbrella.PF.Control.LightSolution.Server
{
    /// <summary>
    /// ライトソリューション管理サーバ通信制御クラスです。
    /// </summary>
    public static class ServerController
    {
        #region private methods

        /// <summary>
        /// サーバ通信実行結果データを生成します。
        /// </summary>
        /// <param name="body">実行結果MessageBody</param>
        /// <param name="httpStatusCode">実行時HTTPステータスコード</param>
        /// <returns>サーバ通信実行結果データ</returns>
        private static Tuple<ResponseItemData, ServerControllerStatus> MakeReturnData(string body, int httpStatusCode)
        {
            // InternalError is the fallback kept when a 200 response carries no Status.
            var serverStatus = ServerControllerStatus.InternalError;
            // Non-200 responses return this newly constructed entity rather than null, so callers
            // can read its members without a null check on the entity itself.
            var entity = new ResponseItemData();

            switch (httpStatusCode)
            {
                case 200:
                    // On 200 the status comes from the body's Status field, not from the HTTP
                    // code. A body without that field leaves InternalError in place.
                    entity = LsJson.ResponseDeserialize(body);
                    if(entity.Status != null)
                    {
                        serverStatus = (ServerControllerStatus)entity.Status;
                    }
                    break;

                // HTTP 407 (Proxy Authentication Required) is singled out as ProxyError.
                case 407:
                    serverStatus = ServerControllerStatus.ProxyError;
                    break;

                default:
                    // Every other code, for example 404 or 500, becomes ConnectionError and is
                    // returned with the empty entity.
                    serverStatus = ServerControllerStatus.ConnectionError;
                    break;
            }
            return new Tuple<ResponseItemData, ServerControllerStatus>(entity, serverStatus);
        }
        #endregion

        #region public methods

        /// <summary>
        /// 管理サーバへの接続確認
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <returns>サーバ通信実行結果データ</returns>
        public static Tuple<ResponseItemData, ServerControllerStatus> ServerAccess(LightSolutionCommonData commonData)
        {
            // The ServerConnect task result is a pair of response body and HTTP status code.
            // Reading Result blocks until the request completes.
            var communication = ServerConnect.AccessCheck(commonData);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// 機能選択状態の問い合わせ機能
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="devices">ライトソリューション対象のデバイス情報のリスト</param>
        /// <param name="useTmpId">仮IDを使用するか</param>
        /// <returns>サーバ通信実行結果データ</returns>       
        public static Tuple<ResponseItemData, ServerControllerStatus> GetActivatedFunctionList(LightSolutionCommonData commonData, List<LsDevice> devices, bool useTmpId = false)
        {
            // The devices and the useTmpId flag go to ServerConnect unchanged. ActivatedFunction
            // merges the returned Devices back by TempId or by activation ID.
            var communication = ServerConnect.GetActivatedFunctionList(commonData, devices, useTmpId);

            Task.WaitAll();

            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// 検証用ソリューションコードの整当性チェック
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="devices">ライトソリューション対象のデバイス情報のリスト</param>
        /// <param name="activateCds">アクティベーションコードリスト</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> ActivationCodeCheck(LightSolutionCommonData commonData, List<LsDevice> devices, List<string> activateCds)
        {
            // This overload sends the codes as a list. The overload below sends the code file
            // content as a single string.
            var communication = ServerConnect.ActivationCodeCheck(commonData, devices, activateCds);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// 検証用ソリューションコードの整当性チェック
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="devices">ライトソリューション対象のデバイス情報のリスト</param>
        /// <param name="activateCdsFile">アクティベーションコード(NGリスト付き)ファイル</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> ActivationCodeCheck(LightSolutionCommonData commonData, List<LsDevice> devices, string activateCdsFile)
        {
            var communication = ServerConnect.ActivationCodeCheck(commonData, devices, activateCdsFile);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// アクティベート対象デバイスの取得
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="devices">ライトソリューション対象のデバイス情報のリスト</param>
        /// <param name="activateCds">アクティベーションコードリスト</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> GetActivationDevices(LightSolutionCommonData commonData, List<LsDevice> devices, List<string> activateCds)
        {
            // This overload takes the list of codes. The string overload below takes the code file
            // data instead.
            var communication = ServerConnect.GetActivationDevices(commonData, devices, activateCds);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// アクティベート対象デバイスの取得
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="devices">ライトソリューション対象のデバイス情報のリスト</param>
        /// <param name="activateCdsFileData">アクティベーションコード(NGリスト付き)ファイルのデータ</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> GetActivationDevices(LightSolutionCommonData commonData, List<LsDevice> devices, string activateCdsFileData)
        {
            var communication = ServerConnect.GetActivationDevices(commonData, devices, activateCdsFileData);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// ライトソリューションアクティベート用実行コマンド取得
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="device">ライトソリューションを登録するデバイス情報</param>
        /// <param name="commandId">対象コマンドID</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> GetActivateCommand(LightSolutionCommonData commonData, LsDevice device, string commandId = "")
        {
            // The single device is wrapped in a one-element list for ServerConnect, and commandId
            // is passed through as given.
            var communication = ServerConnect.GetActivateCommand(commonData, new List<LsDevice> { device }, commandId);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// ライトソリューションアクティベート最終処理完了通知
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="devices">アクティベート対象デバイスのリスト</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> SendActivateFinish(LightSolutionCommonData commonData, List<LsDevice> devices)
        {
            // Reports completion for the whole device list in one request.
            var communication = ServerConnect.SendActivateFinish(commonData, devices);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// アクティベート結果送信
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="activateCds">アクティベーションコードリスト</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> SendActivateResult(LightSolutionCommonData commonData, List<string> activateCds)
        {
            // Sends only the codes, with no device list.
            var communication = ServerConnect.SendActivateResult(commonData, activateCds);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// アクティベート結果送信
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <param name="activateCdsFile">アクティベーションコード(NGリスト付き)ファイルのデータ</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> SendActivateResult(LightSolutionCommonData commonData, string activateCdsFile)
        {
            var communication = ServerConnect.SendActivateResult(commonData, activateCdsFile);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// アクティベートキャンセル送信   
        /// </summary>        
        /// <param name="commonData">管理サーバ接続時に必要となる定型データ</param>
        /// <returns>サーバ通信実行結果データ</returns>        
        public static Tuple<ResponseItemData, ServerControllerStatus> SendActivateCancel(LightSolutionCommonData commonData)
        {
            // Needs only the common data. No device or code is sent.
            var communication = ServerConnect.SendActivateCancel(commonData);
            return MakeReturnData(communication.Result.Item1, communication.Result.Item2);
        }

        /// <summary>
        /// サーバ通信結果ステータスがSuccessの場合のメッセージ処理
        /// </summary>
        /// <param name="sendingServerStatus">ステータス</param>
        /// <param name="content">対象文字列</param>
        /// <param name="needRecoveryErrorOk">NeedRecoveryを許容するか</param>        
        /// <returns>判定結果</returns>
        public static bool ServerStatusResultCheck(ServerControllerStatus sendingServerStatus, string content, bool needRecoveryErrorOk = false)
        {
            // Content is split on LightSolutionMain.Separator and empty pieces are dropped. Null
            // or empty content, or repeated separators, therefore log no blank lines: content
            // whose pieces are a, empty and b logs only a and b.
            var messageList = string.IsNullOrEmpty(content) ? new List<string>() : content.Split(LightSolutionMain.Separator).Where(x => !string.IsNullOrEmpty(x)).ToList();

            switch (sendingServerStatus)
            {
                case ServerControllerStatus.Success:
                    // Success logs each message at Inform level and passes.
                    messageList.ForEach(x => Umbrella.Common.Log.Logger.Inform(LogCategory.LightSolution, $"{sendingServerStatus}: {x}"));
                    return true;

                case ServerControllerStatus.NeedRecovery:
                    // NeedRecovery passes only when the caller allows it. Its messages are logged
                    // as errors only when it is not allowed.
                    if(!needRecoveryErrorOk)
                    {
                        messageList.ForEach(x => Umbrella.Common.Log.Logger.Error(LogCategory.LightSolution, $"{sendingServerStatus}: {x}"));
                    }

                    return needRecoveryErrorOk;

                case ServerControllerStatus.ConnectionError:
                    // A connection error ignores the content and logs one fixed line.
                    Umbrella.Common.Log.Logger.Error(LogCategory.LightSolution, "Activation server connection error.");
                    return false;

                default:
                    // All remaining statuses, such as InternalError, ProxyError or the code
                    // errors, log each message as an error and fail.
                    messageList.ForEach(x => Umbrella.Common.Log.Logger.Error(LogCategory.LightSolution, $"{sendingServerStatus}: {x}"));
                    return false;
            }
        }

        /// <summary>
        /// サーバ通信結果ステータスがSuccess以外をCallbackResultに変換
        /// </summary>
        /// <param name="sendingServerStatus">サーバー通信結果ステータス</param>
        /// <param name="inputResult">CallbackResult</param>
        /// <param name="needRecoveryErrorOk">NeedRecoveryを許容するか</param>        
        /// <returns>CallbackResult</returns>
        public static CallbackResult ConvertCalBackResult(ServerControllerStatus sendingServerStatus, CallbackResult inputResult, bool needRecoveryErrorOk)
        {
            // Any input other than Success or Faile is returned unchanged whatever the server
            // status. For example, NoResponse in gives NoResponse out.
            if(inputResult != CallbackResult.Success && inputResult != CallbackResult.Faile)
            {
                return inputResult;
            }

            switch (sendingServerStatus)
            {
                case ServerControllerStatus.Success:
                    // Success keeps the caller's own Success or Faile.
                    return inputResult;

                case ServerControllerStatus.NeedRecovery:
                    // NeedRecovery keeps the input when allowed and otherwise becomes
                    // NotSupported.
                    return needRecoveryErrorOk ? inputResult : CallbackResult.NotSupported;

                case ServerControllerStatus.TempIdError:
                    // For example, Success in with TempIdError gives LsSessionTimeout.
                    return CallbackResult.LsSessionTimeout;

                case ServerControllerStatus.CodeMissing:
                    // Missing codes, invalid codes and high-invalid codes all map to
                    // LsLicenseError.
                    return CallbackResult.LsLicenseError;

                case ServerControllerStatus.NoActivateDevices:
                    return CallbackResult.NotSupported;

                case ServerControllerStatus.ConnectionError:
                    return CallbackResult.ServerConnectionError;

                case ServerControllerStatus.UnauthorizedAccessError:
                    return CallbackResult.LsUnauthorizedAccessError;

                case ServerControllerStatus.InvalidCodeError:
                case ServerControllerStatus.InvalidCodeHighError:
                    return CallbackResult.LsLicenseError;

                default:
                    // Any status not listed above, including InternalError and ProxyError, becomes
                    // NotSupported.
                    return CallbackResult.NotSupported;
            }
        }
        #endregion
    }
}
