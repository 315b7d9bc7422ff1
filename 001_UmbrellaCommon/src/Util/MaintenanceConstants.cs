namespace Umbrella.Common.Util
{
    /// <summary>
    /// 機器毎の支給品と交換部品情報で使用する定数
    /// </summary>
    public static class MaintenanceConstants
    {
        /// <summary>
        /// Values run from 1 to 7 and match the AppStatusConst names of the same meaning. No member
        /// has the value 0, so default(StatusLevel) is not a defined level.
        /// </summary>
        public enum StatusLevel
        {
            /// <summary>
            /// 通常状態
            /// </summary>
            Stable = 1,
            /// <summary>
            /// 終了間近
            /// </summary>
            NearEnded = 2,
            /// <summary>
            /// 終了
            /// </summary>
            Ended = 3,
            /// <summary>
            /// ユニットなし
            /// </summary>
            NoUnit = 4,
            /// <summary>
            /// 空枚警告
            /// </summary>
            EmptyWarning = 5,
            /// <summary>
            /// 動作停止
            /// </summary>
            Stopped = 6,
            /// <summary>
            /// 余命算出エラー警告
            /// </summary>
            RemainingLifeErrorWarning = 7
        }    
        
    }
}
