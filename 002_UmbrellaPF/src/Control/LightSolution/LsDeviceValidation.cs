/*
 * Checks which target devices can run the light solution and records the outcome both as callback
 * results and as one LsFunctionReport per device. CheckLsSupport runs over every target device,
 * adding a report entry with its support flag and flagging devices whose serial equals the default
 * serial number. ExecutableCheckForAllLocalNetDeviceTask then runs SNMP checks only on local
 * network devices, comparing the serial number and then testing whether the device is busy, with
 * concurrency capped by the configured connection maximum. The async check updates report entries
 * by DeviceId, so it relies on CheckLsSupport having filled lsReportList first; without a matching
 * entry only the callback result is recorded. Devices that pass every check produce no callback
 * result at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;

namespace Umbrella.PF.Control.LightSolution
{
    public class LsDeviceValidation
    {
        public static void CheckLsSupport(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> targetDevs, ref List<UmbrellaCallbackResult> callbackResultList, ref List<LsFunctionReport> lsReportList)
        {
            foreach (var device in targetDevs)
            {
                // Check if Activity-solutions Supports
                if (!DeviceDataSupported.IsActivateSolutionsSupport(device))
                {
                    // An unsupported device is reported as LsSolutionNotSupported unless its
                    // serial is the default one, which replaces the result with
                    // DefaultSerialNumberError while the report still says NotSupported.
                    var lsSupportCallbackResult = new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.LsSolutionNotSupported };
                    var reportItem = new LsFunctionReport
                    {
                        DeviceId = device.MachineId,
                        ModelName = device.ModelName,
                        Serial = device.Serial,
                        Ip = IpUtil.IsValidIpAddress(device.Ip) ? device.Ip : string.Empty,
                        LsSupport = LsSupport.NotSupported
                    };
                    if (device.Serial == SearchLsDevice.DefaultSerialNumber)
                    {
                        lsSupportCallbackResult.Result = CallbackResult.DefaultSerialNumberError;
                        reportItem.Status = "DefaultSerialNumberError";
                    }
                    // The callback is optional and is invoked before the result is appended to the
                    // shared list.
                    callbackAction?.Invoke(lsSupportCallbackResult);
                    callbackResultList.Add(lsSupportCallbackResult);

                    lsReportList.Add(reportItem);
                }
                else
                {
                    // Supported devices always get a report entry, even when the default serial
                    // check below marks them as failing.
                    lsReportList.Add(new LsFunctionReport
                    {
                        DeviceId = device.MachineId,
                        ModelName = device.ModelName,
                        Serial = device.Serial,
                        Ip = IpUtil.IsValidIpAddress(device.Ip) ? device.Ip : string.Empty,
                        LsSupport = LsSupport.Supported
                    });

                    // 「Light Solution」Check Default S/N
                    if (device.Serial == SearchLsDevice.DefaultSerialNumber)
                    {
                        var defaultSnCallbackResult = new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.DefaultSerialNumberError };

                        callbackAction?.Invoke(defaultSnCallbackResult);
                        callbackResultList.Add(defaultSnCallbackResult);

                        // The lookup takes the first entry with this DeviceId, so when the same
                        // MachineId appears twice, the earlier entry is the one that gets the
                        // status.
                        var reportItem = lsReportList.FirstOrDefault(r => r.DeviceId == device.MachineId);
                        if (reportItem != null)
                        {
                            reportItem.Status = "DefaultSerialNumberError";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Local LAN devices
        ///
        /// Serial Number and SNMP matching check and busy check
        /// </summary>
        public static async Task ExecutableCheckForAllLocalNetDeviceTask(
            Action<UmbrellaCallbackResult> callbackAction,
            ConfigurationControl config,
            List<DeviceData> targetDevs,
            List<UmbrellaCallbackResult> callbackResultList,
            List<LsFunctionReport> lsReportList,
            bool bUseNodeName = true)
        {
            // Initial and maximum counts are both ConnectionMax, so at most that many devices are
            // checked over SNMP at once.
            SemaphoreSlim semaphore = new SemaphoreSlim(config.SectionPreferences.ConnectionMax, config.SectionPreferences.ConnectionMax);
            // The per-device lambdas continue concurrently after their awaits, so this lock guards
            // both callbackResultList and the report entries they update.
            object callbackResultListLock = new object();

            // Only local devices on network communication are checked; every other target is left
            // untouched by this method.
            await Task.WhenAll(targetDevs.Where(x => x.IsLocalDevice() && x.CommunicationType == CommunicationType.Network).Select(async device =>
            {
                try
                {
                    await semaphore.WaitAsync().ConfigureAwait(false);

                    // An invalid stored IP becomes an empty string, and the node-name lookup below
                    // replaces it only when it resolves to a non-empty address.
                    string targetIp = IpUtil.IsValidIpAddress(device.Ip) ? device.Ip : string.Empty;

                    if (bUseNodeName)
                    {
                        // Resolve IP address from node name
                        var nodeIp = IpUtil.GetIpAddressByHost(device, false);
                        if (!string.IsNullOrEmpty(nodeIp))
                        {
                            targetIp = nodeIp;  // Specify node name IP address
                        }
                    }

                    // Serial Number and SNMP matching check
                    var (isMatch, callbackResult) = await SnmpFunction.IsDeviceSerialMatchAsync(targetIp, device.Serial, config.SectionSnmp.ConvertToSnmpConfig()).ConfigureAwait(false);
                    // A serial mismatch ends the check for this device, so its busy state is never
                    // queried.
                    if (!isMatch)  // Determine mismatch
                    {
                        var serialNumberMismatchCallbackResult = new UmbrellaCallbackResult { MachineId = device.MachineId, Result = CallbackResult.SerialNumberMismatch };

                        callbackAction?.Invoke(serialNumberMismatchCallbackResult);

                        lock (callbackResultListLock)
                        {
                            callbackResultList.Add(serialNumberMismatchCallbackResult);

                            var reportItem = lsReportList.FirstOrDefault(r => r.DeviceId == device.MachineId);
                            if (reportItem != null)
                            {
                                reportItem.Status = "SerialNumberMismatch";
                            }
                        }

                        return;
                    }

                    // Busy device check
                    var busyCheckResult = await SnmpFunction.IsDeviceBusyAsync(device, config.SectionSnmp.ConvertToSnmpConfig(), bUseNodeName).ConfigureAwait(false);
                    if (busyCheckResult != CallbackResult.Success)
                    {
                        var busyUmbrellaCallbackResult = new UmbrellaCallbackResult { MachineId = device.MachineId, Result = busyCheckResult };

                        callbackAction?.Invoke(busyUmbrellaCallbackResult);

                        lock (callbackResultListLock)
                        {
                            callbackResultList.Add(busyUmbrellaCallbackResult);

                            var reportItem = lsReportList.FirstOrDefault(r => r.DeviceId == device.MachineId);
                            if (reportItem != null)
                            {
                                reportItem.Status = LsFunctionReport.ConvertCallbackResultToLsFunctionReportConst(busyCheckResult);
                            }
                        }

                        return;
                    }
                }
                finally
                {
                    // Releasing in finally frees the slot on both early returns and exceptions, so
                    // the remaining devices can still acquire it.
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
        }
    }
}
