/*
 * Wraps SNMP reads, writes and device maintenance for networked devices, and turns the integer
 * result codes they return into CallbackResult values. The single-value get and set methods each
 * open their own SnmpManagerWrapper and dispose it when the call ends. The password, busy, serial,
 * reset, reboot and settings calls go to SnmpApplication. The batch methods run one asynchronous
 * pipeline per device in a list, capped by a semaphore, and report Start and then a final result
 * through a callback. Each pipeline stops at the first check that fails, and Task.WhenAll gathers
 * the per-device results in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.BusinessLogic.SnmpFunction
{
    using Send = Umbrella.PF.Control.Send.Send;

    /// <summary>
    /// Most methods here map device result codes the same way: 0 is Success, -1 is
    /// DeviceConnectionError, -101, -103, -105 and -106 are SnmpV3SecurityError, and any other
    /// value is SnmpErrorNack. IsDeviceSerialMatchAsync is the exception, because its catch-all
    /// maps to UnexpectedError instead.
    /// </summary>
    public static class SnmpFunction
    {
        /// <summary>
        /// Chooses how SetByStringAsync turns its string into an OidData. String and HexString both
        /// use the OString syntax, but String fills Ostring while HexString fills HexValue.
        /// </summary>
        public enum SetByStringType
        {
            Integer,   // [syntax]integer
            String,    // [syntax]os
            HexString, // [syntax]os
            IpAddress, // [syntax]ipaddress
            Oid,       // [syntax]oid
        }

        /// <summary>
        /// Returns the result code together with the value's StringValue, so a caller gets the code
        /// even when the read fails. The client is disposed before the task completes.
        /// </summary>
        public static async Task<(int resultCode,string value)> GetByStringAsync(string address, string oid, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                int resultCode;
                OidData result;
                (resultCode, result) = await client.Get(address, oid).ConfigureAwait(false);
                // When Get returns no OidData, the value is null but the code is still passed
                // back, so callers must check both.
                return result != null
                    ? (resultCode, result.StringValue)
                    : (resultCode, null);
            }
        }

        /// <summary>
        /// Returns the whole OidData instead of a string, so callers can read the value in its own
        /// syntax.
        /// </summary>
        public static async Task<(int resultCode,OidData result)> GetAsync(string address, string oid, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                var (resultCode,result) = await client.Get(address, oid).ConfigureAwait(false);
                return (resultCode, result);
            }
        }

        /// <summary>
        /// Sends the whole OID list over one client with GetOneByOne. One result code covers the
        /// entire list.
        /// </summary>
        public static async Task<(int resultCode, List<OidData> result)> GetAsync(string address, List<string> oidList, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                var (resultCode, result) = await client.GetOneByOne(address, oidList).ConfigureAwait(false);
                return (resultCode, result);
            }
        }

        /// <summary>
        /// Builds the OidData from a string according to type, then sends one Set. For example,
        /// Integer with "42" sends IntValue 42 with Integer syntax. Integer with "4x" returns -99
        /// without ever contacting the device.
        /// </summary>
        public static async Task<int> SetByStringAsync(string address, string oid, string value, SetByStringType type, SnmpConfig config)
        {
            var oidData = new OidData { Oid = oid };

            switch (type)
            {
                case SetByStringType.Integer:
                    // The parse uses int.TryParse defaults, so a value outside the Int32 range
                    // also fails and returns -99.
                    if (int.TryParse(value, out var i))
                    {
                        oidData.IntValue = i;
                        oidData.Syntax = SnmpClient.SnmpSyntax.Integer;
                    }
                    else
                    {
                        return -99;
                    }
                    break;
                case SetByStringType.String:
                    oidData.Syntax = SnmpClient.SnmpSyntax.OString;
                    oidData.Ostring = value;
                    break;
                case SetByStringType.HexString:
                    oidData.Syntax = SnmpClient.SnmpSyntax.OString;
                    oidData.HexValue = value;
                    break;
                case SetByStringType.IpAddress:
                    oidData.Syntax = SnmpClient.SnmpSyntax.IpAddress;
                    oidData.Ostring = value;
                    break;
                case SetByStringType.Oid:
                    oidData.Syntax = SnmpClient.SnmpSyntax.Oid;
                    oidData.Ostring = value;
                    break;
                default:
                    // Reached only by an enum value cast from outside the declared members. It
                    // throws instead of returning a code.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // The client is created only after the value has been converted, so a rejected value
            // never opens a connection.
            using (var client = new SnmpManagerWrapper(config))
            {
                var (resultCode, _) = await client.Set(address, oidData).ConfigureAwait(false);
                return resultCode;
            }
        }

        /// <summary>
        /// Sends a caller-built OidData unchanged. The Set reply data is discarded and only the
        /// code is returned.
        /// </summary>
        public static async Task<int> SetAsync(string address, OidData oid, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                var (resultCode, _) = await client.Set(address, oid).ConfigureAwait(false);
                return resultCode;
            }
        }

        /// <summary>
        /// Passes through the raw validation result and code with no mapping and no logging.
        /// </summary>
        public static async Task<(SnmpApplication.ValidatePasswordResult, int)> ValidatePasswordAsync(string address, string password, SnmpConfig config)
        {
            return await SnmpApplication.ValidatePasswordAsync(address, password, config).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns a password check into (ok, CallbackResult). Ok returns (true, Success) at once
        /// with no logging. Every other outcome returns false, a mapped reason, and optional log
        /// lines. For example, a non-lock failure with code 10 becomes PasswordIncorrect. With both
        /// flags set, that case writes an error line without the code and a debug line with Error =
        /// 10.
        /// </summary>
        public static async Task<(bool,CallbackResult)> UmbrellaValidatePasswordAsync(string address, string password, SnmpConfig config, bool outputErrorLog = true, bool outputDebugLog = false)
        {
            var rtnResult = CallbackResult.Success;
            var (validateResult, resultCode) = await SnmpApplication.ValidatePasswordAsync(address, password, config).ConfigureAwait(false);

            if (validateResult == SnmpApplication.ValidatePasswordResult.Ok)
            {
                return (true, rtnResult); //正解
            }

            // AccountLock takes precedence over the result code, so a locked account is reported
            // as such whatever code came with it.
            if (validateResult == SnmpApplication.ValidatePasswordResult.AccountLock)
            {
                rtnResult = CallbackResult.AccountLock;
            }
            else
            {
                // Unlike the shared mapping, codes 3 and 10 map to PasswordIncorrect here. A code
                // of 0 with a non-Ok result falls to SnmpErrorNack.
                switch (resultCode)
                {
                    case -1:
                        {
                            rtnResult = CallbackResult.DeviceConnectionError;
                            break;
                        }
                    case 3:
                    case 10:
                        {
                            rtnResult = CallbackResult.PasswordIncorrect;
                            break;
                        }
                    case -101:
                    case -103:
                    case -105:
                    case -106:
                        {
                            rtnResult = CallbackResult.SnmpV3SecurityError;
                            break;
                        }
                    default:
                        {
                            rtnResult = CallbackResult.SnmpErrorNack;
                            break;
                        }
                }
            }

            //ログ
            switch (rtnResult)
            {
                // Error lines leave out the numeric code and debug lines include it. The two flags
                // are independent, so both, one or neither may be written. The batch callers pass
                // true and false, so they log only the error line.
                case CallbackResult.DeviceConnectionError:
                    {
                        if (outputErrorLog)
                        {
                            Logger.Error(LogCategory.Snmp, $"Password check: Connection error (Address = {address})");
                        }
                        if (outputDebugLog)
                        {
                            Logger.Debug(LogCategory.Snmp, $"Password check: Connection error (Error = {resultCode}, Address = {address})");
                        }
                        break;
                    }
                case CallbackResult.PasswordIncorrect:
                    {
                        if (outputErrorLog)
                        {
                            Logger.Error(LogCategory.Snmp, $"Password check: Password incorrect (Address = {address})");
                        }
                        if (outputDebugLog)
                        {
                            Logger.Debug(LogCategory.Snmp, $"Password check: Password incorrect (Error = {resultCode}, Address = {address})");
                        }
                        break;
                    }
                case CallbackResult.AccountLock:
                    {
                        if (outputErrorLog)
                        {
                            Logger.Error(LogCategory.Snmp, $"Password check: Admin account Locked (Address = {address})");
                        }
                        if (outputDebugLog)
                        {
                            Logger.Debug(LogCategory.Snmp, $"Password check: Admin account Locked (Error = {resultCode}, Address = {address})");
                        }
                        break;
                    }
                case CallbackResult.SnmpV3SecurityError:
                    {
                        if (outputErrorLog)
                        {
                            Logger.Error(LogCategory.Snmp, $"Password check: SNMPv3 Security Error (Address = {address})");
                        }
                        if (outputDebugLog)
                        {
                            Logger.Debug(LogCategory.Snmp, $"Password check: SNMPv3 Security Error (Error = {resultCode}, Address = {address})");
                        }
                        break;
                    }
                // The only value that can reach this branch is SnmpErrorNack, because the earlier
                // mapping produces no other value.
                default:
                    {
                        if (outputErrorLog)
                        {
                            Logger.Error(LogCategory.Snmp, $"Password check: Snmp error (Address = {address})");
                        }
                        if (outputDebugLog)
                        {
                            Logger.Debug(LogCategory.Snmp, $"Password check: Snmp error (Error = {resultCode}, Address = {address})");
                        }
                        break;
                    }
            }
            // Every path that reaches this point is a failure, so the flag is always false here.
            return (false, rtnResult);

        }

        /// <summary>
        /// Passes through the success flag and raw code with no mapping or logging.
        /// </summary>
        public static async Task<(bool,int)> ChangePasswordAsync(string address, string oldPassword, string newPassword, SnmpConfig config)
        {
            return await SnmpApplication.ChangePasswordAsync(address, oldPassword, newPassword, config).ConfigureAwait(false);
        }

        /// <summary>
        /// The address overload asks the device directly, with no model check.
        /// </summary>
        public static async Task<CallbackResult> IsDeviceBusyAsync(string address, SnmpConfig config)
        {
            return await SnmpApplication.IsDeviceBusyAsync(address, config).ConfigureAwait(false);
        }
        /// <summary>
        /// Printer models get Success without any SNMP traffic. For other models, bUseNodeName
        /// chooses between the address resolved by IpUtil.GetHostIpv4Address and the stored Ip.
        /// </summary>
        public static async Task<CallbackResult> IsDeviceBusyAsync(DeviceData deviceData, SnmpConfig config, bool bUseNodeName = true)
        {
            if (deviceData.ModelType == ModelType.Printer)
            {
                //待機状態を確認する機能が実装されていないプリンタだったため常にSuccessを返す
                return CallbackResult.Success;
            }
            var strAddress = deviceData.Ip;
            if (bUseNodeName)
            {
                strAddress = IpUtil.GetHostIpv4Address(deviceData);
            }
            return await SnmpApplication.IsDeviceBusyAsync(strAddress, config).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes through the raw code. The batch overload below maps it to a CallbackResult.
        /// </summary>
        public static async Task<int> NetworkResetAsync(string address, SnmpConfig config)
        {
            return await SnmpApplication.NetworkResetAsync(address, config).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets network settings on many devices. Each device passes through these steps in
        /// order: cancel check, Start callback, support check, password, busy check, serial check,
        /// reset, and then a reboot only if the reset succeeded. A device that passes the cancel
        /// check gets a Start callback and then one final callback. A cancelled device gets only
        /// its UserCanceled entry in the returned list.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> NetworkResetAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> deviceList, string password, SnmpConfig config, CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // Initial and maximum counts are both connectionMax, so at most that many device
            // pipelines run past WaitAsync at once. A value of zero or less makes the
            // SemaphoreSlim constructor throw.
            SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            // Select is lazy, so the pipelines start only when Task.WhenAll enumerates them below.
            var tasks = deviceList.Select(async deviceData =>
            {
                try
                {
                    await semaphore.WaitAsync();
                    var machineIdAndResult = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    // WaitAsync completes synchronously while slots are free. This delay forces a
                    // real asynchronous yield, so the rest of the pipeline continues on a pool
                    // thread instead of running inline during enumeration.
                    await Task.Delay(1).ConfigureAwait(false);

                    // キャンセル判定
                    if (cancelToken.IsCancellationRequested)
                    {
                        // Cancellation is checked only here, before any device traffic. A pipeline
                        // past this point runs to completion even if cancellation is requested
                        // later.
                        machineIdAndResult.Result = CallbackResult.UserCanceled;
                        return machineIdAndResult;
                    }

                    machineIdAndResult.Result = CallbackResult.Start;
                    callbackAction?.Invoke(machineIdAndResult);

                    // Only devices with DeviceMaker.None reached over SNMP continue. Every other
                    // device is logged and reported as DeviceUnsupported.
                    if ((deviceData.DeviceMaker != DeviceMaker.None)||(deviceData.CommunicationType != CommunicationType.SNMP))
                    {
                        //非対応機種プリンタ
                        machineIdAndResult.Result = CallbackResult.DeviceUnsupported;
                        Logger.Error(LogCategory.Snmp, $"NotSupported Device : Model Name = {deviceData.ModelName} Node Name = {deviceData.NodeName} Serial Number = {deviceData.Serial}");
                        callbackAction?.Invoke(machineIdAndResult);
                        return machineIdAndResult;
                    }

                    // With bUseNodeName, the address is resolved from the device data instead of
                    // using the stored Ip. That same address is used for every later call in this
                    // pipeline.
                    string strAddress = deviceData.Ip;
                    if (bUseNodeName)
                    {
                        strAddress = IpUtil.GetHostIpv4Address(deviceData);
                    }

                    //認証
                    {
                        // Authentication comes first. The reason returned by
                        // UmbrellaValidatePasswordAsync becomes this device's final result.
                        var (okFlg, rslt) = await UmbrellaValidatePasswordAsync(strAddress, password, config, true, false).ConfigureAwait(false);
                        if (!okFlg)
                        {
                            machineIdAndResult.Result = rslt;
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }
                    }

                    // 作業中判定
                    {
                        // Uses the DeviceData overload, so printer models pass automatically and
                        // the address is resolved again inside it.
                        CallbackResult result = await IsDeviceBusyAsync(deviceData, config, bUseNodeName).ConfigureAwait(false);
                        if (result != CallbackResult.Success)
                        {
                            machineIdAndResult.Result = result;
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }
                    }
                    // シリアルチェック
                    {
                        // Confirms that the address answers with the expected serial number before
                        // the reset is sent.
                        var (okFlg, rslt) = await IsDeviceSerialMatchAsync(strAddress, deviceData.Serial, config).ConfigureAwait(false);
                        if (!okFlg)
                        {
                            machineIdAndResult.Result = rslt;
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }
                    }
                    // ネットワーク初期化
                    {
                        // Reset codes follow the shared mapping, and only Success lets the reboot
                        // step run.
                        var ret = await SnmpApplication.NetworkResetAsync(strAddress, config).ConfigureAwait(false);
                        switch (ret)
                        {
                            case 0:
                                machineIdAndResult.Result = CallbackResult.Success;
                                break;
                            case -1:
                                machineIdAndResult.Result = CallbackResult.DeviceConnectionError;
                                break;
                            case -103:
                            case -101:
                            case -105:
                            case -106:
                                machineIdAndResult.Result = CallbackResult.SnmpV3SecurityError;
                                break;
                            default:
                                machineIdAndResult.Result = CallbackResult.SnmpErrorNack;
                                break;
                        }
                    }
                    // 再起動
                    if (machineIdAndResult.Result == CallbackResult.Success)
                    {
                        // A failed reset keeps its own result and skips the reboot. For example, a
                        // reset returning -1 ends as DeviceConnectionError with no reboot sent.
                        var ret = await SnmpApplication.DeviceRebootAsync(strAddress, config).ConfigureAwait(false);
                        switch (ret)
                        {
                            case 0:
                                machineIdAndResult.Result = CallbackResult.Success;
                                break;
                            case -1:
                                machineIdAndResult.Result = CallbackResult.DeviceConnectionError;
                                break;
                            case -103:
                            case -101:
                            case -105:
                            case -106:
                                machineIdAndResult.Result = CallbackResult.SnmpV3SecurityError;
                                break;
                            default:
                                machineIdAndResult.Result = CallbackResult.SnmpErrorNack;
                                break;
                        }
                    }
                    // Sends the final callback. It carries the reboot result, or the reset failure
                    // if the reboot was skipped.
                    callbackAction?.Invoke(machineIdAndResult);
                    return machineIdAndResult;
                }
                finally
                {
                    // Releasing in finally frees the slot even when a step throws. The exception
                    // then surfaces through Task.WhenAll.
                    semaphore.Release();
                }
            });
            // Task.WhenAll keeps the input order, so the list matches deviceList entry for entry.
            return (await Task.WhenAll(tasks).ConfigureAwait(false)).ToList();
        }

        public static async Task<int> DeviceRebootAsync(string address, SnmpConfig config)
        {
            return await SnmpApplication.DeviceRebootAsync(address, config).ConfigureAwait(false);
        }

        /// <summary>
        /// Reboots many devices using the same throttling, cancel check and callbacks as the
        /// network reset. Here the support check looks only at DeviceMaker, and the communication
        /// type chooses the route. SNMP devices pass through password, busy and serial checks
        /// before the reboot. USB devices get a PJL reboot through Send with none of those checks.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> DeviceRebootAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> deviceList, string password, SnmpConfig config, CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
        {
            SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            var tasks = deviceList.Select(async deviceData =>
            {
                try
                {
                    await semaphore.WaitAsync();
                    var machineIdAndResult = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    await Task.Delay(1).ConfigureAwait(false);

                    // キャンセル判定
                    if (cancelToken.IsCancellationRequested)
                    {
                        machineIdAndResult.Result = CallbackResult.UserCanceled;
                        return machineIdAndResult;
                    }

                    machineIdAndResult.Result = CallbackResult.Start;
                    callbackAction?.Invoke(machineIdAndResult);



                    {
                        // A maker other than None is rejected whatever the communication type.
                        if (deviceData.DeviceMaker != DeviceMaker.None)
                        {
                            //非対応機種プリンタ
                            machineIdAndResult.Result = CallbackResult.DeviceUnsupported;
                            Logger.Error(LogCategory.Snmp, $"NotSupported Device : Model Name = {deviceData.ModelName} Node Name = {deviceData.NodeName} Serial Number = {deviceData.Serial}");
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }
    
                        //機種ごとのスキャナーの場合
                        if(deviceData.CommunicationType == CommunicationType.SNMP)
                        {
                            // For SNMP devices, the address is chosen the same way as in the
                            // network reset, and that address is used for all following SNMP
                            // calls.
                            string strAddress = deviceData.Ip;
                            if (bUseNodeName)
                            {
                                strAddress = IpUtil.GetHostIpv4Address(deviceData);
                            }

                            //認証
                            {
                                // If the password is wrong, no busy, serial or reboot request is
                                // sent to the device.
                                var (okFlg, rslt) = await UmbrellaValidatePasswordAsync(strAddress, password, config, true, false).ConfigureAwait(false);
                                if (!okFlg)
                                {
                                    machineIdAndResult.Result = rslt;
                                    callbackAction?.Invoke(machineIdAndResult);
                                    return machineIdAndResult;
                                }
                            }

                            // 作業中判定
                            {
                                // A busy or unreachable device stops here with the result from
                                // IsDeviceBusyAsync.
                                CallbackResult result = await IsDeviceBusyAsync(deviceData, config, bUseNodeName).ConfigureAwait(false);
                                if (result != CallbackResult.Success)
                                {
                                    machineIdAndResult.Result = result;
                                    callbackAction?.Invoke(machineIdAndResult);
                                    return machineIdAndResult;
                                }
                            }
                            // シリアルチェック
                            {
                                // The serial check runs after the password and busy checks, so a
                                // mismatch is found only once both have passed.
                                var (okFlg, rslt) = await IsDeviceSerialMatchAsync(strAddress, deviceData.Serial, config).ConfigureAwait(false);
                                if (!okFlg)
                                {
                                    machineIdAndResult.Result = rslt;
                                    callbackAction?.Invoke(machineIdAndResult);
                                    return machineIdAndResult;
                                }
                            }
                            // 再起動
                            {
                                // The reboot code follows the shared mapping.
                                var ret = await SnmpApplication.DeviceRebootAsync(strAddress, config).ConfigureAwait(false);
                                switch (ret)
                                {
                                    case 0:
                                        machineIdAndResult.Result = CallbackResult.Success;
                                        break;
                                    case -1:
                                        machineIdAndResult.Result = CallbackResult.DeviceConnectionError;
                                        break;
                                    case -103:
                                    case -101:
                                    case -105:
                                    case -106:
                                        machineIdAndResult.Result = CallbackResult.SnmpV3SecurityError;
                                        break;
                                    default:
                                        machineIdAndResult.Result = CallbackResult.SnmpErrorNack;
                                        break;
                                }
                            }
                        }else if (deviceData.CommunicationType == CommunicationType.USB)
                        {
                            //USBの場合
                            Send send = new Send();
                             // The USB result is whatever SendFileToDevice returns, with no code
                             // mapping.
                             machineIdAndResult.Result = await send.SendFileToDevice(deviceData, PjlSendData.PjlSetReboot, DataType.Pjl, config, true, true).ConfigureAwait(false);
                        }
                    }
                    // Sends the final callback for both the SNMP and the USB route.
                    callbackAction?.Invoke(machineIdAndResult);
                    return machineIdAndResult;
                }
                finally
                {
                    semaphore.Release();
                }
            });
            return (await Task.WhenAll(tasks).ConfigureAwait(false)).ToList();
        }

        // 未設定機器を操作する為、Serial等も指定する事が出来ないので他処理と引数が違います
        public static async Task<int> SetUnConfigureDeviceAsync(string macAddress, string ipAddress, string subnetMask, string gateway, int ipMethod, SnmpConfig config)
        {
            // Returns -99 without sending anything when SNMPv1 is disabled in the config.
            if (!config.Snmpv1Enable)
            {
                return -99; // 未設定機器の設定はSNMPv3で送る事は出来ない
            }

            // SetUnConfigureDevice is synchronous, so Task.Run keeps it off the caller's thread.
            // Its integer code is returned unchanged.
            return await Task.Run(() =>
            {
                return SnmpApplication.SetUnConfigureDevice(macAddress, ipAddress, subnetMask, gateway, ipMethod, config);
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Applies network settings to one device. The serial check runs before the password check,
        /// so a wrong device is rejected before any password is tried. The set code is mapped the
        /// shared way.
        /// </summary>
        public static async Task<CallbackResult> SetNetworkSettingAsync ( string address, string newIpAddress, string subnetMask, string gateway, int? ipMethod, string nodeName, string location, string contact, CharsetRfc3808 charset, string password, string serial, SnmpConfig config)
        {
            {
                // The serial check logs its own failures through IsDeviceSerialMatchAsync.
                var (okFlg, rslt) = await IsDeviceSerialMatchAsync(address, serial, config).ConfigureAwait(false);
                if (!okFlg)
                {
                    return rslt;
                }
            }
            {
                // Only the error line is logged for a password failure.
                var (okFlg, rslt) = await UmbrellaValidatePasswordAsync(address, password, config, true, false).ConfigureAwait(false);
                if (!okFlg)
                {
                    return rslt;
                }
            }
            // ipMethod may be null and is passed through unchanged.
            var ret = await SnmpApplication.SetNetworkSettingAsync(address, newIpAddress, subnetMask, gateway, ipMethod, nodeName, location, contact, charset, config).ConfigureAwait(false);
            switch (ret)
            {
                case 0:
                    return CallbackResult.Success;
                case -1:
                    return CallbackResult.DeviceConnectionError;
                case -103:
                case -101:
                case -105:
                case -106:
                    return CallbackResult.SnmpV3SecurityError;
                default:
                    return CallbackResult.SnmpErrorNack;
            }
        }

        /// <summary>
        /// Sets location and contact on many devices with the same throttling, cancel check and
        /// callbacks as the other batch methods. USB devices with DeviceMaker.None succeed at once
        /// without traffic. SNMP devices go through a serial check, then a password check, then the
        /// write. No busy check is made.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> SetNetworkSettingAsync (Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> deviceList, string location, string contact, string password, SnmpConfig config, CancellationToken cancelToken, bool bUseNodeName = true,int connectionMax = 1000)
        {
            SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            var tasks = deviceList.Select(async deviceData =>
            {
                try
                {
                    await semaphore.WaitAsync();
                    var machineIdAndResult = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    await Task.Delay(1).ConfigureAwait(false);

                    // キャンセル判定
                    if (cancelToken.IsCancellationRequested)
                    {
                        machineIdAndResult.Result = CallbackResult.UserCanceled;
                        return machineIdAndResult;
                    }

                    machineIdAndResult.Result = CallbackResult.Start;
                    callbackAction?.Invoke(machineIdAndResult);

                    // みんプリの場合
                    if (deviceData.DeviceMaker == DeviceMaker.None && deviceData.CommunicationType == CommunicationType.USB)
                    {
                        // These devices get a Start callback followed straight away by Success.
                        machineIdAndResult.Result = CallbackResult.Success;
                        callbackAction?.Invoke(machineIdAndResult);
                        return machineIdAndResult; 
                    }

                    // Any device still left that is not a DeviceMaker.None SNMP device is rejected
                    // here.
                    if ((deviceData.DeviceMaker != DeviceMaker.None) || (deviceData.CommunicationType != CommunicationType.SNMP))
                    {
                        //非対応機種プリンタ
                        machineIdAndResult.Result = CallbackResult.DeviceUnsupported;
                        Logger.Error(LogCategory.Snmp, $"NotSupported Device : Model Name = {deviceData.ModelName} Node Name = {deviceData.NodeName} Serial Number = {deviceData.Serial}");
                        callbackAction?.Invoke(machineIdAndResult);
                        return machineIdAndResult;
                    }

                    //機種ごとのスキャナーの場合
                    if (deviceData.CommunicationType == CommunicationType.SNMP)
                    {
                        // The address is chosen the same way as in the other batch methods.
                        string strAddress = deviceData.Ip;
                        if (bUseNodeName)
                        {
                            strAddress = IpUtil.GetHostIpv4Address(deviceData);
                        }

                        //IPが変わってないかシリアルチェック
                        {
                            // The serial comes before authentication, so a device answering at a
                            // changed address is rejected before any password is sent to it.
                            var (okFlg, rslt) = await IsDeviceSerialMatchAsync(strAddress, deviceData.Serial, config).ConfigureAwait(false);
                            if (!okFlg)
                            {
                                machineIdAndResult.Result = rslt;
                                callbackAction?.Invoke(machineIdAndResult);
                                return machineIdAndResult;
                            }
                        }
                        //認証
                        {
                            // Password failures end the device's pipeline with the mapped reason.
                            var (okFlg, rslt) = await UmbrellaValidatePasswordAsync(strAddress, password, config, true, false).ConfigureAwait(false);
                            if (!okFlg)
                            {
                                machineIdAndResult.Result = rslt;
                                callbackAction?.Invoke(machineIdAndResult);
                                return machineIdAndResult;
                            }
                        }

                        // ロケーション、設置先設定
                        {
                            // Uses the overload that takes only location and contact, with the
                            // device's own CharsetRfc. IP settings are not changed.
                            var ret = await SnmpApplication.SetNetworkSettingAsync(strAddress, location, contact, deviceData.CharsetRfc, config).ConfigureAwait(false);
                            switch (ret)
                            {
                                case 0:
                                    machineIdAndResult.Result = CallbackResult.Success;
                                    break;
                                case -1:
                                    machineIdAndResult.Result = CallbackResult.DeviceConnectionError;
                                    break;
                                case -103:
                                case -101:
                                case -105:
                                case -106:
                                    machineIdAndResult.Result = CallbackResult.SnmpV3SecurityError;
                                    break;
                                default:
                                    machineIdAndResult.Result = CallbackResult.SnmpErrorNack;
                                    break;
                            }
                        }
                    }else if (deviceData.CommunicationType == CommunicationType.USB)
                    {
                        //みんプリの場合何もしない
                        machineIdAndResult.Result = CallbackResult.Success;
                    }


                    // Sends the final callback with the mapped result of the settings write.
                    callbackAction?.Invoke(machineIdAndResult);
                    return machineIdAndResult;
                }
                finally
                {
                    semaphore.Release();
                }
            });

            // As in the other batch methods, results come back in deviceList order.
            return (await Task.WhenAll(tasks).ConfigureAwait(false)).ToList();
        }

        /// <summary>
        /// Maps a serial check failure to a CallbackResult and logs one error line for it. The
        /// success flag is passed through unchanged, and a match returns (true, Success).
        /// </summary>
        public static async Task<(bool, CallbackResult)> IsDeviceSerialMatchAsync(string address, string serial, SnmpConfig config)
        {
            var callbackResult = CallbackResult.Success;
            var (okFlg, str) = await SnmpApplication.IsDeviceSerialMatchAsync(address, serial, config).ConfigureAwait(false);
            if (!okFlg)
            {
                switch (str)
                {
                    // Code 0 combined with a failure means the device answered but its serial
                    // number differs.
                    case 0:
                        callbackResult = CallbackResult.DeviceSnMissmatch;
                        Logger.Error(LogCategory.Snmp, $"Serial Number Missmatch Error:address = {address} Serial Number = {serial}");
                        break;
                    case -1:
                        callbackResult = CallbackResult.DeviceConnectionError;
                        Logger.Error(LogCategory.Snmp, $"Cannot Connect to Device :address = {address} Serial Number = {serial}");
                        break;
                    case -103:
                    case -101:
                    case -105:
                    case -106:
                        callbackResult = CallbackResult.SnmpV3SecurityError;
                        Logger.Error(LogCategory.Snmp, $"SNMPv3 Security Error :address = {address} Serial Number = {serial}");
                        break;
                    default:
                        // Unlike the shared mapping, unknown codes here become UnexpectedError
                        // instead of SnmpErrorNack.
                        callbackResult = CallbackResult.UnexpectedError;
                        Logger.Error(LogCategory.Snmp, $"Unexpected Error :address = {address} Serial Number = {serial}");
                        break;
                }
            }
            return (okFlg, callbackResult);

        }
    }
}
