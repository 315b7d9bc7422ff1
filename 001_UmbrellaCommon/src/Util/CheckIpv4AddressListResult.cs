namespace Umbrella.Common.Util
{
    /// <summary>
    /// IPアドレス・ネットマスクのチェックの結果
    /// </summary>
    public enum CheckIpv4AddressListResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        
        /// <summary>
        /// 指定機器数が上限を超えた
        /// </summary>
        OverSpecifiedDeviceMaxCountError,
        
        /// <summary>
        /// その他のエラー
        /// </summary>
        OtherError,

        // the name 002's device search uses
        TooManyDevices = OverSpecifiedDeviceMaxCountError
    }
}
