/*
 * Holds the settings-file path and password for one certificate profile row. When notified of a
 * result, it keeps any earlier non-empty result detail if the base handler returns false.
 */
using Umbrella.PF.BusinessLogic.Deploy.Mapply;


namespace SettingCommand {
    /// <summary>certコマンドのプロパティ解析クラス</summary>
    internal class McertProfile : McommonProfile {
        /// <summary>証明書ファイルのパス</summary>
        internal string FilePath { get; set; } = "";
        /// <summary>証明書ファイルの デバイスのメンテナンス情報を書き込むときに使用するメンテナンスパスワード</summary>
        internal string Password { get; set; } = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="values"></param>
        internal McertProfile(string[] values = null) : base(values) { }
        /// <summary>
        /// デバイス検索、API実行結果通知
        /// </summary>
        /// <param name="result"></param>
        /// <param name="isRecordedTime"></param>
        /// <returns></returns>
        public override bool OnNotify(Umbrella.Common.Data.Result.CallbackResult result, bool isRecordedTime) {
            // The detail is saved before the base call so that it can be put back below.
            string preResultStatusDetails = ResultObject.ResultDetail;
            if(base.OnNotify(result, isRecordedTime)) {
                return true;
            }
            // Only a non-empty earlier detail is restored. If it was null or empty, whatever the
            // base handler left stays in place.
            if(!string.IsNullOrEmpty(preResultStatusDetails)) {
                ResultObject.ResultDetail = preResultStatusDetails;
            }
            // Both paths return true, so callers of this override never receive false.
            return true;
        }
    }
}
