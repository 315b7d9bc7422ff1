namespace Umbrella.Common.Data.Update
{
    /// <summary>
    /// バージョンチェック結果
    /// </summary>
    public enum VersionCheckResult
    {
        /// <summary>
        /// アップデートがある
        /// </summary>
        UpdateExists,

        /// <summary>
        /// アップデートはない
        /// </summary>
        DonotNeedToUpdate,

        /// <summary>
        /// データがない
        /// </summary>
        NoData
    }
}
