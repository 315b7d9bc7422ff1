/*
 * Pairs the CallbackResult of a firmware update information lookup with the DeviceInformation it
 * produced, so callers get both from a single return value; the constructor stores the two
 * arguments as given.
 */
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Update.Device;

namespace Umbrella.Common.Data.Update
{
    /// <summary>
    /// ファームウェア更新情報取得結果
    /// </summary>
    public class LoadFirmwareResult
    {
        /// <summary>
        /// 結果
        /// </summary>
        public CallbackResult Result { get; set; }

        /// <summary>
        /// 更新情報
        /// </summary>
        public DeviceInformation DeviceInformation;

        /// <param name="result">結果</param>
        /// <param name="deviceInformation">更新情報</param>
        public LoadFirmwareResult(CallbackResult result, DeviceInformation deviceInformation)
        {
            Result = result;
            DeviceInformation = deviceInformation;
        }
    }
}
