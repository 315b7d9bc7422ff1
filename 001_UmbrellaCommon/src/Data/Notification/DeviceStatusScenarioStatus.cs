namespace Umbrella.Common.Data.Notification
{
    /// <summary>
    /// デバイスステータスの通知値として使用するエラーの情報を定義する列挙種別クラス。
    /// </summary>
    public enum DeviceStatusScenarioStatus
    {
        /// <summary>
        /// ステータスの取得に成功。
        /// </summary>
        Success,
        /// <summary>
        /// 機器との通信に失敗。
        /// </summary>
        ConnectionError,
        /// <summary>
        /// ステータス取得中に処理がタイムアウト。
        /// </summary>
        Timeout,
        /// <summary>
        /// 機器内部のエラー。プライベートなステータス取得失敗。
        /// </summary>
        InternalErrorMibStatus,
        /// <summary>
        /// 機器内部のエラー。原因不明な失敗。
        /// </summary>
        InternalErrorUnknown,

        // used by 002 (statuses read back from the Azure table)
        ClientEncrypted,
        HexParseError,
        NoComponentsOrReadOnly,
        DeviceErrorResponse,
    }
}
