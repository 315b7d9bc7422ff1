namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// 暗号化設定の状態。
    /// </summary>
    public enum DataEncryptionStatus
    {
        /// <summary>
        /// 標準搭載機は暗号化非対応。
        /// </summary>
        NotSupported = 0,

        /// <summary>
        /// 暗号化対応かつ、暗号化設定が無効。
        /// </summary>
        NotEncrypted = 1,

        /// <summary>
        /// 暗号化対応かつ、暗号化設定が有効。
        /// </summary>
        Encrypted = 2
    }
}
