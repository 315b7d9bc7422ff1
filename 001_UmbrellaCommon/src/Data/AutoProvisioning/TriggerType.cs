namespace Umbrella.Common.Data.AutoProvisioning
{
    /// <summary>
    /// オートプロビジョニングのトリガータイプ
    /// </summary>
    public enum TriggerType
    {
        /// <summary>
        /// 発見
        /// </summary>
        Discovery = 0,

        /// <summary>
        /// スケジュール
        /// </summary>
        Schedule = 1,

        /// <summary>
        /// インスタント
        /// </summary>
        Instant = 2,
        // used by 010 (the service)
        Manual = Instant, Scheduled = Schedule,
        // used by 014
        Immediate = 3,
        Now,
    }
}
