namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// ユニキャスト情報に設定する送信先定義
    /// </summary>
    public enum UnicastSettingType
    {
        /// <summary>
        /// ユニキャスト
        /// </summary>
        Unicast,

        /// <summary>
        /// ノード名指定
        /// </summary>
        NodeName,

        /// <summary>
        /// アドレスレンジ指定
        /// </summary>
        Range,

        /// <summary>
        /// ファイル指定
        /// </summary>
        File,

        /// <summary>
        /// USB
        /// </summary>
        Usb,

        /// <summary>
        /// Azure
        /// </summary>
        Azure,
    }
}
