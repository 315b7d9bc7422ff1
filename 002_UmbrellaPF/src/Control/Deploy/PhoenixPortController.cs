/*
 * Handles device operations over the SERIO control library: capability probes, session-backed
 * controller creation, PJL and firmware streaming, and mapping DPK status codes to setting errors.
 * The capability checks build a short-lived control from an IP address and the fixed user agent,
 * then read one flag from the returned capabilities. Any exception in a probe is logged and
 * reported as false. CreatePhoenixPortController builds a configured instance, then reuses or
 * creates a session keyed by task id in the shared PhoenixSessionManager and attaches it. The PJL
 * and firmware helpers build a fresh instance per call and never attach a session. CanProceed
 * turns a DPK status into pass or fail and records why it failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.firmware;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.pjl;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;
using Environment = Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Environment;

namespace Umbrella.PF.Control.Deploy
{
    public class PhoenixPortController
    {
        /// <summary>
        /// Sent as the user agent both in the session config built by the constructor and in every
        /// capability query.
        /// </summary>
        private static readonly string UserAgent = "MDT";

        /// <summary>
        /// Returns false without querying the device when the interface has no data control
        /// support. Failures go to the general Logger, while the two siblings below write to the
        /// per-device debug log instead.
        /// </summary>
        public static async Task<bool> IsDPKSettingSupported(DeviceProfile device)
        {
            try
            {
                if (device.Interface.DataControlSupport)
                {
                    var capabilities = await GetPhoenixCapabilities(device).ConfigureAwait(false);
                    return capabilities.SupportDPK();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.System, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Same flow as IsDPKSettingSupported, but reads SupportDataPort and logs errors through
        /// WriteDebugLog with the device label.
        /// </summary>
        public static async Task<bool> IsDataPortSupported(DeviceProfile device)
        {
            try
            {
                if (device.Interface.DataControlSupport)
                {
                    var capabilities = await GetPhoenixCapabilities(device).ConfigureAwait(false);
                    return capabilities.SupportDataPort();
                }
            }
            catch (Exception ex)
            {
                await WriteDebugLog(device, SettingLogger.LogLevel.Error, ex.Message).ConfigureAwait(false);
            }
            return false;
        }

        /// <summary>
        /// Same flow again, reading SupportAction. A device without data control support gives
        /// false, as any thrown exception does.
        /// </summary>
        public static async Task<bool> IsActionSupported(DeviceProfile device)
        {
            try
            {
                if (device.Interface.DataControlSupport)
                {
                    var capabilities = await GetPhoenixCapabilities(device).ConfigureAwait(false);
                    return capabilities.SupportAction();
                }
            }
            catch (Exception ex)
            {
                await WriteDebugLog(device, SettingLogger.LogLevel.Error, ex.Message).ConfigureAwait(false);
            }
            return false;
        }

        /// <summary>
        /// Takes a raw IP rather than a DeviceProfile, so it skips the DataControlSupport check and
        /// always queries the device. Failures are logged at debug level together with the IP.
        /// </summary>
        public static async Task<bool> IsPjlSupportedAsync(string ip)
        {
            try
            {
                var capabilities = await GetPhoenixCapabilitiesAsync(ip).ConfigureAwait(false);
                return capabilities.SupportPjl();
            }
            catch (Exception ex)
            {
                Logger.Debug(LogCategory.PortControl, "IsPjlSupportedAsync(" + ip + ") : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Mirrors IsPjlSupportedAsync but reads SupportFirmware.
        /// </summary>
        public static async Task<bool> IsFirmwareSupportedAsync(string ip)
        {
            try
            {
                var capabilities = await GetPhoenixCapabilitiesAsync(ip).ConfigureAwait(false);
                return capabilities.SupportFirmware();
            }
            catch (Exception ex)
            {
                Logger.Debug(LogCategory.PortControl, "IsFirmwareSupportedAsync(" + ip + ") : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sessions are cached by taskId alone, so later calls with the same taskId reuse the first
        /// session even if the device or user differs. Failures give a null controller and the
        /// exception instead of throwing, so callers must check the first item.
        /// </summary>
        public static async Task<(PhoenixPortController Controller, Exception Error)> CreatePhoenixPortController(string taskId, DeviceProfile device, string targetUser = "admin")
        {
            // The instance is built before the session lookup because its Controller is what
            // creates a new session on a cache miss.
            var controller = new PhoenixPortController(device, targetUser);

            try
            {
                // On a miss, a new session is created through this controller and stored under
                // taskId. Later calls with the same taskId then get that session back.
                var sessionObject = PhoenixSessionManager.Instance.GetSessionObject(taskId);
                if (sessionObject == null)
                {
                    sessionObject = await controller.Controller.CreateSessionControl().ConfigureAwait(false);
                    PhoenixSessionManager.Instance.AddSessionObject(taskId, sessionObject);
                }
                controller.SessionObject = sessionObject;
                // Only the BrNewSessionControl type exposes SessionId, so other session types are
                // attached without this log line.
                if (controller.SessionObject is BrNewSessionControl bsc)
                {
                    await WriteDebugLog(device, SettingLogger.LogLevel.Information,
                        string.Format("[PhoenixPortController] Session ID : {0}", bsc.SessionId)).ConfigureAwait(false);
                }
                return (controller, null);
            }
            catch (Exception ex)
            {
                // The exception is logged to the device debug log and handed back in the tuple
                // rather than rethrown.
                await WriteDebugLog(device, SettingLogger.LogLevel.Error, ex.Message).ConfigureAwait(false);
                return (null, ex);
            }
        }

        /// <summary>
        /// Stays null on instances made by SendAndReadPjlAsync and SendFirmwareAsync; only
        /// CreatePhoenixPortController assigns it.
        /// </summary>
        public IBrSessionControl SessionObject { get; private set; }
        public IBrNewPhoenixControl Controller { get; }

        /// <summary>
        /// Private, so instances come only from the static methods here. The node name is the
        /// device IP, the credentials are targetUser and DevicePassword, and the lock policy is
        /// AllFunction.
        /// </summary>
        private PhoenixPortController(DeviceProfile device, string targetUser)
        {
            var config = new BrSerioControlConfig();
            config.SetNodeName(device.Interface.IPAddress);
            config.setUA(UserAgent);
            config.setUsername(targetUser);
            config.setPassword(device.DevicePassword);
            config.SetSessionLockPolicy(BrSessionLockPolicy.AllFunction);
            Controller = Environment.Current.CreateNewPhoenixControl(config);
        }

        private static async Task<IBrCapabilities> GetPhoenixCapabilities(DeviceProfile device)
        {
            return await GetPhoenixCapabilitiesAsync(device.Interface.IPAddress);
        }

        /// <summary>
        /// A new control object is created for each query, so capabilities are fetched anew on
        /// every probe rather than cached.
        /// </summary>
        private static async Task<IBrCapabilities> GetPhoenixCapabilitiesAsync(string ip)
        {
            return await Environment.Current.CreatePhoenixControl(ip, UserAgent).ExecuteGetMfpCapabilities().ConfigureAwait(false);
        }

        /// <summary>
        /// The optional result stream is passed through unchanged, null included. Exceptions
        /// propagate to the caller, unlike in the capability probes.
        /// </summary>
        public static async Task<BrPjlResponseStatusType> SendAndReadPjlAsync(DeviceProfile device, Stream request, Stream result = null, string targetUser = "admin")
        {
            var InternalPortController = new PhoenixPortController(device, targetUser);
            return await InternalPortController.Controller.ExecutePjlPortAsync(request, result);
        }

        /// <summary>
        /// Builds its own instance just like SendAndReadPjlAsync, with no session attached.
        /// Exceptions propagate to the caller.
        /// </summary>
        public static async Task<BrFirmwareResponseStatus> SendFirmwareAsync(DeviceProfile device, Stream request, string targetUser = "admin")
        {
            var InternalPortController = new PhoenixPortController(device, targetUser);
            return await InternalPortController.Controller.ExecuteFirmwarePortAsync(request);
        }

        /// <summary>
        /// Returns true only for None and DoneWithSomeUnsupportedItems. Every other outcome appends
        /// one SettingErrorInfo to errors and returns false. errors must be non-null, because the
        /// catch block also adds to it.
        /// </summary>
        public static bool CanProceed(BrDPKStatus status, ref List<SettingErrorInfo> errors)
        {
            try
            {
                var error = SettingNativeConvertHelper.PJLWrapper.ErrorDic[status.Code];
                switch (error)
                {
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.None:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems:
                        return true;

                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.InvalidPassword:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.EncDecError:
                        // Both a wrong password and an encryption or decryption failure map to
                        // AuthenticationError with one shared message covering either cause.
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.AuthenticationError, "Password is incorrect or the specified .edpk file is not packaged with correct password."));
                        break;

                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.AttributeError:
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, "The \"$.attributes.software_id\" field in the setting file is not compatible with the target device."));
                        break;

                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.PjlUelNotFound:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.HeaderError:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.DataError:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.UnpackError:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.InvalidDataSize:
                        // error.ToString() gives the enum member name, such as DataError, as the
                        // message.
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, error.ToString()));
                        break;

                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.PrinterBusy:
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceBusy, error.ToString()));
                        break;

                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.MemoryError:
                    case SettingNativeConvertHelper.PJLWrapper.ErrorType.FileAccessError:
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceInternalError, error.ToString()));
                        break;

                    default:
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, error.ToString()));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the block, such as one from the ErrorDic lookup, becomes an
                // Other error carrying the exception message, and the method then returns false.
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ex.Message));
            }
            return false;
        }

        private static async Task WriteDebugLog(DeviceProfile targetDevice, SettingLogger.LogLevel level, string log)
        {
            // Prefixes the device label to the message so entries can be told apart by device.
            await SettingDebugger.Instance.WriteLineAsync(level, targetDevice.ToDeviceLabelForLog() + log).ConfigureAwait(false);
        }
    }
}
