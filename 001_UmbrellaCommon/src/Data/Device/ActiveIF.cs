namespace Umbrella.Common.Data.Device
{
    ///<summary>
    /// 使用中のネットワークインターフェースの列挙型を定義するクラス。
    ///</summary>
    public enum ActiveIF
    {
        /// <summary>
        /// 使用中の通信タイプが不明。
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// LANケーブルを使用。
        /// </summary>
        Lan = 1,

        /// <summary>
        /// Wi-Fiを使用。
        /// </summary>
        Wlan = 2,

        /// <summary>
        /// WiFiDirectを使用。
        /// </summary>
        P2P = 3
    }
}
