namespace Umbrella.Common.Util
{
    /// <summary>
    /// サービス間通信用定数クラス
    /// </summary>
    public static class SendMessage2Service
    {
        /// <summary>
        /// アプリケーション側が保持する共通オペレーションIDと、サービス側が受けとる共通オペレーションIDは整合性が取れている必要があります
        /// </summary>
        public enum ServiceCustomCommands
        {
            /// <summary>
            /// 通知に関連する内容の変更
            /// </summary>
            ChangeNotificationSettings = 128,

            /// <summary>
            /// ログ設定変更時
            /// </summary>
            ChangeLogSettings = 129,

            /// <summary>
            /// その他設定変更時
            /// </summary>
            ChangeOtherSettings = 130,

            /// <summary>
            /// プロキシ機器設定変更時
            /// </summary>
            ChangeProxyDeviceSettings = 131
        }
    }
}
