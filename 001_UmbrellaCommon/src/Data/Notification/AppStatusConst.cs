namespace Umbrella.Common.Data.Notification
{
    /// <summary>
    /// AppStatus値の定数。
    /// </summary>
    public static class AppStatusConst
    {
        /// <summary>
        /// 初期状態
        /// </summary>
        public const string Init = "AppStatus.Init";

        /// <summary>
        /// 通常状態
        /// </summary>
        public const string Stable = "AppStatus.Stable";

        /// <summary>
        /// エラー
        /// </summary>
        public const string Error = "AppStatus.Error";

        /// <summary>
        /// 終了間近
        /// </summary>
        public const string NearEnded = "AppStatus.NearEnded";

        /// <summary>
        /// 終了
        /// </summary>
        public const string Ended = "AppStatus.Ended";

        /// <summary>
        /// 終了間近を経由して終了
        /// </summary>
        public const string EndedThroughNearEnded = "AppStatus.EndedThroughNearEnded";

        /// <summary>
        /// 動作停止
        /// </summary>
        public const string Stopped = "AppStatus.Stopped";

        /// <summary>
        /// 終了を経由して動作停止
        /// </summary>
        public const string StoppedThroughEnded = "AppStatus.StoppedThroughEnded";

        /// <summary>
        /// 不明
        /// </summary>
        public const string Unknown = "AppStatus.Unknown";

        /// <summary>
        /// ユニットなし
        /// </summary>
        public const string NoUnit = "AppStatus.NoUnit";

        /// <summary>
        /// 空枚警告
        /// </summary>
        public const string EmptyWarning = "AppStatus.EmptyWarning";

        /// <summary>
        /// 余命算出エラー警告
        /// </summary>
        public const string RemainingLifeErrorWarning = "AppStatus.RemainingLifeErrorWarning";
    }
}
