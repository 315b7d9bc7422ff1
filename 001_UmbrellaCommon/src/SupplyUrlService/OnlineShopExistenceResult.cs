namespace Umbrella.Common.SupplyUrlService
{
    /// <summary>
    /// 支給品オンラインショップ存在確認結果
    /// </summary>
    public enum OnlineShopExistenceResult
    {
        /// <summary>
        /// 存在する
        /// </summary>
        Exist,

        /// <summary>
        /// 存在しない
        /// </summary>
        None,

        /// <summary>
        /// 処理エラー
        /// </summary>
        InternalError,

        /// <summary>
        /// HTTPエラー
        /// </summary>
        HttpError
    }
}
