/*
 * Finds which certificate slot numbers are free on each device in a list and reports them as a
 * comma-separated string such as "2, 4, 5". GetEmptyCertIdsAsync runs one task per device,
 * throttled by a shared semaphore. Each device goes through a capability check, an SNMP serial
 * check, a certificate-info request via GetCertInfoAsync and JSON parsing. Each outcome is pushed
 * to the callback as it finishes and is also collected into the returned array. GetCertInfoAsync
 * maps the HTTP status of the info request to a SettingErrorInfo, which is null on success.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Phoenix;
using Umbrella.PF.Control.Snmp;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.GetEmptyCertIds
{
    /// <summary>
    /// 証明書IDを取得するクラス
    /// </summary>
    public class GetEmptyCertIds
    {
        /// <summary>
        /// Returned in place of the ID list when a device succeeds but has no free slot, so a
        /// successful device never yields an empty string.
        /// </summary>
        private const string NoEmptyCertIds = "None";

        /// <summary>
        /// 指定されたデバイスの空いている証明書IDを取得する
        /// </summary>
        /// <param name="callbackAction">結果コールバック用アクション</param>
        /// <param name="deviceList">対象デバイスリスト</param>
        /// <param name="config">SNMP設定</param>
        /// <param name="cancelToken">キャンセルトークン　</param>
        /// <param name="certificateType">証明書種別　RAWDATA(1) P12(2)</param>
        /// <param name="bUseNodeName">ノード名を使用しているか</param>
        /// <param name="needStartNotification">開始通知が必要か</param>
        /// <param name="connectionMax">最大コネクション数</param>
        /// <param name="useIpv6">IPv6を使用しているか</param>
        public async Task<(UmbrellaCallbackResult umbrellaCallbackResult, string emptyCertIds)[]> GetEmptyCertIdsAsync(
            Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceList,
            SnmpConfig config,
            CancellationToken cancelToken,
            CertificateType certificateType = CertificateType.RawData,
            bool bUseNodeName = true,
            bool needStartNotification = false,
            int connectionMax = 1000,
            bool useIpv6 = false)
        {
            // Shared by all device tasks of this call, it lets at most connectionMax of them past
            // WaitAsync at once. connectionMax must be at least 1, since SemaphoreSlim rejects a
            // maximum of 0 or less.
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            // Select is lazy: Task.WhenAll below enumerates it once and starts every task, and the
            // semaphore then holds back all but connectionMax of them. Each path that does not
            // throw sends exactly one final result to the callback, optionally preceded by a Start
            // notice.
            var tasks = deviceList.Select(async deviceData =>
            {
                // The wait sits outside the try, so Release in finally runs only for a task that
                // actually acquired a slot. Cancellation during this wait throws instead of
                // reporting UserAbort.
                await semaphore.WaitAsync(cancelToken).ConfigureAwait(false);
                try
                {
                    var machineIdAndResult = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    // 1ms の delay は、UI 更新タイミングを確保するために配置。
                    // 削除すると非同期処理の完了と UI コールバックがズレて、
                    // 応答したデバイスが未処理のままタイムアウト扱いになる場合がある。
                    await Task.Delay(1, cancelToken).ConfigureAwait(false);
                    // Cancellation during the delay also throws, from Task.Delay, so this check
                    // only catches a request noticed just after the delay. In that case it reports
                    // UserAbort through the callback rather than throwing.
                    if (cancelToken.IsCancellationRequested)
                    {
                        machineIdAndResult.Result = CallbackResult.UserAbort;
                        callbackAction?.Invoke(machineIdAndResult);
                        return (machineIdAndResult, string.Empty);
                    }

                    // Start is sent before the capability and serial checks, so even a device that
                    // later proves unsupported gets a Start notice first.
                    if (needStartNotification)
                    {
                        callbackAction?.Invoke(new UmbrellaCallbackResult
                        {
                            MachineId = deviceData.MachineId,
                            Result = CallbackResult.Start
                        });
                    }

                    // Devices not flagged as supporting certificate info are rejected without any
                    // network access.
                    if (deviceData.PhoenixCapability.CertificationInfo !=
                        PhoenixCapability.CapabilityStatus.IsSupport)
                    {
                        machineIdAndResult.Result = CallbackResult.UnsupportedDevice;
                        callbackAction?.Invoke(machineIdAndResult);
                        return (machineIdAndResult, string.Empty);
                    }

                    // The same resolved address is used for both the SNMP serial check and the
                    // certificate request, so both reach the same host.
                    string address = IpUtil.ResolveName(deviceData, bUseNodeName, useIpv6);

                    (bool isDeviceSerialMatch, int ret) = await
                        SnmpApplication.IsDeviceSerialMatchAsync(address, deviceData.Serial, config).ConfigureAwait(false);

                    if (!isDeviceSerialMatch)
                    {
                        // Only -1 and 0 have their own results. The other listed codes are grouped
                        // into Failure or Snmpv3Error, and any unlisted value becomes Failure.
                        // Codes mapped to Failure are not logged.
                        switch (ret)
                        {
                            case -1:
                                machineIdAndResult.Result = CallbackResult.NoResponse;
                                Logger.Error(LogCategory.UserOperation, "Connection error : Model Name : " +
                                                                        deviceData.ModelName +
                                                                        ", Serial Number : " + deviceData.Serial);
                                break;
                            case 0:
                                machineIdAndResult.Result = CallbackResult.DeviceIdMismatch;
                                Logger.Error(LogCategory.UserOperation, "Serial number mismatch : Model Name : " +
                                                                        deviceData.ModelName +
                                                                        ", Serial Number : " + deviceData.Serial);
                                break;
                            case -102:
                            case -104:
                                machineIdAndResult.Result = CallbackResult.Failure;
                                break;
                            case -106:
                            case -103:
                            case -105:
                            case -107:
                            case -101:
                                machineIdAndResult.Result = CallbackResult.Snmpv3Error;
                                Logger.Error(LogCategory.UserOperation, "SNMPv3 security error : Model Name : " +
                                                                        deviceData.ModelName + ", Serial Number : " + deviceData.Serial);
                                break;
                            default:
                                machineIdAndResult.Result = CallbackResult.Failure;
                                break;
                        }

                        callbackAction?.Invoke(machineIdAndResult);
                        return (machineIdAndResult, string.Empty);
                    }

                    (string certInfo, SettingErrorInfo errorInfo) =
                        await GetCertInfoAsync(address, deviceData.DevicePassword, certificateType).ConfigureAwait(false);
                    
                    // A non-null error means a non-OK HTTP status. The response text is then
                    // ignored and the error type is translated, with unlisted types reported as
                    // Unknown.
                    if (errorInfo != null)
                    {
                        machineIdAndResult.Result = errorInfo.Type switch
                        {
                            SettingErrorInfo.ErrorType.PasswordLock => CallbackResult.PasswordLock,
                            SettingErrorInfo.ErrorType.TargetNotFound => CallbackResult.NoResponse,
                            SettingErrorInfo.ErrorType.InvalidPassword => CallbackResult.InvalidPassword,
                            SettingErrorInfo.ErrorType.InvalidDevice => CallbackResult.UnsupportedDevice,
                            SettingErrorInfo.ErrorType.DeviceBusy => CallbackResult.DeviceBusy,
                            SettingErrorInfo.ErrorType.DeviceInternalError => CallbackResult.DeviceSystemError,
                            _ => CallbackResult.Unknown
                        };

                        callbackAction?.Invoke(machineIdAndResult);
                        return (machineIdAndResult, string.Empty);
                    }

                    var availKeyIds = new List<int>();
                    try
                    {
                        // Deserialization yields null for a body such as the JSON literal null.
                        // That case is reported as DeviceSystemError rather than as an empty slot
                        // list.
                        var deviceCerts = JsonConvert.DeserializeObject<CertificationInfoOnDevice>(certInfo);
                        if (deviceCerts == null)
                        {
                            Logger.Error(LogCategory.UserOperation, "Certificate info is null after deserialization");
                            machineIdAndResult.Result = CallbackResult.DeviceSystemError;
                            callbackAction?.Invoke(machineIdAndResult);
                            return (machineIdAndResult, string.Empty);
                        }

                        // A slot counts as used only when its entry has a non-empty CommonName, so
                        // entries listed with no name are treated as free.
                        var usedKeyIds = new HashSet<int>();
                        if (deviceCerts.CertInfoForDeviceList != null)
                        {
                            foreach (var usedCert in deviceCerts.CertInfoForDeviceList
                                         .Where(info => !string.IsNullOrEmpty(info.CommonName)))
                            {
                                usedKeyIds.Add(usedCert.Id);
                            }
                        }

                        // Free slots are numbered 1 to EntryMax inclusive. For example, EntryMax 5
                        // with named entries 1 and 3 gives free slots 2, 4 and 5. Used IDs outside
                        // that range have no effect, and an EntryMax of 0 or less gives no free
                        // slots.
                        for (var i = 1; i <= deviceCerts.EntryMax; i++)
                        {
                            if (!usedKeyIds.Contains(i))
                            {
                                availKeyIds.Add(i);
                            }
                        }
                    }
                    catch (JsonException jsonEx)
                    {
                        // Malformed JSON is reported as InvalidResponse, with the raw text logged
                        // for diagnosis. Other failures fall to the general catch below and become
                        // Unknown.
                        Logger.Error(LogCategory.UserOperation, $"Failed to parse certificate info JSON: {jsonEx.Message}, JSON: {certInfo}");
                        machineIdAndResult.Result = CallbackResult.InvalidResponse;
                        callbackAction?.Invoke(machineIdAndResult);
                        return (machineIdAndResult, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogCategory.UserOperation, $"Unexpected error processing certificate info: {ex.Message}");
                        machineIdAndResult.Result = CallbackResult.Unknown;
                        callbackAction?.Invoke(machineIdAndResult);
                        return (machineIdAndResult, string.Empty);
                    }
                
                    // With free slots [2, 4, 5] this gives "2, 4, 5". With none it is empty, and
                    // the NoEmptyCertIds marker is returned instead while the result stays
                    // Success.
                    var emptyCertIds = string.Join(", ", availKeyIds);
                    machineIdAndResult.Result = CallbackResult.Success;
                    callbackAction?.Invoke(machineIdAndResult);
                    return (machineIdAndResult, string.IsNullOrEmpty(emptyCertIds) ? NoEmptyCertIds : emptyCertIds);
                }
                finally
                {
                    // Release runs on every path after a successful wait, including the early
                    // returns and any exception, so a failing device never keeps its slot.
                    semaphore.Release();
                }
            });

            // Results come back in the order of deviceList, not in completion order. If any task
            // throws, for example on cancellation, awaiting WhenAll rethrows and no array is
            // returned.
            return await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// 指定されたデバイスの証明書情報を取得する
        /// </summary>
        public static async Task<(string certInfo, SettingErrorInfo errorInfo)>
            GetCertInfoAsync(string address, string password, CertificateType certificateType = CertificateType.RawData)
        {
            // Only the status decides errorInfo. certInfo is passed back unchanged even for a
            // failed request, and GetEmptyCertIdsAsync ignores it whenever errorInfo is not null.
            var (certInfo, httpStatusCode) =
                await PhoenixFunction.GetCertificationInfoAsync(address, password, certificateType).ConfigureAwait(false);


            // OK gives null, and 403, 500, 401, 405, 406 and 503 each map to a specific error
            // type, with 500 mapping to TargetNotFound. Every other status, including 404 and 408,
            // becomes DeviceInternalError, which GetEmptyCertIdsAsync reports as
            // DeviceSystemError.
            SettingErrorInfo errorInfo = httpStatusCode switch
            {
                HttpStatusCode.OK => null,
                HttpStatusCode.Forbidden => new SettingErrorInfo(SettingErrorInfo.ErrorType.PasswordLock, string.Empty),
                HttpStatusCode.InternalServerError => new SettingErrorInfo(SettingErrorInfo.ErrorType.TargetNotFound,
                    string.Empty),
                HttpStatusCode.Unauthorized => new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidPassword,
                    string.Empty),
                HttpStatusCode.MethodNotAllowed => new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidDevice,
                    string.Empty),
                HttpStatusCode.NotAcceptable => new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidDevice,
                    string.Empty),
                HttpStatusCode.ServiceUnavailable => new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceBusy,
                    string.Empty),
                _ => new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceInternalError, string.Empty)
            };
            return (certInfo, errorInfo);
        }
    }
}
