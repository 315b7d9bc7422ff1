/*
 * Wraps SnmpApplication calls for password checks, network settings, busy and firmware checks,
 * reboots, registration settings, the custom UI write lock and serial checks, and turns SNMP
 * integer codes into CallbackResult values. Most write operations first call
 * UmbrellaValidatePasswordAsync and return its result unchanged on failure. They then run the SNMP
 * operation and pass its code through ConvertSnmpErrorToCallbackResult. The password check has its
 * own mapping that also recognises account lock and codes 3 and 10. The DeviceData overloads may
 * replace the stored IP with a host lookup result, and they report Success for label printers
 * without any SNMP query. All members are static and share no state.
 */
using System.Threading.Tasks;

using Umbrella.Common.Data.BrotherOnlineRegistration;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.PF.Control.Snmp
{
    /// <summary>
    /// SNMP制御
    /// </summary>
    public static class SnmpFunction
    {
        /// <summary>
        /// パスワード確認を行う
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="password">調べるパスワード</param>
        /// <param name="config">SNMP設定</param>
        /// <param name="outputErrorLog">エラー発生時にエラーログを出力するかどうかのフラグ</param>
        /// <param name="outputDebugLog">エラー発生時にデバッグログを出力するかどうかのフラグ</param>
        /// <returns>パスワードが正しいかどうかのフラグと、処理結果のタプル</returns>
        public static async Task<(bool isValidPassword, CallbackResult result)> UmbrellaValidatePasswordAsync(
            string address, string password, SnmpConfig config, bool outputErrorLog = true, bool outputDebugLog = false)
        {
            // Starts at Success but is overwritten on every failure path, so Success is returned
            // only together with true.
            var snmpCallbackResult = CallbackResult.Success;

            var (result, errorCode) = await SnmpApplication.ValidatePasswordAsync(address, password, config).ConfigureAwait(false);
            if (result == SnmpApplication.ValidatePasswordResult.Success)
            {
                return (true, snmpCallbackResult);
            }
            else if (result == SnmpApplication.ValidatePasswordResult.AccountLock)
            {
                // Account lock is decided from the result kind alone, so errorCode is not
                // consulted here.
                snmpCallbackResult = CallbackResult.AdminAccountLocked;
            }
            else
            {
                // Codes are mapped as follows: -1 becomes ConnectionError; -101, -103, -105, -106
                // and -107 become ApiSnmpv3SecurityError; 3 and 10 become PasswordIncorrect. Any
                // other code, including 0, becomes ApiSnmpError. For example, errorCode 10 yields
                // (false, PasswordIncorrect).
                switch (errorCode)
                {
                    case -1:
                        snmpCallbackResult = CallbackResult.ConnectionError;
                        break;
                    case -101:
                    case -103:
                    case -105:
                    case -106:
                    case -107:
                        snmpCallbackResult = CallbackResult.ApiSnmpv3SecurityError;
                        break;
                    case 3:
                    case 10:
                        snmpCallbackResult = CallbackResult.PasswordIncorrect;
                        break;
                    default:
                        snmpCallbackResult = CallbackResult.ApiSnmpError;
                        break;
                }
            }

            // The error log is on by default and the debug log off. Both can be enabled together,
            // and only the debug variant includes the raw errorCode.
            if (outputErrorLog)
            {
                switch (snmpCallbackResult)
                {
                    case CallbackResult.ConnectionError:
                        Logger.Error(LogCategory.NetWork, "Password check: Connection error (Address = " + address + ")");
                        break;
                    case CallbackResult.PasswordIncorrect:
                        Logger.Error(LogCategory.NetWork, "Password check: Password incorrect (Address = " + address + ")");
                        break;
                    case CallbackResult.AdminAccountLocked:
                        Logger.Error(LogCategory.NetWork, "Password check: Admin account Locked (Address = " + address + ")");
                        break;
                    case CallbackResult.ApiSnmpv3SecurityError:
                        Logger.Error(LogCategory.NetWork, "Password check: SNMPv3 Security Error (Address = " + address + ")");
                        break;
                    default:
                        Logger.Error(LogCategory.NetWork, "Password check: Snmp error (Address = " + address + ")");
                        break;
                }
            }

            // The branches match the error log above, so a change to one usually needs the same
            // change in the other.
            if (outputDebugLog)
            {
                switch (snmpCallbackResult)
                {
                    case CallbackResult.ConnectionError:
                        Logger.Debug(LogCategory.NetWork, string.Format("Password check: Connection error (Error = {0}, Address = {1})", errorCode, address));
                        break;
                    case CallbackResult.PasswordIncorrect:
                        Logger.Debug(LogCategory.NetWork, string.Format("Password check: Password incorrect (Error = {0}, Address = {1})", errorCode, address));
                        break;
                    case CallbackResult.AdminAccountLocked:
                        Logger.Debug(LogCategory.NetWork, string.Format("Password check: Admin account Locked (Error = {0}, Address = {1})", errorCode, address));
                        break;
                    case CallbackResult.ApiSnmpv3SecurityError:
                        Logger.Debug(LogCategory.NetWork, string.Format("Password check: SNMPv3 Security Error (Error = {0}, Address = {1})", errorCode, address));
                        break;
                    default:
                        Logger.Debug(LogCategory.NetWork, string.Format("Password check: Snmp error (Error = {0}, Address = {1})", errorCode, address));
                        break;
                }
            }

            // Every path reaching here returns false, so callers may branch on the bool alone and
            // use the result for the reason.
            return (false, snmpCallbackResult);
        }

        /// <summary>
        /// Change device password
        /// </summary>
        /// <param name="address">device ip address</param>
        /// <param name="oldPassword">old password</param>
        /// <param name="newPassword">new password</param>
        /// <param name="config">SNMP config</param>
        /// <returns>callback</returns>
        public static async Task<CallbackResult> ChangeDevicePasswordAsync(
            string address, string oldPassword, string newPassword, SnmpConfig config)
        {
            // The old password is checked with the default logging settings, and a failed check
            // returns before any change is attempted.
            var (isValidPassword, validateResult) = await UmbrellaValidatePasswordAsync(address, oldPassword, config).ConfigureAwait(false);
            if (!isValidPassword)
            {
                return validateResult;
            }

            var (isSuccess, errorCode) = await SnmpApplication.ChangePasswordAsync(address, oldPassword, newPassword, config).ConfigureAwait(false);
            if (!isSuccess)
            {
                // errorCode is converted only when isSuccess is false; a successful change always
                // returns Success.
                return ConvertSnmpErrorToCallbackResult(errorCode, address);
            }

            return CallbackResult.Success;
        }

        /// <summary>
        /// デバイスのネットワーク設定を行う
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="newIpAddress">設定したいIPアドレス</param>
        /// <param name="subnetMask">設定したいサブネットマスク</param>
        /// <param name="gateway">設定したいゲートウェイアドレス</param>
        /// <param name="ipMethod">設定するIPメソッド</param>
        /// <param name="nodeName">設定するnodename</param>
        /// <param name="location">設定するLocation</param>
        /// <param name="contact">
        /// 設定するContact
        /// Location, Contactは、nodenameがnullの時に設定しても意味がない
        /// </param>
        /// <param name="charset">設定する文字コード</param>
        /// <param name="password">デバイスのパスワード</param>
        /// <param name="config">SNMP設定</param>
        /// <returns>処理結果</returns>
        public static async Task<CallbackResult> SetNetworkSettingAsync(
            string address, string? newIpAddress, string? subnetMask, string? gateway, int? ipMethod,
            string? nodeName, string? location, string? contact, CharsetRfc3808 charset, string? password, SnmpConfig config)
        {
            var (isPasswordAuthenticationSuccess, result) = await UmbrellaValidatePasswordAsync(address, password, config).ConfigureAwait(false);
            if (!isPasswordAuthenticationSuccess)
            {
                // Nothing is written to the device unless the password check passes.
                return result;
            }

            // All optional settings are forwarded as given, including nulls; their meaning is left
            // to SnmpApplication.
            var errorCode = await SnmpApplication.SetNetworkSettingAsync(
                address, newIpAddress, subnetMask, gateway, ipMethod, nodeName, location, contact, charset, config).ConfigureAwait(false);

            // The code from the set operation alone decides the result: 0 gives Success, and any
            // other code is logged and mapped.
            return ConvertSnmpErrorToCallbackResult(errorCode, address);
        }

        /// <summary>
        /// デバイスがビジー状態かを確認する
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="config">Snmp設定</param>
        /// <returns>処理状態</returns>
        public static async Task<CallbackResult> IsDeviceBusyAsync(string address, SnmpConfig config)
        {
            // The address is passed straight through, with no label-printer shortcut or host
            // lookup, unlike the DeviceData overload below.
            return await SnmpApplication.IsDeviceBusyAsync(address, config).ConfigureAwait(false);
        }

        /// <summary>
        /// チェックしたいデバイスにFirmwareのUpdateファイルを送れるかどうかを確認する
        /// </summary>
        /// <param name="deviceData">チェックしたいデバイス</param>
        /// <param name="config">Snmpの設定</param>
        /// <param name="bUseNodeName">nodenameを使用するかどうか</param>
        /// <returns>送れるかどうか</returns>
        public static async Task<CallbackResult> IsFirmwareUpdatePossibleAsync(DeviceData deviceData, SnmpConfig config, bool bUseNodeName = true)
        {
            // Label printers report Success without any SNMP query.
            if (deviceData.ModelType == ModelType.LabelPrinter)
            {
                return CallbackResult.Success;
            }

            // Starts from the stored Ip without checking it, unlike IsDeviceBusyAsync(DeviceData),
            // which first blanks an invalid IP.
            var address = deviceData.Ip;
            if (bUseNodeName)
            {
                // When bUseNodeName is set, the host lookup result is used; an empty result keeps
                // the IP, as in IsDeviceBusyAsync.
                string ipAddress = IpUtil.GetIpAddressByHost(deviceData, false);
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    address = ipAddress;
                }
            }

            // When bUseNodeName is false or the lookup returns empty, the stored Ip is queried
            // exactly as it is.
            return await SnmpApplication.IsFirmwareUpdatePossibleAsync(address, config).ConfigureAwait(false);
        }

        /// <summary>
        /// デバイスがビジー状態かを確認する
        /// </summary>
        /// <param name="deviceData">チェックしたいデバイス情報</param>
        /// <param name="config">Snmpの設定</param>
        /// <param name="bUseNodeName">nodenameを使用するかどうか</param>
        /// <returns>処理状態</returns>
        public static async Task<CallbackResult> IsDeviceBusyAsync(DeviceData deviceData, SnmpConfig config, bool bUseNodeName = true)
        {
            // Same label-printer shortcut as IsFirmwareUpdatePossibleAsync.
            if (deviceData.ModelType == ModelType.LabelPrinter)
            {
                return CallbackResult.Success;
            }

            // The stored Ip is kept only if IsValidIpAddress accepts it, with IsValidIpv6Address
            // choosing the form checked; otherwise the address starts empty.
            var address = IpUtil.IsValidIpAddress(deviceData.Ip, IpUtil.IsValidIpv6Address(deviceData.Ip)) ? deviceData.Ip : string.Empty;
            // IP Addressとして有効な値でない時にnodenameを使おうとするのでチェック
            if (bUseNodeName)
            {
                // The IPv6 flag for the lookup is taken from the already filtered address, so
                // after an invalid stored Ip it is computed on an empty string.
                string ipAddress = IpUtil.GetIpAddressByHost(deviceData, IpUtil.IsValidIpv6Address(address)); // nodenameからipアドレスを取り出す
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    address = ipAddress;
                }
            }

            // If bUseNodeName is false and the stored Ip was invalid, the busy query is sent with
            // an empty address.
            return await SnmpApplication.IsDeviceBusyAsync(address, config).ConfigureAwait(false);
        }

        /// <summary>
        /// デバイスのネットワーク設定を初期化する（通知IFも初期化される）
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="password">デバイスのパスワード</param>
        /// <param name="config">SNMP設定</param>
        /// <returns>処理結果</returns>
        public static async Task<CallbackResult> NetworkResetAsync(string address, string? password, SnmpConfig config)
        {
            // The reset runs only after the password check passes, and a failed check is returned
            // unchanged.
            var (isPasswordAuthenticationSuccess, result) = await UmbrellaValidatePasswordAsync(address, password, config).ConfigureAwait(false);
            if (!isPasswordAuthenticationSuccess)
            {
                return result;
            }

            var errorCode = await SnmpApplication.NetworkResetAsync(address, config).ConfigureAwait(false);
            // 0 yields Success; every other code is logged with the address before being mapped.
            return ConvertSnmpErrorToCallbackResult(errorCode, address);
        }

        /// <summary>
        /// デバイスを再起動する
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="config">SNMP設定</param>
        /// <returns>処理結果</returns>
        public static async Task<int> DeviceRebootAsync(string address, SnmpConfig config)
        {
            // Returns the raw int code, unconverted and without a password check, so callers must
            // interpret it themselves; DeviceRebootWithoutPasswordValidationAsync makes the same
            // call but converts the code.
            return await SnmpApplication.DeviceRebootAsync(address, config).ConfigureAwait(false);
        }

        /// <summary>
        /// パスワードによるバリデーションを一切行わずにデバイスを再起動する
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="config">Snmp設定</param>
        /// <returns>処理結果</returns>
        public static async Task<CallbackResult> DeviceRebootWithoutPasswordValidationAsync(string address, SnmpConfig config)
        {
            int errorCode = await SnmpApplication.DeviceRebootAsync(address, config).ConfigureAwait(false);
            // The reboot code goes through the shared mapping, so -1 becomes ConnectionError and
            // unlisted codes become ApiSnmpError.
            return ConvertSnmpErrorToCallbackResult(errorCode, address);
        }

        /// <summary>
        /// パスワードによるバリデーションを行ってデバイスを再起動する
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="password">アカウントパスワード</param>
        /// <param name="config">Snmp設定</param>
        /// <returns>処理結果</returns>
        public static async Task<CallbackResult> DeviceRebootWithPasswordValidationAsync(string address, string? password, SnmpConfig config)
        {
            // The reboot request is sent only after the password check succeeds.
            var (isPasswordAuthenticationSuccess, result) = await UmbrellaValidatePasswordAsync(address, password, config).ConfigureAwait(false);
            if (!isPasswordAuthenticationSuccess)
            {
                return result;
            }

            var errorCode = await SnmpApplication.DeviceRebootAsync(address, config).ConfigureAwait(false);
            return ConvertSnmpErrorToCallbackResult(errorCode, address);
        }

        /// <summary>
        /// Set online registration settings
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="devicePassword">device password</param>
        /// <param name="pinCode">pin code</param>
        /// <param name="charset">charset</param>
        /// <param name="config">SNMP config</param>
        /// <param name="proxy">proxy setting</param>
        /// <returns>callback result</returns>
        public static async Task<CallbackResult> SetBrotherOnlineRegistrationSettingsAsync(string address, string? devicePassword, string pinCode, CharsetRfc3808 charset, SnmpConfig config, ProxySettings? proxy = null)
        {
            var (isPasswordAuthenticationSuccess, result) = await UmbrellaValidatePasswordAsync(address, devicePassword, config).ConfigureAwait(false);
            if (!isPasswordAuthenticationSuccess)
            {
                return result;
            }

            // proxy defaults to null and is forwarded as given.
            var errorCode = await SnmpApplication.SetBrotherOnlineRegistrationSettings(address, pinCode, charset, config, proxy).ConfigureAwait(false);
            return ConvertSnmpErrorToCallbackResult(errorCode, address);
        }

        /// <summary>
        /// デバイスのカスタムUIの書き込みロック状態とパスワードを設定する.
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="devicePassword">対象デバイスのパスワード</param>
        /// <param name="bWriteLockOn">書き込みロックを有効にするかどうか</param>
        /// <param name="writeLockPassword">書き込みロック設定時に使用するパスワード。bWriteLockOn がfalseのときはこの値は無視される。</param>
        /// <param name="config">SNMP設定</param>
        /// <returns>処理結果</returns>
        public static async Task<CallbackResult> SetCustomUiWriteLockAsync(
            string address, string? devicePassword, bool bWriteLockOn, string? writeLockPassword, SnmpConfig config)
        {
            var (isPasswordAuthenticationSuccess, result) = await UmbrellaValidatePasswordAsync(address, devicePassword, config).ConfigureAwait(false);
            if (!isPasswordAuthenticationSuccess)
            {
                return result;
            }

            // The device password has already been accepted here; writeLockPassword is forwarded
            // even when bWriteLockOn is false.
            var errorCode = await SnmpApplication.SetRemixUiDataWriteLock(address, bWriteLockOn, writeLockPassword, config).ConfigureAwait(false);

            // Codes 3 and 10 are checked before the shared mapping, which would otherwise turn
            // them into ApiSnmpError. For this operation they become
            // CustomUiWritePasswordIncorrect.
            switch (errorCode)
            {
                case 3:
                case 10:
                    return CallbackResult.CustomUiWritePasswordIncorrect;
                default:
                    return ConvertSnmpErrorToCallbackResult(errorCode, address);
            }
        }

        /// <summary>
        /// 対象デバイスのシリアル番号チェックを行う
        /// </summary>
        /// <param name="address">対象アドレス</param>
        /// <param name="serial">対象機種のシリアル番号</param>
        /// <param name="config">SNMP設定</param>
        /// <returns>処理結果</returns>
        public static async Task<(bool isMatch, CallbackResult result)> IsDeviceSerialMatchAsync(string address, string serial, SnmpConfig config)
        {
            var result = CallbackResult.Success;
            var (isMatch, errorCode) = await SnmpApplication.IsDeviceSerialMatchAsync(address, serial, config).ConfigureAwait(false);
            // errorCode is examined only when there is no match; a match returns (true, Success)
            // whatever the code.
            if (!isMatch)
            {
                // Codes -101, -103 and -105 to -107 are reported as SNMPv3 security errors, and -1
                // as a connection error, the same as in the other mappings in this class.
                switch (errorCode)
                {
                    case -101:
                    case -103:
                    case -105:
                    case -106:
                    case -107:
                        // SNMPの認証エラー、タイムアウト送信等のエラー(SNMPv3関連のエラーが多い)
                        result = CallbackResult.ApiSnmpv3SecurityError;
                        Logger.Error(LogCategory.NetWork, "SNMPv3 Security Error :address = " + address + " Serial Number = " + serial);
                        break;
                    case -1:
                        // デバイス接続エラー
                        result = CallbackResult.ConnectionError;
                        Logger.Error(LogCategory.NetWork, "Cannot Connect to Device :address = " + address + " Serial Number = " + serial);
                        break;
                    // Here 0 together with no match means a serial mismatch, unlike
                    // ConvertSnmpErrorToCallbackResult, where 0 means success.
                    case 0:
                        // シリアルナンバー不一致
                        result = CallbackResult.SerialNumberMiss;
                        Logger.Error(LogCategory.NetWork, "Serial Number Missmatch Error:address = " + address + " Serial Number = " + serial);
                        break;
                    default:
                        // その他エラー
                        result = CallbackResult.ErrorOccured;
                        Logger.Error(LogCategory.NetWork, "Unexpected Error :address = " + address + " Serial Number = " + serial);
                        break;
                }
            }

            // isMatch is returned as received, so callers can test it alone and use result for the
            // reason.
            return (isMatch, result);
        }

        /// <summary>
        /// エラーコードをCallbackResultにて変換する
        /// </summary>
        /// <param name="errorCode">エラーコード</param>
        /// <param name="address">対象IPアドレス</param>
        /// <returns>コールバック結果</returns>
        private static CallbackResult ConvertSnmpErrorToCallbackResult(int errorCode, string address)
        {
            // Mapping shared by the operations after their password check; every non-zero code is
            // logged with the address. For example, -105 is logged as an SNMPv3 security error and
            // returned as ApiSnmpv3SecurityError, while 3 becomes ApiSnmpError, unlike in the
            // password check.
            switch (errorCode)
            {
                case 0:
                    return CallbackResult.Success;
                case -1:
                    Logger.Error(LogCategory.NetWork, "Connection error. (Address = " + address + ")");
                    return CallbackResult.ConnectionError;
                case -101:
                case -103:
                case -105:
                case -106:
                case -107:
                    Logger.Error(LogCategory.NetWork, "SNMPv3 security error. (Address = " + address + ")");
                    return CallbackResult.ApiSnmpv3SecurityError;
                default:
                    Logger.Error(LogCategory.NetWork, "Snmp error. (Address = " + address + ")");
                    return CallbackResult.ApiSnmpError;
            }
        }
    }
}
