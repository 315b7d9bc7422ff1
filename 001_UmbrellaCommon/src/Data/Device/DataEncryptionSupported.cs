namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// 機器の暗号化設定の対応状況。
    /// </summary>
    public enum DataEncryptionSupported
    {
        /// <summary>
        /// 暗号化非対応、もしくは暗号化設定を無効にできない。
        /// <br>
        /// Not supported encryption, or can't disable encryption setting.
        /// </br>
        /// </summary>
        NotSupported = 0,

        /// <summary>
        /// 暗号化対応かつ、暗号化設定を無効化可能。
        /// <br>
        /// Supported encryption, and can disable encryption setting.
        /// </br>
        /// </summary>
        Supported = 1
    }
}
