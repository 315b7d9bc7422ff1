namespace Umbrella.Common.Data.Update.Device
{
    /// <summary>
    /// アップデートチェック結果タイプ
    /// </summary>
    public enum UpdateCheckResultType
    {
        /// <summary>アップデートチェック結果 アップデートがある</summary>
        UpdateExists,
        /// <summary>アップデートチェック結果 アップデートはない</summary>
        UpdateDoesnotExist
    }
}
