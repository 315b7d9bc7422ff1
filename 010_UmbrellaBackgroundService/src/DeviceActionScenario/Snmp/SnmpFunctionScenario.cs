using System.Collections.Generic;
using Umbrella.PF.BusinessLogic.Password;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.DataService.DeviceManager;
using Umbrella.PF.BusinessLogic.Reboot;

namespace Umbrella.BackgroundService.DeviceActionScenario.Snmp
{
    /// <summary>
    /// Thin wrappers that forward SNMP device jobs to the business logic, pushing each device
    /// result to the scenario's shared list and to the IPC clients as it arrives.
    /// </summary>
    public static class SnmpFunctionScenario
    {
        /// <summary>
        /// Execute network setting
        /// </summary>
        /// <param name="config">Configuration data</param>
        /// <param name="scenario">Scenario data</param>
        /// <param name="servers">IPC server</param>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="ap">Action parameter</param>
        /// <param name="deviceManager">Device manage class</param>
        /// <returns>Network setting result</returns>
        public static async Task<List<UmbrellaCallbackResult>> ConfigureNetworkSettingsAsync(ConfigurationControl config,
            DeviceActionScenarioData scenario, NamedPipeServerManager servers, List<DeviceData> deviceDataList,
            ActionParameter ap, DeviceManager deviceManager)
        {
            // Each setting is sent only when its Change flag is set; otherwise null is passed for
            // it.
            ConfigureNetworkSettings setting = ap.InstantTask.DeviceActionNetwork.ConfigureNetworkSettings;
            object interimResultsLock = new object();
            // A single device is handled on its own path and returns exactly one result; lists of
            // any other size take the batch path below.
            if (deviceDataList.Count == 1)
            {
                if (deviceDataList[0].CommunicationType != CommunicationType.USB)
                {
                    // Only Brother network devices are contacted; any other maker gets
                    // NotSupportedModel without sending anything.
                    if (deviceDataList[0].DeviceMaker != DeviceMaker.Brother)
                    {
                        return new List<UmbrellaCallbackResult> { new UmbrellaCallbackResult { MachineId = deviceDataList[0].MachineId, Result = CallbackResult.NotSupportedModel } };
                    }
                    // With the node name option on, the address is resolved from the host name
                    // instead of the stored IP.
                    var resSet = await PF.BusinessLogic.SnmpFunction.SnmpFunction.SetNetworkSettingAsync(config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename ? IpUtil.GetIpAddressByHost(deviceDataList[0], false) : deviceDataList[0].Ip,
                        (setting.ChangeIpAddress) ? setting.IpAddress : null,
                        (setting.ChangeSubnetMask) ? setting.SubnetMask : null,
                        (setting.ChangeGateway) ? setting.Gateway : null,
                        (setting.ChangeBootMethod) ? setting.BootMethod : null,
                        (setting.ChangeNodeName) ? setting.NodeName : null,
                        (setting.ChangeLocation) ? setting.Location : null,
                        (setting.ChangeContact) ? setting.Contact : null,
                        deviceDataList[0].CharsetRfc,
                        ap.InstantTask.DevicePassword,
                        deviceDataList[0].Serial,
                        config.SectionSnmp.ConvertToSnmpConfig());

                    return new List<UmbrellaCallbackResult> { new UmbrellaCallbackResult { MachineId = deviceDataList[0].MachineId, Result = resSet } };
                }
                else
                {
                    // A USB device can only take a new location and contact, which are stored in
                    // the local database. Any request to change an address, mask, gateway, boot
                    // method or node name returns ScenarioNotFound.
                    if ((setting.ChangeIpAddress == false)
                       && (setting.ChangeSubnetMask == false)
                       && (setting.ChangeGateway == false)
                       && (setting.ChangeBootMethod == false)
                       && (setting.ChangeNodeName == false))
                    {
                        List<string> updateInfo = new List<string>();
                        if (setting.ChangeLocation == true)
                        {
                            deviceDataList[0].Location = setting.Location;
                            updateInfo.Add("Location");
                        }
                        if (setting.ChangeContact == true)
                        {
                            deviceDataList[0].Contact = setting.Contact;
                            updateInfo.Add("Contact");
                        }
                        // When neither location nor contact is requested, there is nothing to do,
                        // and ScenarioNotFound is returned as well.
                        if (updateInfo.Any() == true)
                        {
                            deviceManager.UpdateDeviceIncludeName(deviceDataList, updateInfo);
                            return new List<UmbrellaCallbackResult> { new UmbrellaCallbackResult { MachineId = deviceDataList[0].MachineId, Result = CallbackResult.Success } };
                        }
                        else
                        {
                            return new List<UmbrellaCallbackResult> { new UmbrellaCallbackResult { MachineId = deviceDataList[0].MachineId, Result = CallbackResult.ScenarioNotFound } };
                        }
                    }
                    else
                    {
                        return new List<UmbrellaCallbackResult> { new UmbrellaCallbackResult { MachineId = deviceDataList[0].MachineId, Result = CallbackResult.ScenarioNotFound } };
                    }
                }
            }
            // The batch path only passes location and contact, so address, mask, gateway, boot
            // method and node name changes are ignored for multiple devices.
            List<UmbrellaCallbackResult> configNetworkResults = await PF.BusinessLogic.SnmpFunction.SnmpFunction.SetNetworkSettingAsync((UmbrellaCallbackResult umbrellaCallbackResult) =>
            {
                // The callback can run for several devices at once, so additions to the shared
                // interim result list are serialised.
                lock (interimResultsLock)
                { scenario.InterimResults.Add(umbrellaCallbackResult); }
                servers.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenario.DeviceActionScenarioId, umbrellaCallbackResult).ToJson());
            },
            deviceDataList,
            (setting.ChangeLocation) ? setting.Location : null,
            (setting.ChangeContact) ? setting.Contact : null,
            ap.InstantTask.DevicePassword,
            config.SectionSnmp.ConvertToSnmpConfig(),
            scenario.CancellationTokenSource.Token,
            config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
            config.SectionPreferences.ConnectionMax);
            // USB devices in the batch only get their location and contact written to the
            // database, with no device call.
            List<DeviceData> usbDeviceList = new List<DeviceData>();
            deviceDataList.ForEach(dev =>
            {
                if (dev.CommunicationType == CommunicationType.USB)
                {
                    if (setting.ChangeLocation == true)
                    { dev.Location = setting.Location; }
                    if (setting.ChangeContact == true)
                    { dev.Contact = setting.Contact; }
                    usbDeviceList.Add(dev);
                }
            });
            if (usbDeviceList.Any() == true)
            {
                // An empty property list is passed to UpdateDevice for these USB devices.
                deviceManager.UpdateDevice(usbDeviceList, new List<string>(), true);
            }
            return new List<UmbrellaCallbackResult>(configNetworkResults);
        }

        /// <summary>
        /// Execute device reboot
        /// </summary>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="password">Admin password of device</param>
        /// <param name="config">SNMP configuration data</param>
        /// <param name="results">Result list for successful and incomplete devices</param>
        /// <param name="cancelToken">Cancellation token to stop execution</param>
        /// <param name="pipe">IPC server</param>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <returns>Device reboot result</returns>
        public static async Task<List<UmbrellaCallbackResult>> DeviceRebootAsync(IEnumerable<DeviceData> deviceDataList,
            string password, SnmpConfig config, List<UmbrellaCallbackResult> results, CancellationToken cancelToken,
            NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // The lock is local to this call, so it only serialises this call's callbacks; other
            // writers to results are not covered.
            object resultListLock = new object();
            return await Reboot.DeviceRebootAsync((UmbrellaCallbackResult umbrellaCallbackResult) =>
            {
                lock (resultListLock)
                { results.Add(umbrellaCallbackResult); }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
            },
            deviceDataList, password, config, cancelToken, bUseNodeName, connectionMax);
        }

        /// <summary>
        /// Execute network device reset
        /// </summary>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="password">Admin password of device</param>
        /// <param name="config">SNMP configuration data</param>
        /// <param name="results">Result list for successful and incomplete devices</param>
        /// <param name="cancelToken">Cancellation token to stop execution</param>
        /// <param name="pipe">IPC server</param>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <returns>Network device reset result</returns>
        public static async Task<List<UmbrellaCallbackResult>> DeviceResetAsync(IEnumerable<DeviceData> deviceDataList,
            string password, SnmpConfig config, List<UmbrellaCallbackResult> results, CancellationToken cancelToken,
            NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, int connectionMax = 1000)
        {
            object resultListLock = new object();
            return await PF.BusinessLogic.SnmpFunction.SnmpFunction.NetworkResetAsync((UmbrellaCallbackResult umbrellaCallbackResult) =>
            {
                lock (resultListLock)
                { results.Add(umbrellaCallbackResult); }
                pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
            },
            deviceDataList, password, config, cancelToken, bUseNodeName, connectionMax);
        }

        /// <summary>
        /// Set unconfigured device
        /// </summary>
        /// <param name="macAddress">Target MAC address</param>
        /// <param name="ipAddress">IP address</param>
        /// <param name="subnetMask">Subnet mask</param>
        /// <param name="gateway">Gateway</param>
        /// <param name="ipMethod">BootMethod</param>
        /// <param name="deviceMaker">DeviceMaker</param>
        /// <param name="config">SNMP configuration data</param>
        /// <param name="cancelToken">Cancellation token to stop execution</param>
        /// <returns>The result of setting unconfigured devices</returns>
        public static async Task<CallbackResult> SetUnConfigureDeviceAsync(string macAddress, string ipAddress, string subnetMask,
            string gateway, int ipMethod, DeviceMaker deviceMaker, SnmpConfig config, CancellationToken cancelToken)
        {
            // Yields once so the method always runs asynchronously before checking cancellation.
            await Task.Delay(1).ConfigureAwait(false);
            if (cancelToken.IsCancellationRequested)
            {
                return CallbackResult.Cancel;
            }
            // Non-Brother makers are rejected before any network traffic.
            if (deviceMaker != DeviceMaker.Brother)
            {
                return CallbackResult.NotSupportedModel;
            }
            int ret = await PF.BusinessLogic.SnmpFunction.SnmpFunction.SetUnConfigureDeviceAsync(macAddress, ipAddress, subnetMask, gateway, ipMethod, config);
            // A return equal to Success maps to Success, -1 maps to DeviceNotFound, and any other
            // value maps to SomethingError.
            switch (ret)
            {
                case (int)CallbackResult.Success:
                    return CallbackResult.Success;
                case -1:
                    return CallbackResult.DeviceNotFound;
                default:
                    return CallbackResult.SomethingError;
            }
        }

        /// <summary>
        /// Set device administrator password
        /// </summary>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="nowPassword">Current admin password</param>
        /// <param name="newPassword">New admin password</param>
        /// <param name="config">Configuration data</param>
        /// <param name="dbPath">Local database file path</param>
        /// <param name="results">Execution result list</param>
        /// <param name="cancelToken">Cancellation token to stop execution</param>
        /// <param name="pipe">IPC server</param>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <returns>Device administrator password setting result</returns>
        public static async Task<List<UmbrellaCallbackResult>> SetDevicePasswordAsync(IEnumerable<DeviceData> deviceDataList,
            string nowPassword, string newPassword, ConfigurationControl config, string dbPath
            , List<UmbrellaCallbackResult> results, CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, int connectionMax = 1000)
        {
            object resultListLock = new object();
            return await PasswordManage.ChangePasswordAsync((UmbrellaCallbackResult umbrellaCallbackResult) =>
                {
                    lock (resultListLock)
                    { results.Add(umbrellaCallbackResult); }
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
                },
                deviceDataList, nowPassword, newPassword, config, cancelToken, bUseNodeName, connectionMax);
        }

        /// <summary>
        /// Check device administrator password
        /// </summary>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="nowPassword">Admin password of device</param>
        /// <param name="config">Configuration data</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <returns>Device administrator password check result</returns>
        public static async Task<List<UmbrellaCallbackResult>> CheckDevicePasswordAsync(IEnumerable<DeviceData> deviceDataList,
            string nowPassword, ConfigurationControl config, bool bUseNodeName = true, int connectionMax = 1000)
        {
            // Results are only returned; nothing is sent to the IPC clients for this check.
            return await PasswordManage.CheckPasswordAsync(deviceDataList, config, nowPassword, bUseNodeName, connectionMax);
        }

        /// <summary>
        /// Change the initial password of the device
        /// </summary>
        /// <param name="deviceDataList">Target device data list</param>
        /// <param name="newPassword">New password</param>
        /// <param name="config">Configuration data</param>
        /// <param name="dbPath">Local database file path</param>
        /// <param name="results">Execution result list</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="pipe">IPC server</param>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="bUseNodeName">Flag to use node name</param>
        /// <returns>Device administrator password change result for initial password change operation</returns>
        public static async Task<List<UmbrellaCallbackResult>> ChangeInitialPasswordAsync(List<DeviceData> deviceDataList,
            string newPassword, ConfigurationControl config, string dbPath, List<UmbrellaCallbackResult> results,
            CancellationToken cancelToken, NamedPipeServerManager pipe, long? scenarioId, bool bUseNodeName = true, int connectionMax = 1000)
        {
            object lockObject = new object();
            return await PasswordManage.ChangeInitialPasswordAsync((UmbrellaCallbackResult umbrellaCallbackResult) =>
                {
                    lock (lockObject)
                    { results.Add(umbrellaCallbackResult); }
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(scenarioId, umbrellaCallbackResult).ToJson());
                },
                deviceDataList, newPassword, config, cancelToken, bUseNodeName, connectionMax);
        }
    }
}
