namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// 機器のバッテリー健康度。
    /// <br>Health Level of device's battery.</br>
    /// </summary>
    public enum BatteryHealthLevel
    {
        /// <summary>
        /// Battery not supported.<br>バッテリー非対応</br>
        /// </summary>
        NotSupported = -1,

        /// <summary>
        /// Excellent.<br>健康度 優秀</br>
        /// </summary>
        Excellent = 0,

        /// <summary>
        /// Good.<br>健康度 良好</br>
        /// </summary>
        Good = 1,

        /// <summary>
        /// Poor.<br>健康度 不良</br>
        /// </summary>
        Poor = 2,

        /// <summary>
        /// Very poor.<br>健康度 非常に不良</br>
        /// </summary>
        VeryPoor = 3,

        /// <summary>
        /// Battery not installed.<br>バッテリー未搭載</br>
        /// </summary>
        BatteryNotInstalled = 7
    }
}
