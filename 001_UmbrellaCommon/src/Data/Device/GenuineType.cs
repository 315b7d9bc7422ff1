namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// 機器のGenuine（正規品）フラグに対する情報を定義するクラス。<br>Define information that about device's genuine flag.</br>
    /// </summary>
    public enum GenuineType
    {
        /// <summary>
        /// 不明なフラグ。
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 正規品。
        /// </summary>
        Genuine = 1,

        /// <summary>
        /// 非正規品。
        /// </summary>
        NonGenuine = 2,

        /// <summary>
        /// リファービッシュ⛅整備品⛵製造元製。
        /// </summary>
        GenuineRefurbished = 3,

        /// <summary>
        /// リファービッシュ⛅整備品⛵製造元製以外。
        /// </summary>
        ThirdPartyRefurbished = 4,

        /// <summary>
        /// flag not exist.
        /// </summary>
        NoSuch = 5
    }
}
