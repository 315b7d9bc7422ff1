/*
 * Sends a custom UI data file to many devices in parallel and turns a device-side write lock for
 * that data on or off, reporting each device's outcome through a callback and in the returned
 * array. Both public entry points start one task per device and cap how many run at once with a
 * SemaphoreSlim sized by connectionMax. A device that passes the support check first gets an
 * InProgress callback, then exactly one final result. Network devices go through SNMP calls and an
 * SNMP reboot; USB devices go through PML writes over an ADS handle (ModelType.System17) or a
 * PjlUsbWrapper. CheckWriteLockValue, CustomUiSnmpReboot and the two Return helpers are shared by
 * both flows; each helper that ends a device reports its result through the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.SnmpFunction;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.Snmp;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.BusinessLogic.CustomUiDeploy
{
    /// <summary>
    /// Umbrella Custom UI deploy Wrapper Class.
    /// </summary>
    public static class CustomUiDeploy
    {
        /// <summary>
        /// Passed as the wait limit to DeviceUtil.IsDeviceShutdown after the data has been sent. A
        /// timeout there is only logged and does not fail the device.
        /// </summary>
        private const int ShutdownWaitTime = 30;

        /// <summary>
        /// Distribute UI data.
        /// </summary>
        public static async Task<UmbrellaCallbackResult[]> SetCustomUiData(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> deviceList, string remixUiDataPath, string writeLockPassword, bool rebootWait, int maxWaitTime, SnmpConfig config, CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // セマフォを準備
            SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            // One lambda runs per device; Task.WhenAll returns the results in the same order as
            // deviceList. All tasks are created up front and queue on the semaphore, which is
            // local to this call, so connectionMax only limits devices within one call.
            return await Task.WhenAll(deviceList.Select(async deviceData =>
            {
                // The try starts before WaitAsync so the finally releases the semaphore even when
                // a step throws. An exception is not caught here and surfaces from the awaited
                // WhenAll.
                try
                {
                    // セマフォを取得できるまで待機
                    await semaphore.WaitAsync();
                    
                    // 戻り値返却用：機器IDと成否が格納された型
                    UmbrellaCallbackResult machineIdAndResult = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    // The delay makes the lambda yield, and ConfigureAwait(false) lets the rest
                    // run on a pool thread rather than the caller's context.
                    await Task.Delay(1).ConfigureAwait(false);
                    // The token is checked only once per device, right after it gets a semaphore
                    // slot. Later steps, including the send and the boot waits, never look at it
                    // again.
                    if (cancelToken.IsCancellationRequested)
                    {
                        Logger.Inform(LogCategory.CustomUiDeploy, "SetCustomUiData:Cancelled.");
                        // A cancelled device gets only this final Cancel callback, with no
                        // InProgress before it.
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.Cancel);
                    }

                    // Check Custom UI support.
                    if (!deviceData.CustomUiSupport)
                    {
                        // Unsupported devices get only the final callback, with no Proceeding
                        // before it.
                        machineIdAndResult.Result = CallbackResult.UiFailureFirmware;
                        callbackAction?.Invoke(machineIdAndResult);
                        Logger.Debug(LogCategory.CustomUiDeploy, "Not support.(Model Name = " + deviceData.ModelName + ", Serial = " + deviceData.Serial + ", Device Id = " + deviceData.MachineId + ")");
                        return machineIdAndResult;
                    }
                    // Proceeding is sent only after the support check. Every return path after
                    // this reports exactly one final result through the callback.
                    callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = deviceData.MachineId, Result = CallbackResult.InProgress });

                    // Starts as the stored IP. For network devices with bUseNodeName it is
                    // replaced by the resolved IPv4 address. The USB path passes it on unchanged,
                    // and CheckWriteLockValue does not use it for USB.
                    string address = deviceData.Ip;
                    if (deviceData.CommunicationType == CommunicationType.Network)
                    {
                        if (bUseNodeName)
                        {
                            address = IpUtil.GetHostIpv4Address(deviceData);
                        }
                        (bool result, CallbackResult error) = await SnmpFunction.SnmpFunction.UmbrellaValidatePasswordAsync(address, deviceData.DevicePassword, config).ConfigureAwait(false);
                        if (!result)
                        {
                            return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, error);
                        }
                    }

                    // Passing true requires the device to report the data as currently unlocked
                    // (SNMP value 0, USB string "30"); otherwise the device ends with WriteLocked.
                    // A null return means the check passed and deployment goes on; a non-null
                    // result has already been reported.
                    UmbrellaCallbackResult iResult = await CheckWriteLockValue(callbackAction, true, deviceData, address, machineIdAndResult, config).ConfigureAwait(false);
                    if (iResult != null)
                    {
                        return iResult;
                    }

                    // Open file stream.
                    FileStream fs;
                    try
                    {
                        // The file is opened separately by each device task, and FileShare.Read
                        // lets concurrent tasks hold it open at once. It is read again for every
                        // device instead of once per call.
                        fs = new FileStream(remixUiDataPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, ex.Message);
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.FileNotFound);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.NoPermission);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:" + ex.Message);
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.Failure);
                    }

                    // The whole file is loaded into memory and sent as one byte array.
                    byte[] dataBytes = new byte[fs.Length];
                    fs.Read(dataBytes, 0, dataBytes.Length);
                    fs.Close();

                    // Send Custom UI data.
                    Control.Send.Send sendApp = new Control.Send.Send();
                    // The data is sent as DataType.Firmware. Any non-Success result from the send
                    // becomes the device's final result unchanged.
                    CallbackResult result2 = await sendApp.SendFileToDevice(deviceData, dataBytes, DataType.Firmware, config, bUseNodeName, false).ConfigureAwait(false);
                    if (result2 != CallbackResult.Success)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:Port9100 Failed.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, result2);
                    }

                    // The result of this shutdown wait is only logged. The network and USB boot
                    // waits that follow decide success.
                    if (!await DeviceUtil.IsDeviceShutdown(deviceData, ShutdownWaitTime, bUseNodeName))
                    {
                        Logger.Warn(LogCategory.CustomUiDeploy, "SetCustomUiData:No device shutdown.");
                    }

                    // The network sequence after sending is: wait for the device to answer SNMP,
                    // turn the write lock on with writeLockPassword, then reboot. Each failing
                    // SNMP code is mapped by ReturnCustomUiSnmpResult.
                    if (deviceData.CommunicationType == CommunicationType.Network)
                    {
                        // Device boot wait.
                        int snmpResult = await SnmpApplication.SnmpWait(address, maxWaitTime, "1.3.6.1.4.1.2435.2.4.3.2435.5.55.2.0", config);

                        if (snmpResult != (int)CallbackResult.Success)
                        {
                            Logger.Error(LogCategory.CustomUiDeploy, string.Format("SetCustomUiData:SNMP Error SnmpWait:{0}", snmpResult));
                            return ReturnCustomUiSnmpResult(callbackAction, machineIdAndResult, snmpResult);
                        }

                        // Set RemixData.bin write lock on.
                        snmpResult = await SnmpApplication.SetRemixUiDataWriteLock(address, true, writeLockPassword, config).ConfigureAwait(false);

                        if (snmpResult != (int)CallbackResult.Success)
                        {
                            Logger.Error(LogCategory.CustomUiDeploy, string.Format("SetCustomUiData:SNMP Error SetRemixUiDataWriteLock:{0}", snmpResult));
                            return ReturnCustomUiSnmpResult(callbackAction, machineIdAndResult, snmpResult);
                        }

                        // Reboot.
                        return await CustomUiSnmpReboot(callbackAction, address, rebootWait, maxWaitTime, machineIdAndResult, config);
                    }

                    // USB devices first wait to boot, then get a lock write and a second PML
                    // write, then another boot wait. Each step runs only if the previous one
                    // succeeded, and any failure leaves UsbWriteError.
                    if (deviceData.CommunicationType == CommunicationType.Usb)
                    {
                        // A failed boot wait is reported as UsbWriteError, not as a timeout or
                        // network result.
                        if (!PjlUtil.WaitBootDeviceForUsb(deviceData, maxWaitTime, 10))
                        {
                            Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:Failed to reboot.");
                            return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.UsbWriteError);
                        }

                        string oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.4.0";
                        // System17 models are driven through an ADS USB handle. Other models use
                        // PjlUsbWrapper with the printer handler and driver name it supplies.
                        if (deviceData.ModelType == ModelType.System17)
                        {
                            using USBDevice adsDevice = AdsPjl.GetAdsDevice(deviceData.ModelName, deviceData.Serial, out CallbackResult status);
                            // A null handle means the device could not be opened. The status
                            // returned by GetAdsDevice becomes the device's result.
                            if (adsDevice == null)
                            {
                                Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:ADS Open Error.");
                                return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, status);
                            }

                            // Set Custom UI data write lock. (ADS)
                            bool pmlResult = PmlUtil.SetPmlLDataAdsUsb(adsDevice, oid, writeLockPassword);
                            // Result is overwritten at each step, so the final value is Success
                            // only if the lock write, the write of 21930 and the boot wait all
                            // succeed.
                            machineIdAndResult.Result = pmlResult ? CallbackResult.Success : CallbackResult.UsbWriteError;

                            if (machineIdAndResult.Result == CallbackResult.Success)
                            {
                                // This second write goes to a different OID with the integer 21930
                                // and runs only after the lock write succeeded.
                                pmlResult = PmlUtil.SetPmlLDataAdsUsb(adsDevice, "1.3.6.1.4.1.1240.2.3.4.2.3.0", 21930);
                                machineIdAndResult.Result = pmlResult ? CallbackResult.Success : CallbackResult.UsbWriteError;

                                if (machineIdAndResult.Result == CallbackResult.Success)
                                {
                                    // Device boot wait.
                                    bool rebootResult = PjlUtil.WaitBootDeviceForUsb(deviceData, maxWaitTime, 10);
                                    machineIdAndResult.Result = rebootResult ? CallbackResult.Success : CallbackResult.UsbWriteError;
                                }
                            }
                        }
                        else
                        {
                            // The wrapper supplies the driver name and printer handler that both
                            // SetPmlDataAsync calls below reuse.
                            PjlUsbWrapper pjl = new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial);

                            // Set Custom UI data write lock.
                            int result = -1;
                            // The lock write is tried up to five times, with a one-second pause
                            // after each failed try. The loop ends early on the first Success. For
                            // example, if the third try succeeds, two pauses are taken.
                            for (int i = 0; i < 5; i++)
                            {
                                result = await PmlUtil.SetPmlDataAsync(deviceData.ModelName, deviceData.Serial, deviceData.VendorId, deviceData.ProductId, pjl.DriverName, pjl.PrinterHandler, oid, writeLockPassword);
                                if (result == (int)CallbackResult.Success)
                                {
                                    // 成功したら抜ける
                                    break;
                                }
                                // Thread.Sleep holds the pool thread running this device's task
                                // during the pause.
                                Thread.Sleep(1000);
                            }

                            // The raw int from SetPmlDataAsync is reduced to Success or
                            // UsbWriteError; its own code is not kept.
                            machineIdAndResult.Result = result == (int)CallbackResult.Success ? CallbackResult.Success : CallbackResult.UsbWriteError;
                            if (machineIdAndResult.Result == CallbackResult.Success)
                            {
                                // Reboot.
                                result = await PmlUtil.SetPmlDataAsync(deviceData.ModelName, deviceData.Serial, deviceData.VendorId, deviceData.ProductId, pjl.DriverName, pjl.PrinterHandler, "1.3.6.1.4.1.1240.2.3.4.2.3.0", 21930);

                                // WriteStatus failing is only logged at debug level. The outcome
                                // still comes from the earlier SetPmlDataAsync result.
                                if (!PjlUtil.WriteStatus(pjl))
                                {
                                    Logger.Debug(LogCategory.CustomUiDeploy, "WriteStatus error:(ModelName:" + deviceData.ModelName + ", Serial Number:" + deviceData.Serial + ")");
                                }

                                // Unlike the lock write above, this write of 21930 is tried only
                                // once.
                                machineIdAndResult.Result = result == (int)CallbackResult.Success ? CallbackResult.Success : CallbackResult.UsbWriteError;

                                if (machineIdAndResult.Result == CallbackResult.Success)
                                {
                                    // Device boot wait.
                                    bool rebootResult = PjlUtil.WaitBootDeviceForUsb(deviceData, maxWaitTime, 10);
                                    machineIdAndResult.Result = rebootResult ? CallbackResult.Success : CallbackResult.UsbWriteError;
                                }
                            }
                        }
                    }

                    // Reached by both USB branches and by any device whose CommunicationType is
                    // neither Network nor Usb. In that case Result still holds the value it had
                    // when machineIdAndResult was created.
                    callbackAction?.Invoke(machineIdAndResult);
                    return machineIdAndResult;
                }
                finally
                {
                    // 例外が発生しても必ずセマフォを解放する
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
        }

        /// <summary>
        /// Distribute UI data.
        /// </summary>
        public static async Task<UmbrellaCallbackResult[]> SetCustomUiData(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> deviceList, string remixUiDataPath, string devicePassword, string writeLockPassword, bool rebootWait, int maxWaitTime, SnmpConfig config, CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // Every DeviceData in the list is changed in place to carry devicePassword, so the
            // caller's objects keep that password after the call. The per-device validation in the
            // other overload reads it from there.
            foreach (DeviceData device in deviceList)
            {
                device.DevicePassword = devicePassword;
            }
            // The cast sends the call to the IEnumerable overload, which has no devicePassword
            // parameter.
            return await SetCustomUiData(callbackAction, (IEnumerable<DeviceData>)deviceList, remixUiDataPath, writeLockPassword, rebootWait, maxWaitTime, config, cancelToken, bUseNodeName, connectionMax).ConfigureAwait(false);
        }

        /// <summary>
        /// Set or release Custom UI data write lock.
        /// </summary>
        public static async Task<UmbrellaCallbackResult[]> SetCustomUiDataWriteLock(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> deviceList, bool bWriteLockOn, string writeLockPassword, bool rebootWait, SnmpConfig config, CancellationToken cancelToken, bool bUseNodeName = true, int maxWaitTime = 30, int connectionMax = 1000)
        {
            // セマフォを準備
            SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);
            // The same per-device, semaphore-limited pattern as SetCustomUiData. Results come back
            // in deviceList order.
            return await Task.WhenAll(deviceList.Select(async deviceData =>
            {
                try
                {
                    // セマフォを取得できるまで待機
                    await semaphore.WaitAsync();

                    // 戻り値返却用：機器IDと成否が格納された型
                    UmbrellaCallbackResult machineIdAndResult = new UmbrellaCallbackResult { MachineId = deviceData.MachineId };

                    // The pattern accepts only printable ASCII from space to tilde. Combined with
                    // the length test, a valid password has 8 to 32 such characters: "abcd1234"
                    // passes, while a 7-character string or one with non-ASCII letters fails.
                    const string patternString = @"^[ -~]+$";
                    Regex pattern = new Regex(patternString);
                    // The password is checked inside each device task, so every device reports its
                    // own InvalidParameter without an InProgress callback. writeLockPassword must
                    // not be null, because Length is read before any other test.
                    if (writeLockPassword.Length < 8 || writeLockPassword.Length > 32 || !pattern.IsMatch(writeLockPassword))
                    {
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.InvalidParameter);
                    }

                    await Task.Delay(1).ConfigureAwait(false);
                    if (cancelToken.IsCancellationRequested)
                    {
                        Logger.Inform(LogCategory.CustomUiDeploy, "SetCustomUiDataWriteLock:Cancelled.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.Cancel);
                    }

                    // Check Custom UI support.
                    if (!deviceData.CustomUiSupport)
                    {
                        // Unsupported devices end with UiFailureFirmware and get no InProgress
                        // callback. Unlike the deploy path, nothing is logged.
                        machineIdAndResult.Result = CallbackResult.UiFailureFirmware;
                        callbackAction?.Invoke(machineIdAndResult);
                        return machineIdAndResult;
                    }
                    callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = deviceData.MachineId, Result = CallbackResult.InProgress });

                    if (deviceData.CommunicationType == CommunicationType.Network)
                    {
                        string address = deviceData.Ip;
                        if (bUseNodeName)
                        {
                            address = IpUtil.GetHostIpv4Address(deviceData);
                        }
                        (bool result, CallbackResult error) = await SnmpFunction.SnmpFunction.UmbrellaValidatePasswordAsync(address, deviceData.DevicePassword, config).ConfigureAwait(false);
                        if (!result)
                        {
                            return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, error);
                        }

                        // The busy check runs only when the lock is being turned on. Turning it
                        // off skips it.
                        if (bWriteLockOn)
                        {
                            // Check on device busy.
                            CallbackResult busyCheck = await SnmpFunction.SnmpFunction.IsDeviceBusyAsync(deviceData, config, bUseNodeName).ConfigureAwait(false);
                            if (busyCheck != CallbackResult.Success)
                            {
                                return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, busyCheck);
                            }
                        }

                        // Check on device serial.
                        (bool result2, CallbackResult error2) = await SnmpFunction.SnmpFunction.IsDeviceSerialMatchAsync(address, deviceData.Serial, config).ConfigureAwait(false);
                        if (!result2)
                        {
                            machineIdAndResult.Result = error2;
                            callbackAction?.Invoke(machineIdAndResult);
                            return machineIdAndResult;
                        }

                        // With bWriteLockOn the device must currently be unlocked; without it, the
                        // device must currently be locked. A device already in the requested state
                        // therefore ends as WriteLocked.
                        UmbrellaCallbackResult checkWriteLockvalue = await CheckWriteLockValue(callbackAction, bWriteLockOn, deviceData, address, machineIdAndResult, config).ConfigureAwait(false);
                        if (checkWriteLockvalue != null)
                        {
                            return checkWriteLockvalue;
                        }

                        // Set on/off Custom UI data write lock.
                        int snmpResult = await SnmpApplication.SetRemixUiDataWriteLock(address, bWriteLockOn, writeLockPassword, config).ConfigureAwait(false);

                        // Turning the lock off ends here with the mapped SNMP result and no
                        // reboot. Turning it on continues and reboots only after a successful
                        // write.
                        if (!bWriteLockOn)
                        {
                            return ReturnCustomUiSnmpResult(callbackAction, machineIdAndResult, snmpResult);
                        }

                        if (snmpResult != (int)CallbackResult.Success)
                        {
                            // When turning on, any failing SNMP code is reported as
                            // WriteLockFailure instead of being mapped through
                            // ReturnCustomUiSnmpResult.
                            return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.WriteLockFailure);
                        }

                        // Reboot.
                        return await CustomUiSnmpReboot(callbackAction, address, rebootWait, maxWaitTime, machineIdAndResult, config);
                    }

                    if (deviceData.CommunicationType == CommunicationType.Usb)
                    {
                        // address is null here because the USB branch of CheckWriteLockValue does
                        // not use it. The same locked or unlocked precondition as the network path
                        // applies.
                        UmbrellaCallbackResult checkWriteLockvalue = await CheckWriteLockValue(callbackAction, bWriteLockOn, deviceData, null, machineIdAndResult, config).ConfigureAwait(false);
                        if(checkWriteLockvalue != null)
                        {
                            return checkWriteLockvalue;
                        }

                        // The on and off requests are written to different OIDs, each with
                        // writeLockPassword as the value.
                        string oid = bWriteLockOn ? "1.3.6.1.4.1.2435.2.4.3.2435.5.55.4.0" : "1.3.6.1.4.1.2435.2.4.3.2435.5.55.5.0";

                        if (deviceData.ModelType == ModelType.System17)
                        {
                            using USBDevice adsDevice = AdsPjl.GetAdsDevice(deviceData.ModelName, deviceData.Serial, out CallbackResult status);
                            if (adsDevice == null)
                            {
                                Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiDataWriteLock:ADS Open Error.");
                                return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, status);
                            }

                            // Set Custom UI data write lock. (ADS)
                            bool pmlResult = PmlUtil.SetPmlLDataAdsUsb(adsDevice, oid, writeLockPassword);
                            machineIdAndResult.Result = pmlResult ? CallbackResult.Success : CallbackResult.UsbWriteError;

                            // Only turning the lock on is followed by the write of 21930 and a
                            // boot wait. Turning it off finishes after the single write.
                            if (machineIdAndResult.Result == CallbackResult.Success && bWriteLockOn)
                            {
                                pmlResult = PmlUtil.SetPmlLDataAdsUsb(adsDevice, "1.3.6.1.4.1.1240.2.3.4.2.3.0", 21930);
                                machineIdAndResult.Result = pmlResult ? CallbackResult.Success : CallbackResult.UsbWriteError;

                                if (machineIdAndResult.Result == CallbackResult.Success)
                                {
                                    // Device boot wait.
                                    bool rebootResult = PjlUtil.WaitBootDeviceForUsb(deviceData, maxWaitTime, 10);
                                    machineIdAndResult.Result = rebootResult ? CallbackResult.Success : CallbackResult.UsbWriteError;
                                }
                            }
                        }
                        else
                        {
                            PjlUsbWrapper pjl = new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial);

                            // Unlike the deploy path, this lock write is tried only once, with no
                            // retry loop.
                            int result = await PmlUtil.SetPmlDataAsync(deviceData.ModelName, deviceData.Serial, deviceData.VendorId, deviceData.ProductId, pjl.DriverName, pjl.PrinterHandler, oid, writeLockPassword);
                            machineIdAndResult.Result = result == (int)CallbackResult.Success ? CallbackResult.Success : CallbackResult.UsbWriteError;

                            if (machineIdAndResult.Result == CallbackResult.Success && bWriteLockOn)
                            {
                                result = await PmlUtil.SetPmlDataAsync(deviceData.ModelName, deviceData.Serial, deviceData.VendorId, deviceData.ProductId, pjl.DriverName, pjl.PrinterHandler, "1.3.6.1.4.1.1240.2.3.4.2.3.0", 21930);

                                // As in the deploy path, a WriteStatus failure is only logged.
                                if (!PjlUtil.WriteStatus(pjl))
                                {
                                    Logger.Debug(LogCategory.CustomUiDeploy, "WriteStatus error:(ModelName:" + deviceData.ModelName + ", Serial Number:" + deviceData.Serial + ")");
                                }

                                machineIdAndResult.Result = result == (int)CallbackResult.Success ? CallbackResult.Success : CallbackResult.UsbWriteError;

                                if (machineIdAndResult.Result == CallbackResult.Success)
                                {
                                    // Device boot wait.
                                    bool rebootResult = PjlUtil.WaitBootDeviceForUsb(deviceData, maxWaitTime, 10);
                                    machineIdAndResult.Result = rebootResult ? CallbackResult.Success : CallbackResult.UsbWriteError;
                                }
                            }
                        }
                    }

                    // The final callback for USB devices and for devices of any other
                    // communication type.
                    callbackAction?.Invoke(machineIdAndResult);
                    return machineIdAndResult;
                }
                finally
                {
                    // 例外が発生しても必ずセマフォを解放する
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the device's current lock value and compares it with the state required by
        /// checkWriteLockOn. It returns null when the value matches, so the caller goes on. It
        /// returns a result already sent through the callback when the read fails or the value
        /// differs. For network devices it also checks the admin password after a match. Any other
        /// communication type returns null without checking.
        /// </summary>
        private static async Task<UmbrellaCallbackResult> CheckWriteLockValue(Action<UmbrellaCallbackResult> callbackAction, bool checkWriteLockOn, DeviceData deviceData, string address, UmbrellaCallbackResult machineIdAndResult, SnmpConfig config)
        {
            if (deviceData.CommunicationType == CommunicationType.Network)
            {
                // Check the current write lock state.
                using (SnmpManagerWrapper client = new SnmpManagerWrapper(config))
                {
                    (int snmpResult, OidData oidData) = await client.Get(address, "1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0").ConfigureAwait(false);

                    if (snmpResult != (int)CallbackResult.Success)
                    {
                        // oidData may be null on a failed get, so the log line includes the OID
                        // only when it is present.
                        Logger.Error(LogCategory.CustomUiDeploy, oidData != null ? string.Format("SetCustomUiData:SNMP Error {0}:{1}", oidData.Oid, snmpResult) : string.Format("SetCustomUiData:SNMP Error {0}", snmpResult));
                        return ReturnCustomUiSnmpResult(callbackAction, machineIdAndResult, snmpResult);
                    }

                    // Expected value: 0 when checkWriteLockOn is true, 1 otherwise. For example, a
                    // caller turning the lock on proceeds only if the device reports 0.
                    int writeLock = 1;
                    if (checkWriteLockOn)
                    {
                        writeLock = 0;
                    }
                    // With checkWriteLockOn the device must report 0, otherwise 1. Any other value
                    // ends as WriteLock. This relies on oidData being non-null whenever the get
                    // succeeded.
                    if ((int)oidData.IntValue != writeLock)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:Write Locked by Network.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.WriteLocked);
                    }
                }

                // Check Admin Password.
                (bool result, CallbackResult error) = await SnmpFunction.SnmpFunction.UmbrellaValidatePasswordAsync(address, deviceData.DevicePassword, config).ConfigureAwait(false);
                if (!result)
                {
                    return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, error);
                }
            }
            else if (deviceData.CommunicationType == CommunicationType.Usb)
            {
                // Both USB branches compare string values from a PML read of the same OID and
                // differ only in how the device is reached.
                if (deviceData.ModelType == ModelType.System17)
                {
                    using USBDevice adsDevice = AdsPjl.GetAdsDevice(deviceData.ModelName, deviceData.Serial, out CallbackResult status);
                    if (adsDevice == null)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:ADS Open Error.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, status);
                    }

                    // The USB paths compare strings: "30" when checkWriteLockOn, "31" otherwise. A
                    // missing key is reported as UsbWriteError, not as WriteLock.
                    string writeLock = "31";
                    if (checkWriteLockOn)
                    {
                        writeLock = "30";
                    }
                    // The ADS handle from the using declaration stays open until this if block
                    // ends, so it is disposed before the method returns.
                    Dictionary<string, string> response = PmlUtil.GetPmlDataAdsUsb(adsDevice, new List<string>
                                                           {
                                                               "1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"
                                                           });
                    if (!response.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"))
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:RemixUiDataWriteLock No Get by ADS USB.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.UsbWriteError);
                    }
                    else if (response["1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"] != writeLock)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:Write Locked by ADS USB.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.WriteLocked);
                    }
                }
                else
                {
                    string writeLock = "31";
                    if (checkWriteLockOn)
                    {
                        writeLock = "30";
                    }
                    // The read uses an empty driver name and PjlUsbWrapper.InvalidHandler instead
                    // of a wrapper instance. Its task is read through .Result, which blocks this
                    // thread until the read completes.
                    Task<Tuple<List<int>, Dictionary<string, string>>> pmlResult = PmlUtil.GetPmlDataUsbAsync(deviceData.ModelName, deviceData.Serial, deviceData.VendorId, deviceData.ProductId, string.Empty, PjlUsbWrapper.InvalidHandler,
                           new List<string>
                           {
                                "1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"
                           });

                    // Item2 maps each requested OID to its value. A missing OID is reported as
                    // UsbWriteError, and a present but different value as WriteLocked.
                    if (!pmlResult.Result.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"))
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:RemixUiDataWriteLock No Get by USB.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.UsbWriteError);
                    }
                    else if (pmlResult.Result.Item2["1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0"] != writeLock)
                    {
                        Logger.Error(LogCategory.CustomUiDeploy, "SetCustomUiData:Write Locked by USB.");
                        return ReturnCustomUiCallBack(callbackAction, machineIdAndResult, CallbackResult.WriteLocked);
                    }
                }
            }
            // Null tells the caller the check passed and no callback has been sent.
            return null;
        }

        /// <summary>
        /// Sends the SNMP reboot and maps the outcome. When rebootWait is false or the reboot call
        /// fails, the reboot's own code is mapped and returned at once. Otherwise the method waits
        /// 15 seconds before polling, then reports the result of the readiness wait.
        /// </summary>
        private static async Task<UmbrellaCallbackResult> CustomUiSnmpReboot(Action<UmbrellaCallbackResult> callbackAction, string address, bool rebootWait, int maxWaitTime, UmbrellaCallbackResult machineIdAndResult, SnmpConfig config)
        {
            int errorNumber = await SnmpFunction.SnmpFunction.DeviceRebootAsync(address, config).ConfigureAwait(false);

            if (!rebootWait || errorNumber != (int)CallbackResult.Success)
            {
                return ReturnCustomUiSnmpResult(callbackAction, machineIdAndResult, errorNumber);
            }

            // Wait.
            await Task.Delay(15000).ConfigureAwait(false);

            // Wait Ready.
            int snmpResult = await SnmpApplication.SnmpWait(address, maxWaitTime, "1.3.6.1.4.1.2435.2.4.3.2435.5.55.2.0", config);
            return ReturnCustomUiSnmpResult(callbackAction, machineIdAndResult, snmpResult);
        }

        /// <summary>
        /// Turns an integer SNMP or USB status into a CallbackResult, reports it through the
        /// callback and returns the same object. For example, -103 becomes NetworkErrorOffline, 10
        /// becomes WriteLockFailure, and -102 falls through to SnmpError.
        /// </summary>
        private static UmbrellaCallbackResult ReturnCustomUiSnmpResult(Action<UmbrellaCallbackResult> callbackAction, UmbrellaCallbackResult machineIdAndResult, int snmpError)
        {
            switch (snmpError)
            {
                case (int)CallbackResult.Success:
                    machineIdAndResult.Result = CallbackResult.Success;
                    break;
                // -1 is mapped to UsbWriteError even though this helper is reached only from the
                // SNMP paths in this class.
                case -1:
                    machineIdAndResult.Result = CallbackResult.UsbWriteError;
                    break;
                case 3:
                case 10:
                    machineIdAndResult.Result = CallbackResult.WriteLockFailure;
                    break;
                case -106:
                case -105:
                case -103:
                case -101:
                    machineIdAndResult.Result = CallbackResult.NetworkErrorOffline;
                    break;
                default:
                    machineIdAndResult.Result = CallbackResult.SnmpError;
                    break;
            }

            callbackAction?.Invoke(machineIdAndResult);

            return machineIdAndResult;
        }

        /// <summary>
        /// Sets the given result, reports it and returns the same instance. The object in the
        /// returned array is therefore the one the callback received, unlike the separate object
        /// used for InProgress.
        /// </summary>
        private static UmbrellaCallbackResult ReturnCustomUiCallBack(Action<UmbrellaCallbackResult> callbackAction, UmbrellaCallbackResult machineIdAndResult, CallbackResult error)
        {
            machineIdAndResult.Result = error;

            callbackAction?.Invoke(machineIdAndResult);

            return machineIdAndResult;
        }
    }
}
