namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// バッテリー搭載機器の対応状况。
    /// </summary>
    public enum BatterySupported
    {
        /// <summary>
        /// There are unknown products on the market.<br>未知の製品が市場に存在する可能性がある</br>
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Battery not supported.<br>バッテリー非対応</br>
        /// </summary>
        NotSupported = 0,

        /// <summary>
        /// Battery supported.<br>バッテリー対応</br>
        /// </summary>
        Supported = 1
    }
}
