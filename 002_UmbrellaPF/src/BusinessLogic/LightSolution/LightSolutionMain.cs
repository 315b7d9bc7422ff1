using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.LightSolution;
using Umbrella.PF.Control.LightSolution.Server;
using Umbrella.PF.Control.Snmp;

namespace Umbrella.PF.BusinessLogic.LightSolution
{
    /// <summary>
    /// Light Solution (solution license) jobs: the activated functions of devices, and activation
    /// with license codes through the activation server (its address: app.config RootPath).
    /// </summary>
    public class LightSolutionMain
    {
        /// <summary>Separates the messages in a server reply.</summary>
        public static readonly char[] Separator = { '\n' };

        private readonly string _applicationName;
        private readonly string _applicationVersion;

        public LightSolutionMain(string applicationName, string applicationVersion)
        {
            _applicationName = applicationName;
            _applicationVersion = applicationVersion;
        }

        /// <summary>
        /// The server gets the application version and the UI language.
        /// </summary>
        public LightSolutionCommonData GetLsCommonData(ConfigurationControl config)
        {
            return new LightSolutionCommonData(_applicationVersion, config.SectionPreferences.Lang);
        }

        /// <summary>
        /// Null text becomes empty so the server and SNMP code never see null. DeviceId is the
        /// MachineId, the key that all later matching uses.
        /// </summary>
        public static List<LsDevice> ConvertDeviceDataToLsDevice(List<DeviceData> devs)
        {
            return devs.Select(d => new LsDevice
            {
                DeviceId = d.MachineId,
                ModelName = d.ModelName ?? string.Empty,
                NodeName = d.NodeName ?? string.Empty,
                IpAddress = d.Ip ?? string.Empty,
                MacAddress = d.MacAddress ?? string.Empty,
                Serial = d.Serial ?? string.Empty,
                Location = d.Location ?? string.Empty,
                Contact = d.Contact ?? string.Empty,
                ModelType = d.ModelType,
                ConnectIf = d.CommunicationType,
                VendorId = d.VendorId,
                ProductId = d.ProductId,
                DeviceNetworkPassword = d.DevicePassword ?? string.Empty,
            }).ToList();
        }

        /// <summary>The devices with the functions the activation server reports active for each.</summary>
        public async Task<(bool, List<DeviceData>)> GetActivatedLightSolutionFunction(List<DeviceData> devs, ConfigurationControl config)
        {
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;
            var lsDevs = ConvertDeviceDataToLsDevice(devs);
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();
            // The LS values must be read before the server call, which sends them.
            await Task.WhenAll(lsDevs.Select(d => ReadLsMibAsync(d, snmp, useNodeName))).ConfigureAwait(false);
            // The list is passed by ref and may be replaced, so results are matched back by
            // DeviceId, not by position.
            var (status, message) = ActivatedFunction.GetActivatedFunction(GetLsCommonData(config), ref lsDevs, snmp, useNodeName);
            if (!ServerController.ServerStatusResultCheck(status, message, true))
            {
                // On a server failure the devices are returned untouched, with
                // ActivatedFunctionsUpdated left as it was.
                return (false, devs);
            }
            foreach (var dev in devs)
            {
                // A device missing from the reply gets null as well.
                var functions = lsDevs.FirstOrDefault(x => x.DeviceId == dev.MachineId)?.ActiveFunctions;
                // An empty list from the server means no function is active.
                dev.ActivatedFunctions = string.IsNullOrEmpty(functions) ? null : functions;
                dev.ActivatedFunctionsUpdated = true;
            }
            return (true, devs);
        }

        /// <summary>
        /// Reads each device's Light Solution values and gets its temporary id (and the command ids
        /// of an unfinished activation) from the server; a device the server refuses is reported.
        /// </summary>
        public async Task<List<LsDevice>> DownloadTempIdFromLsServer(Action<UmbrellaCallbackResult> callbackAction, ConfigurationControl config, List<LsFunctionReport> lsReports, List<LsDevice> devices, LightSolutionCommonData commonData, bool useNodeName)
        {
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();
            await Task.WhenAll(devices.Select(d => ReadLsMibAsync(d, snmp, useNodeName))).ConfigureAwait(false);
            var (status, message) = ActivatedFunction.GetActivatedFunction(commonData, ref devices, snmp, useNodeName);
            // A passed check fails only the devices left without a temp id. A failed check fails
            // them all.
            var failed = ServerController.ServerStatusResultCheck(status, message, true)
                ? devices.Where(d => string.IsNullOrEmpty(d.TempId)).ToList()
                : devices;
            // A Success status here means only that a device got no temp id, so it is reported as
            // TempIdError. Any other status is reported as it is.
            var result = ServerController.ConvertCalBackResult(status == ServerControllerStatus.Success ? ServerControllerStatus.TempIdError : status, CallbackResult.Failure, true);
            Report(callbackAction, lsReports, failed, result);
            // The failed devices are the same objects taken from devices, so they are the ones
            // dropped. Except also drops duplicates.
            return devices.Except(failed).ToList();
        }

        /// <summary>Checks the license codes (or code file) with the server and gets the command ids of each device.</summary>
        public void DownloadCommandIdFromLsServer(Action<UmbrellaCallbackResult> callbackAction, ConfigurationControl config, ref List<LsFunctionReport> lsReports, List<LsDevice> devices, List<string> licenseCodes, string licenseFile)
        {
            var commonData = GetLsCommonData(config);
            // A null or empty code list means the license file is used instead.
            var useFile = licenseCodes == null || !licenseCodes.Any();
            var check = useFile ? ServerController.ActivationCodeCheck(commonData, devices, licenseFile) : ServerController.ActivationCodeCheck(commonData, devices, licenseCodes);
            // If the code check fails, decide keeps its failed result so the check below reports
            // it for every device.
            var decide = check;
            if (ServerController.ServerStatusResultCheck(check.Item2, check.Item1.Message))
            {
                decide = useFile ? ServerController.GetActivationDevices(commonData, devices, licenseFile) : ServerController.GetActivationDevices(commonData, devices, licenseCodes);
            }
            if (!ServerController.ServerStatusResultCheck(decide.Item2, decide.Item1.Message))
            {
                Report(callbackAction, lsReports, devices, ServerController.ConvertCalBackResult(decide.Item2, CallbackResult.Failure, false));
                return;
            }
            foreach (var dev in devices)
            {
                // Matched by temp id. A device absent from the reply gets an empty list and is
                // reported NotSupported below.
                dev.CommandIds = decide.Item1.Devices?.FirstOrDefault(x => x.TempId == dev.TempId)?.CommandIds ?? new List<string>();
            }
            Report(callbackAction, lsReports, devices.Where(d => !d.CommandIds.Any()).ToList(), CallbackResult.NotSupported);
        }

        /// <summary>Sends each device the activation PJL of its command ids, tells the server, and reboots the devices that need it.</summary>
        public void DoLightSolutionActivateWithCommandIdList(Action<UmbrellaCallbackResult> callbackAction, List<LsDevice> devices, ConfigurationControl config, LightSolutionCommonData commonData, bool useNodeName)
        {
            var snmp = config.SectionSnmp.ConvertToSnmpConfig();
            // Only devices with command ids are sent anything. The others keep the result they
            // already have.
            var targets = devices.Where(d => d.CommandIds != null && d.CommandIds.Any()).ToList();
            targets.ForEach(d => d.UmbrellaResult = CallbackResult.Processing);
            DeviceActivation.SendPjlFile(commonData, ref targets, snmp, config.SectionPreferences.ConnectionMax);
            // Only the devices SendPjlFile left at Success are told to the server and may be
            // rebooted.
            var sent = targets.Where(d => d.UmbrellaResult == CallbackResult.Success).ToList();
            if (sent.Any())
            {
                var finish = DeviceActivation.SendActivateFinish(commonData, sent, false);
                if (finish.Item1 != null)
                {
                    // With no finish reply, no device is rebooted. Otherwise only the devices the
                    // reply marks Reboot are.
                    OperationUtils.RebootDevice(sent, finish.Item1.Where(x => x.Reboot == true).ToList(), snmp, useNodeName, true);
                }
            }
            // One callback per target, only after the finish and reboot steps.
            targets.ForEach(d => callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = d.DeviceId, Result = d.UmbrellaResult }));
        }

        /// <summary>
        /// Tells the server the license codes (or code file) were used; the files the server sends
        /// back (the codes' confirmation, the code and machine errors) go into folderPath.
        /// </summary>
        public void SendResult(ConfigurationControl config, List<string> licenseCodes, string licenseFile, string folderPath)
        {
            var commonData = GetLsCommonData(config);
            // Non-empty codes take precedence over the file.
            var sent = licenseCodes != null && licenseCodes.Any() ? ServerController.SendActivateResult(commonData, licenseCodes) : ServerController.SendActivateResult(commonData, licenseFile);
            // Stops on a server failure or when no folder is given, so nothing is written.
            if (!ServerController.ServerStatusResultCheck(sent.Item2, sent.Item1?.Message) || string.IsNullOrEmpty(folderPath))
            {
                return;
            }
            // Each of the three files is written only when the server sent text for it. An
            // existing file of the same name is overwritten.
            foreach (var (name, text) in new[] { (AppInfo.LicenseConfirmationFileName, sent.Item1.ActivateCdsFile), (AppInfo.ErrorCodeFileName, sent.Item1.CodeErrorFile), (AppInfo.ErrorMachineFileName, sent.Item1.DeviceErrorFile) })
            {
                if (!string.IsNullOrEmpty(text))
                {
                    File.WriteAllText(Path.Combine(folderPath, name + ".txt"), text);
                }
            }
        }

        public Task<List<UmbrellaCallbackResult>> DoLightSolutionActivateWithCodeListAsync(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> devices, List<string> licenseCodes, ConfigurationControl config, string resultPath, CancellationToken cancellationToken = default, bool createDateFolder = false)
        {
            return ActivateAsync(callbackAction, devices, licenseCodes, null, config, resultPath, cancellationToken, createDateFolder);
        }

        public Task<List<UmbrellaCallbackResult>> DoLightSolutionActivateWithCodePathAsync(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> devices, string licenseFile, ConfigurationControl config, string resultPath, CancellationToken cancellationToken = default, bool createDateFolder = false)
        {
            // The file is read whole here, so from this point on licenseFile carries the file's
            // text. A missing file throws before any device is contacted.
            return ActivateAsync(callbackAction, devices, null, File.ReadAllText(licenseFile), config, resultPath, cancellationToken, createDateFolder);
        }

        /// <summary>
        /// Activation with license codes: temp ids, command ids, the PJL to each device, then the
        /// codes' result to the server; one result a device, and activate_result.csv in resultPath.
        /// </summary>
        private async Task<List<UmbrellaCallbackResult>> ActivateAsync(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> devices, List<string> licenseCodes, string licenseFile, ConfigurationControl config, string resultPath, CancellationToken cancellationToken, bool createDateFolder)
        {
            var results = new List<UmbrellaCallbackResult>();
            // Keeps only the last result of each device. The lock covers results arriving from
            // concurrent work, and every result is still forwarded to the caller.
            Action<UmbrellaCallbackResult> collect = r =>
            {
                lock (results)
                {
                    results.RemoveAll(x => x.MachineId == r.MachineId);
                    results.Add(r);
                }
                callbackAction?.Invoke(r);
            };
            var reports = new List<UmbrellaCallbackResult>();
            var lsReports = new List<LsFunctionReport>();
            var useNodeName = config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename;
            // The support check needs each device's activation model name and validation id, so
            // they are read first.
            await ReadLsValuesAsync(devices, config).ConfigureAwait(false);
            LsDeviceValidation.CheckLsSupport(collect, devices, ref reports, ref lsReports);
            var commonData = GetLsCommonData(config);
            // Devices already given a result by the support check are left out of the server
            // steps.
            var lsDevs = ConvertDeviceDataToLsDevice(devices.Where(d => results.All(r => r.MachineId != d.MachineId)).ToList());
            // Cancellation is checked only between steps. Once command ids are fetched, sending
            // and the result report run to the end.
            if (lsDevs.Any() && !cancellationToken.IsCancellationRequested)
            {
                lsDevs = await DownloadTempIdFromLsServer(collect, config, lsReports, lsDevs, commonData, useNodeName).ConfigureAwait(false);
            }
            if (lsDevs.Any() && !cancellationToken.IsCancellationRequested)
            {
                DownloadCommandIdFromLsServer(collect, config, ref lsReports, lsDevs, licenseCodes, licenseFile);
                DoLightSolutionActivateWithCommandIdList(collect, lsDevs, config, commonData, useNodeName);
                // The codes are reported as used only when at least one device was activated.
                if (lsDevs.Any(d => d.UmbrellaResult == CallbackResult.Success))
                {
                    var sent = licenseCodes != null ? ServerController.SendActivateResult(commonData, licenseCodes) : ServerController.SendActivateResult(commonData, licenseFile);
                    ServerController.ServerStatusResultCheck(sent.Item2, sent.Item1.Message);
                }
            }
            // Each report takes the final collected result of its device.
            foreach (var report in lsReports)
            {
                var result = results.FirstOrDefault(r => r.MachineId == report.DeviceId);
                if (result != null)
                {
                    report.Status = LsFunctionReport.ConvertCallbackResultToLsFunctionReportConst(result.Result);
                }
            }
            var folder = resultPath;
            // With createDateFolder, CreateDateFolder may change folder. If it returns false, no
            // CSV is written.
            if (!string.IsNullOrEmpty(folder) && (!createDateFolder || DirectoryUtil.CreateDateFolder(ref folder)))
            {
                Directory.CreateDirectory(folder);
                CsvUtil.LsFunctionReportToCsv(LsFunctionReport.CopyFunctionReportsToCreateCsv(lsReports), Path.Combine(folder, "activate_result.csv"));
            }
            // One result per input device, in input order. A device that never got a result counts
            // as NotSupported.
            return devices.Select(d => results.FirstOrDefault(r => r.MachineId == d.MachineId) ?? new UmbrellaCallbackResult { MachineId = d.MachineId, Result = CallbackResult.NotSupported }).ToList();
        }

        /// <summary>
        /// Sets the device's result, calls back, and updates its report when one exists. lsReports
        /// may be null.
        /// </summary>
        private static void Report(Action<UmbrellaCallbackResult> callbackAction, List<LsFunctionReport> lsReports, List<LsDevice> devices, CallbackResult result)
        {
            foreach (var dev in devices)
            {
                dev.UmbrellaResult = result;
                callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = dev.DeviceId, Result = result });
                var report = lsReports?.FirstOrDefault(r => r.DeviceId == dev.DeviceId);
                if (report != null)
                {
                    report.Status = LsFunctionReport.ConvertCallbackResultToLsFunctionReportConst(result);
                }
            }
        }

        /// <summary>Each device's activation model name and validation id, read from the device, as the support check needs them.</summary>
        public static async Task ReadLsValuesAsync(List<DeviceData> devices, ConfigurationControl config)
        {
            // Select keeps order and count, so read[i] belongs to devices[i] in the copy below.
            var read = ConvertDeviceDataToLsDevice(devices);
            await Task.WhenAll(read.Select(d => ReadLsMibAsync(d, config.SectionSnmp.ConvertToSnmpConfig(), config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename))).ConfigureAwait(false);
            for (var i = 0; i < devices.Count; i++)
            {
                devices[i].LsActivationModelName = read[i].LsActivationModelName;
                devices[i].DeviceValidationId = read[i].DeviceValidationId;
            }
        }

        /// <summary>The Light Solution values of a network device, read over SNMP.</summary>
        private static async Task ReadLsMibAsync(LsDevice dev, SnmpConfig snmp, bool useNodeName)
        {
            // Only network devices are read. Others keep the values set by the conversion.
            if (dev.ConnectIf != CommunicationType.Network)
            {
                return;
            }
            // A node name is resolved to IPv4. An empty lookup result falls back to the IP
            // address.
            var address = useNodeName ? IpUtil.GetHostIpv4Address(dev.NodeName) : dev.IpAddress;
            address = string.IsNullOrEmpty(address) ? dev.IpAddress : address;
            using (var client = new SnmpManagerWrapper(snmp))
            {
                async Task<string> Get(string oid)
                {
                    var (code, data) = await client.Get(address, oid).ConfigureAwait(false);
                    // A failed read or no data gives empty text. Integers become decimal text. Hex
                    // is used only under 1.3.6.1.2.1.2.2.1.6 (ifPhysAddress), and any other octet
                    // string is read as text.
                    return code != 0 || data == null ? string.Empty
                        : data.IntValue != null ? data.IntValue.ToString()
                        : !string.IsNullOrEmpty(data.HexValue) && oid.StartsWith("1.3.6.1.2.1.2.2.1.6", StringComparison.Ordinal) ? data.HexValue
                        : data.Ostring ?? string.Empty;
                }

                // The reads of one device run one after another. Callers run devices in parallel.
                dev.DeviceValidationId = await Get(LightSolutionMib.OidBrDeviceValidationId).ConfigureAwait(false);
                dev.LsActivationVersion = await Get(LightSolutionMib.OidBrLsActivationVersion).ConfigureAwait(false);
                dev.LsActivationEnable = await Get(LightSolutionMib.OidBrLsActivationEnable).ConfigureAwait(false);
                dev.LsActivationModelName = await Get(LightSolutionMib.OidBrLsActivationModelName).ConfigureAwait(false);
                dev.SolutionSwitchAllStatus = await Get(LightSolutionMib.OidBrSolutionSwitchAllStatus).ConfigureAwait(false);
                dev.SolutionSwitchAllCapability = await Get(LightSolutionMib.OidBrSolutionSwitchAllCapability).ConfigureAwait(false);
                // The MAC address is replaced by the value read, which is empty when the read
                // fails.
                dev.MacAddress = await Get(LightSolutionMib.OidIfPhysAddress1).ConfigureAwait(false);
                dev.MacAddress2 = await Get(LightSolutionMib.OidIfPhysAddress2).ConfigureAwait(false);
            }
        }
    }
}
