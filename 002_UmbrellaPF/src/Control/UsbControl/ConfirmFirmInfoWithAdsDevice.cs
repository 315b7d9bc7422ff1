/*
 * Reads firmware details and update permissions from a USB device reached through AdsPjl, and
 * checks a firmware keyword against the ones the device reports. GetFirmwareInfoFromAds sends one
 * PJL firmware request and passes the first reply to ConfirmFirmInfoHelper.AnalyzeFirmwareInfo.
 * The other two methods open the device with AdsPjl.GetAdsDevice, read PML OIDs, and dispose the
 * device when their using block ends. The methods share no state and can be called in any order.
 * Each blocking call runs inside Task.Run with ConfigureAwait(false), so the code after an await
 * may continue on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using static Umbrella.PF.Control.Contents.PjlIdContents;

namespace Umbrella.PF.Control.UsbControl
{
    public static class ConfirmFirmInfoWithAdsDevice
    {
        /// <summary>
        /// A null PJL reply returns DeviceInformationGetNGNoDevice with the input unchanged.
        /// Otherwise the analysis result chooses between Succeeded and
        /// DeviceInformationGetNGNoDevice, and the analysed DeviceInfo is returned in both cases.
        /// </summary>
        public static async Task<(CallbackResult, DeviceInformation)> GetFirmwareInfoFromAds(DeviceInformation deviceInformation)
        {
            var result = new List<PjlData>();

            // The empty list above is overwritten with whatever AdsPjl.Get returns, including
            // null, which is why the null check follows.
            await Task.Run(() => { result = AdsPjl.Get(deviceInformation.ModelName, deviceInformation.SerialNumber, new List<PjlId> { PjlId.FirmWare }); }).ConfigureAwait(false);
            if (result == null)
            {
                Logger.Debug(LogCategory.FirmwareUpdate, $"Cannot find the device : Model Name = {deviceInformation.ModelName} Serial Number = {deviceInformation.SerialNumber}");
                return (CallbackResult.DeviceInformationGetNGNoDevice, deviceInformation);
            }

            // Only the first PjlData is read, because only one PjlId was requested.
            var analyzeResult = ConfirmFirmInfoHelper.AnalyzeFirmwareInfo(deviceInformation, result.First().ResultData);
            return analyzeResult.Result ? (CallbackResult.Succeeded, analyzeResult.DeviceInfo) : (CallbackResult.DeviceInformationGetNGNoDevice, analyzeResult.DeviceInfo);
        }

        /// <summary>
        /// Succeeds when both OIDs read 1, when neither is present, or when the first reads 0. Any
        /// other case returns FailedToJudgeFirmwareUpdateDisabled, for example first 1 and second
        /// 0, or only the second present. Values go through ConvCharCodeToChar and int.Parse, so a
        /// value that does not parse throws into the catch.
        /// </summary>
        public static async Task<CallbackResult> IsFirmwareUpdateEnable(string modelName, string serialNumber)
        {
            try
            {
                using (var ads = AdsPjl.GetAdsDevice(modelName, serialNumber, out var resultStatusCode))
                {
                    if (ads == null)
                    {
                        // When no device opens, the status code from GetAdsDevice is passed back
                        // as the result.
                        return resultStatusCode;
                    }

                    var buff = await Task.Run(() =>
                    {
                        return PmlUtil.GetPmlDataAdsUsb(ads,
                            new List<string>
                                                             {
                                                                 "1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0",
                                                                 "1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"
                                                             });
                    }).ConfigureAwait(false);
                    // Both OIDs read 1: for example "1" and "1" parse to 1 and 1, and the method
                    // returns Succeeded.
                    if (buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
                        && int.Parse(StringUtil.ConvCharCodeToChar(buff["1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0"]), CultureInfo.InvariantCulture) == 1
                        && buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0")
                        && int.Parse(StringUtil.ConvCharCodeToChar(buff["1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"]), CultureInfo.InvariantCulture) == 1)
                    {
                        return CallbackResult.Succeeded;
                    }

                    // If the device reports neither OID, the update is still allowed.
                    if (!buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
                        && !buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"))
                    {
                        return CallbackResult.Succeeded;
                    }

                    // A first OID of 0 returns Succeeded whatever the second OID holds.
                    if (buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
                        && int.Parse(StringUtil.ConvCharCodeToChar(buff["1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0"]), CultureInfo.InvariantCulture) == 0)
                    {
                        return CallbackResult.Succeeded;
                    }

                    // The values are logged only when both are present, for example 1 and 0. Other
                    // failing combinations fall through with no log.
                    if (buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0") && buff.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"))
                    {
                        Logger.Debug(LogCategory.UsbPortFirm, string.Format("Firmware Update is Disabled (BrFirmUpdateSupported = {0}, brFirmUpdateEnable = {1})", int.Parse(StringUtil.ConvCharCodeToChar(buff["1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0"]), CultureInfo.InvariantCulture), int.Parse(StringUtil.ConvCharCodeToChar(buff["1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"]), CultureInfo.InvariantCulture)));
                    }

                    return CallbackResult.FailedToJudgeFirmwareUpdateDisabled;
                }
            }
            catch (Exception e)
            {
                // Any exception, a parse failure included, becomes
                // FirmwareUpdateUsbPortAccessError.
                Logger.Error(LogCategory.UsbPortFirm, e.Message ?? "");
                return CallbackResult.FirmwareUpdateUsbPortAccessError;
            }
        }

        /// <summary>
        /// Returns false only when the device reports at least one keyword and none of them equals
        /// fFirmwareKeyword exactly. Every error or missing-data path returns true.
        /// </summary>
        public static async Task<bool> CompareFirmwareKey(string modelName, string serialNumber, string fFirmwareKeyword)
        {
            try
            {
                using (var ads = AdsPjl.GetAdsDevice(modelName, serialNumber, out var callbackResult))
                {
                    if (ads == null)
                    {
                        // If no device opens, the method returns true and the update continues.
                        return true;
                    }

                    // キーワードの個数を確認
                    var countInfo = await Task.Run(() =>
                    {
                        return PmlUtil.GetPmlDataAdsUsb(ads,
                            new List<string> { "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0" });
                    }).ConfigureAwait(false);
                    // A missing count OID means there is nothing to compare, so the method returns
                    // true.
                    if (!countInfo.ContainsKey("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0"))
                    {
                        return true;
                    }

                    //  Getリクエストの準備
                    var countKeywords = Convert.ToInt32(
                        StringUtil.ConvHexString2AsciiString(countInfo["1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0"]));
                    // A count of "3" gives OIDs ending 55.2.1.2.1, .2 and .3. A count of 0 gives
                    // an empty list, which ends at the empty-keywords check. A negative or
                    // non-numeric count throws and is caught, returning true.
                    var oidList = Enumerable.Range(1, countKeywords).Select(i =>
                        "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.2.1.2" + string.Format(".{0}", i)).ToList();


                    var pmlResult = await Task.Run(() =>
                    {
                        return PmlUtil.GetPmlDataAdsUsb(ads, oidList);
                    }).ConfigureAwait(false);

                    // 有効なファームウェアキーワードを取得
                    var firmwareKeywords = pmlResult.Where(x => oidList.Contains(x.Key)).Select(x => x.Value);
                    //  Getしたファームウェアキーワード数 = 0 の場合 ファームウェアアップデートを続行する
                    if (!firmwareKeywords.Any())
                    {
                        return true;
                    }

                    // ファームウェアキーワードの検証
                    var isMatch = firmwareKeywords.Count(x => StringUtil.ConvHexString2AsciiString(x) == fFirmwareKeyword) >=
                                  1;
                    // The comparison is an exact string equality on each keyword's ASCII
                    // conversion.
                    return isMatch;
                }
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.UsbPortFirm, e.Message ?? "");
                // Exceptions are logged at Error level and still return true.
                return true;
            }
        }
    }
}
