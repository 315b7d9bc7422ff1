namespace Umbrella.Common.Update
{
    /// <summary>
    /// アプリケーション最新取得の結果
    /// </summary>
    public enum ApplicationUpdateResult
    {
        /// <summary>
        /// アップデートがある
        /// </summary>
        UpdateExist,

        /// <summary>
        /// アップデートはない
        /// </summary>
        UpdateNotExist,

        /// <summary>
        /// サーバー接続でエラーがあった
        /// </summary>
        ConnectionError,

        /// <summary>
        /// 内部エラー
        /// </summary>
        InternalError,

        // the names 014 and the mass deployment tool (016) give them
        Update = UpdateExist,
        NotUpdate = UpdateNotExist,
        NoLatest = UpdateNotExist,
    }
}
