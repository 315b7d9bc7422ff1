namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// 機器のバッテリー残量。
    /// <br>Remainig level of device's battery.</br>
    /// </summary>
    public enum BatteryLevel
    {
        /// <summary>
        /// Battery not supported.<br>バッテリー非対応</br>
        /// </summary>
        NotSupported = -1,

        /// <summary>
        /// Full.<br>残量 フル</br>
        /// </summary>
        Full = 0,

        /// <summary>
        /// High.<br>残量 多</br>
        /// </summary>
        High = 1,

        /// <summary>
        /// Half.<br>残量 半分</br>
        /// </summary>
        Half = 2,

        /// <summary>
        /// Low.<br>残量 少</br>
        /// </summary>
        Low = 3,

        /// <summary>
        /// Need changed.<br>残量 充電要</br>
        /// </summary>
        NeedCharged = 4,

        /// <summary>
        /// Battery not installed.<br>バッテリー未搭載</br>
        /// </summary>
        BatteryNotInstalled = 5,

        /// <summary>
        /// Using adaptor.<br>アダプタ使用中</br>
        /// </summary>
        UsingAdaptor = 6
    }
}
