using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.BrotherOnlineRegistration;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;

namespace Umbrella.PF.BusinessLogic.BrotherOnlineRegistration
{
    using Registration = Umbrella.PF.Control.BrotherOnlineRegistration.BrotherOnlineRegistration;

    /// <summary>
    /// Registers devices with the online service: the PIN code (and proxy) are written over SNMP
    /// and the device's registration status is read until it settles.
    /// </summary>
    public static class BrotherOnlineRegistration
    {
        /// <summary>
        /// Returns one result a device and the devices whose registration status was read, with
        /// that status set.
        /// </summary>
        public static async Task<(List<UmbrellaCallbackResult>, List<DeviceData>)> RegisterDeviceWithBrotherOnline(
            Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> devList, string devicePassword, string pinCode,
            SnmpConfig config, CancellationToken cancelToken, ProxySettings proxy = null, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // At most connectionMax devices are worked on at once; Select starts every device's
            // task and the rest wait on the semaphore. Task.WhenAll keeps devList's order in the
            // results.
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            var (supported, _) = Registration.SplitDevListIntoSupportedDevAndNotSupportedDev(devList);
            // Filled by several devices at once, so every Add is under a lock; its order is that
            // of completion, not of devList.
            var updated = new List<DeviceData>();
            var results = (await Task.WhenAll(devList.Select(async deviceData =>
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    var result = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };
                    // Yields so the work goes on off the caller's thread even when the semaphore
                    // is free at once.
                    await Task.Delay(1).ConfigureAwait(false);
                    // A device still waiting when cancellation comes is reported as Waiting, with
                    // no callback.
                    if (cancelToken.IsCancellationRequested)
                    {
                        result.Result = CallbackResult.Waiting;
                        return result;
                    }

                    result.Result = CallbackResult.Proceeding;
                    // The callback gets this one object twice, as Proceeding and then with the
                    // outcome, so a callback that keeps it sees the last value.
                    callbackAction?.Invoke(result);
                    result.Result = await RegisterAsync(deviceData, supported.Contains(deviceData), devicePassword, pinCode, config, proxy, bUseNodeName, updated).ConfigureAwait(false);
                    callbackAction?.Invoke(result);
                    return result;
                }
                finally
                {
                    semaphore.Release();
                }
            })).ConfigureAwait(false)).ToList();
            return (results, updated);
        }

        private static async Task<CallbackResult> RegisterAsync(DeviceData deviceData, bool supported, string devicePassword, string pinCode,
            SnmpConfig config, ProxySettings proxy, bool bUseNodeName, List<DeviceData> updated)
        {
            if (!supported)
            {
                return CallbackResult.NotSupportedModel;
            }
            // The null test comes first so CheckPinCode is never given null.
            if (pinCode == null || !Registration.CheckPinCode(pinCode))
            {
                return CallbackResult.InvalidPinCode;
            }

            var address = bUseNodeName ? IpUtil.GetIpAddressByHost(deviceData, false) : deviceData.Ip;
            // Each step runs only when the one before it passed, and a failure's code is returned
            // as is.
            var (match, serialResult) = await Umbrella.PF.Control.Snmp.SnmpFunction.IsDeviceSerialMatchAsync(address, deviceData.Serial, config).ConfigureAwait(false);
            if (!match)
            {
                return serialResult;
            }
            var (valid, passwordResult) = await Umbrella.PF.Control.Snmp.SnmpFunction.UmbrellaValidatePasswordAsync(address, devicePassword, config, true, false).ConfigureAwait(false);
            if (!valid)
            {
                return passwordResult;
            }

            // The status is read before the settings are written, because that earlier value is
            // what the check is given.
            var (getError, before) = await SnmpApplication.GetBrotherOnlineRegistrationStatus(address, config).ConfigureAwait(false);
            if (getError != 0)
            {
                return SnmpResult(getError);
            }
            var setError = await Registration.SetBrotherOnlineRegistrationSettings(address, pinCode, deviceData.CharsetRfc, config, proxy).ConfigureAwait(false);
            if (setError != 0)
            {
                return SnmpResult(setError);
            }
            var (checkError, after) = await Registration.CheckBrotherOnlineRegistrationStatus(address, config, (BrotherOnlineRegistrationStatus)Convert.ToInt32(before.IntValue)).ConfigureAwait(false);
            if (checkError != 0)
            {
                return SnmpResult(checkError);
            }

            var status = (BrotherOnlineRegistrationStatus)Convert.ToInt32(after.IntValue);
            // The status is stored and the device listed even for an error status; only devices
            // that got this far are in updated.
            deviceData.BrotherOnlineRegistrationStatus = status;
            lock (updated)
            {
                updated.Add(deviceData);
            }
            switch (status)
            {
                case BrotherOnlineRegistrationStatus.Registered:
                    return CallbackResult.Success;
                case BrotherOnlineRegistrationStatus.Initializing:
                    return CallbackResult.Initializing;
                case BrotherOnlineRegistrationStatus.Unregistered:
                    return CallbackResult.Unregistered;
                case BrotherOnlineRegistrationStatus.ClockError:
                    return CallbackResult.ClockError;
                // An expired code is reported as an invalid PIN code; any status not listed counts
                // as being unable to connect.
                case BrotherOnlineRegistrationStatus.ExpirationError:
                    return CallbackResult.InvalidPinCode;
                case BrotherOnlineRegistrationStatus.DnsErrorOnUnregistered:
                case BrotherOnlineRegistrationStatus.DnsErrorOnRegistered:
                    return CallbackResult.DnsError;
                case BrotherOnlineRegistrationStatus.InternalErrorOnUnregistered:
                case BrotherOnlineRegistrationStatus.InternalErrorOnRegistered:
                    return CallbackResult.InternalError;
                default:
                    return CallbackResult.UnableToConnectBrotherOnline;
            }
        }

        /// <summary>
        /// The SNMP return codes as the other SNMP jobs map them.
        /// </summary>
        private static CallbackResult SnmpResult(int code)
        {
            // Only called with a nonzero code; the four USM codes are SNMPv3 security errors,
            // every other code a NACK.
            switch (code)
            {
                case SnmpErrors.ConnectionError:
                    return CallbackResult.DeviceConnectionError;
                case SnmpErrors.UsmStatsUnsupportedSecLevels:
                case SnmpErrors.UsmStatsUnknownUserNames:
                case SnmpErrors.UsmStatsWrongDigests:
                case SnmpErrors.UsmStatsDecryptionErrors:
                    return CallbackResult.SnmpV3SecurityError;
                default:
                    return CallbackResult.SnmpErrorNack;
            }
        }
    }
}
