using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.PrintVolume;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Data.CustomerProfileData;
using Umbrella.Common.Log;
using Umbrella.DataService.AzureProfileStatusManager;
using Umbrella.DataService.AutoProvisioningManager;
using Umbrella.DataService.ClientDataManager;
using Umbrella.DataService.ServiceSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.DataService.DeviceActionScenarioManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.DiscoveryAutomationManager;
using Umbrella.DataService.PlatformDataManager;
using Umbrella.DataService.PrintVolumeDataManager;
using Umbrella.DataService.TaskLogManager;
using Umbrella.DataService.TaskStatusManager;
using Umbrella.DataService.CustomerProfileDataManager;
using Umbrella.DataService.OAuthManager;

namespace Umbrella.DataService.DbAccess
{
    /// <summary>
    /// Thin facade over the per-area managers. Each call opens its own manager, so a connection
    /// lives only as long as one call, and no call shares a transaction with another. A null path
    /// or password is passed through to the manager unchanged. Most methods log and swallow
    /// failures, returning -1, null or false. GetDevice, RemoveDevice, UpdateDevice,
    /// UpdateDbDeviceAzureProfile, the client data methods, GetTaskStatusData and the profile list
    /// methods have no handler and let exceptions reach the caller.
    /// </summary>
    public class DbAccessApi
    {
        /// <summary>
        /// Add Device Action Scenario
        /// </summary>
        /// <param name="scenarioList">Device Action Scenario List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Device Action Scenario Id</returns>
        public int AddScenario(IEnumerable<DeviceActionScenarioData> scenarioList, string dataSourcePath = null, string password = null)
        {
            // A failure is reported as -1 instead of an id.
            try
            {
                using (DeviceActionScenarioManager.DeviceActionScenarioManager deviceActionScenarioManager = new DeviceActionScenarioManager.DeviceActionScenarioManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.AddDeviceActionScenario(scenarioList);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The stack trace and any inner exception
                // are dropped.
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Update Device Action Scenario
        /// </summary>
        /// <param name="scenario">Device Action Scenario</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Device Action Scenario Id</returns>
        public int UpdateScenario(DeviceActionScenarioData scenario, string dataSourcePath, string password = null)
        {
            try
            {
                using (DeviceActionScenarioManager.DeviceActionScenarioManager deviceActionScenarioManager = new DeviceActionScenarioManager.DeviceActionScenarioManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.UpdateDeviceActionScenario(scenario);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Retrieve Device Action Scenario
        /// </summary>
        /// <param name="scenarioId">Device Action Scenario Id</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns> DeviceActionScenarioData</returns>
        public List<DeviceActionScenarioData> GetDeviceActionScenario(int scenarioId, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceActionScenarioManager.DeviceActionScenarioManager deviceActionScenarioManager = new DeviceActionScenarioManager.DeviceActionScenarioManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.GetDeviceActionScenario(scenarioId);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Remove Device Action Scenario
        /// </summary>
        /// <param name="scenarioIdList">Device Action Scenario Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveDeviceActionScenario(List<long> scenarioIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceActionScenarioManager.DeviceActionScenarioManager deviceActionScenarioManager = new DeviceActionScenarioManager.DeviceActionScenarioManager(dataSourcePath, password))
                {
                    deviceActionScenarioManager.RemoveDeviceActionScenario(scenarioIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Retrieve Device
        /// </summary>
        /// <param name="deviceIds">Device Ids</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Device Data</returns>
        public List<DeviceData> GetDevice(List<string> deviceIds, string dataSourcePath = null, string password = null)
        {
            // There is no try block here, so database errors reach the caller instead of turning
            // into null.
            using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
            {
                return deviceManager.GetDeviceList(deviceIds);
            }
        }

        /// <summary>
        /// Remove Device
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveDevice(List<string> machineList, string dataSourcePath = null, string password = null)
        {
            using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
            {
                deviceManager.RemoveDeviceList(machineList);
            }
        }

        /// <summary>
        /// Update Device
        /// </summary>
        /// <param name="deviceList">Device List</param>
        /// <param name="propertyList">Property List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void UpdateDevice(List<DeviceData> deviceList, List<string> propertyList, string dataSourcePath = null, string password = null)
        {
            using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
            {
                deviceManager.UpdateSpecifiedDeviceProperties(deviceList, propertyList);
            }
        }

        /// <summary>
        /// Update Device
        /// </summary>
        /// <param name="deviceList">Device List of (DeviceId, ConnectFrom, Profile)</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void UpdateDbDeviceAzureProfile(List<(string DeviceId, string ConnectFrom, string Profile)> deviceList
            , string dataSourcePath = null, string password = null)
        {
            using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
            {
                deviceManager.UpdateSpecifiedDevicePropertiesAzureProfile(deviceList);
            }
        }
        /// <summary>
        /// Retrieve Azure Client
        /// </summary>
        /// <param name="ids">Client IDx</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Device Data</returns>
        public List<ClientData> GetClientData(List<string> ids, string dataSourcePath = null, string password = null)
        {
            using (ClientDataManager.ClientDataManager deviceManager = new ClientDataManager.ClientDataManager(dataSourcePath, password))
            {
                return deviceManager.GetClientDataRange(ids);
            }
        }

        /// <summary>
        /// Update Azure Client
        /// </summary>
        /// <param name="cdList">Client Data List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void UpdateClientData(List<ClientData> cdList, string dataSourcePath = null, string password = null)
        {
            using (ClientDataManager.ClientDataManager deviceManager = new ClientDataManager.ClientDataManager(dataSourcePath, password))
            {
                deviceManager.AddClientDataRange(cdList);
            }
        }

        /// <summary>
        /// Remove Azure Client
        /// </summary>
        /// <param name="ids">Delete Client Ids</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveClientData(List<string> ids, string dataSourcePath = null, string password = null)
        {
            using (ClientDataManager.ClientDataManager deviceManager = new ClientDataManager.ClientDataManager(dataSourcePath, password))
            {
                deviceManager.RemoveClientData(ids);
            }
        }

        /// <summary>
        /// Set Usb Device Location And Contact
        /// </summary>
        /// <param name="machineList">Device Ids</param>
        /// <param name="location">Location</param>
        /// <param name="contact">Contact</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetUsbLocationContact(List<string> machineList, string location, string contact, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceActionScenarioManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.SetUsbDeviceLocationContact(machineList, location, contact);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            // Reached only after an exception. A normal result is returned from inside the using
            // block.
            return false;
        }

        /// <summary>
        /// Set NotificationProfileId
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetNotificationProfileId(List<string> machineList, List<string> profileId, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceActionScenarioManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.SetNotificationProfile(machineList, profileId);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Set NotificationProfileId
        /// </summary>
        /// <param name="machineInfoList">Machine List of (MachineId, ProfileId List)</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetNotificationProfileId(Dictionary<string, List<string>> machineInfoList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    List<DeviceData> devList = new List<DeviceData>();
                    // The devices are fetched in one lookup keyed by id, so the loop below does a
                    // dictionary probe instead of one query per machine.
                    var dict = deviceManager.GetDeviceWithoutLoop(machineInfoList.Select(x => x.Key).ToList());
                    foreach (var pairs in machineInfoList)
                    {
                        if (dict.TryGetValue(pairs.Key, out var dev))
                        {
                            // The profile list is replaced outright, not merged, and the same list
                            // instance from the caller is assigned to the device. Only
                            // NotificationProfilesString is named in the update, so other columns
                            // keep their stored values.
                            dev.NotificationProfiles = pairs.Value;
                            devList.Add(dev);
                        }
                    }
                    // Only the named properties are written back. This is why each setter lists
                    // exactly the fields it changed.
                    return deviceManager.UpdateDeviceIncludeName(devList, new List<string>(){
                        nameof(DeviceData.NotificationProfilesString)
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// RemoveNotificationProfile
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="delProfileIdList">Notification Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool RemoveNotificationProfileIdAsync(List<string> machineList,
            List<string> delProfileIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    var deviceList = deviceManager.GetDeviceList(machineList);

                    deviceList.ForEach(dev =>
                    {
                        // Ids not present on a device are ignored by List.Remove. Repeated ids
                        // remove only one occurrence each.
                        delProfileIdList.ForEach(id => { dev.NotificationProfiles.Remove(id); });
                    });

                    return deviceManager.UpdateDeviceIncludeName(deviceList, new List<string>(){
                        nameof(DeviceData.NotificationProfilesString)
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Set Device Log Profile
        /// </summary>
        /// <param name="machineList">Device Ids</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetDeviceLogProfileId(List<string> machineList, List<string> profileId, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    return deviceManager.SetDeviceLogProfile(machineList, profileId);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Set Device Log Profile
        /// </summary>
        /// <param name="machineInfoList">Device (DeviceId, ProfileId List)</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetDeviceLogProfileId(Dictionary<string, List<string>> machineInfoList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    // This manager is opened with the same path and password. It shares the
                    // same database file as the device manager opened above.
                    using (var platManager = new PlatformDataManager.PlatformDataManager(dataSourcePath, password))
                    {
                        PlatformData plat = platManager.GetPlatformData();
                        // When no platform row exists yet, numbering starts from zero. The new row
                        // is only written by the AddPlatformData calls below.
                        if (plat == null)
                        {
                            plat = new PlatformData();
                            plat.MaxDeviceLogId = 0;
                        }

                        List<DeviceData> devList = new List<DeviceData>();
                        var dict = deviceManager.GetDeviceWithoutLoop(machineInfoList.Select(x => x.Key).ToList());
                        // Keys with no stored device are skipped without any error. An empty
                        // dictionary, or one where no ids match, still reaches the update with an
                        // empty list.
                        foreach (var pairs in machineInfoList)
                        {
                            if (dict.TryGetValue(pairs.Key, out var dev))
                            {
                                // Each call may advance the device log id held in plat, so plat is
                                // carried from one device to the next. Otherwise every device
                                // would start from the same stored maximum and could get the same
                                // id.
                                var ret = deviceManager.SetDeviceLogProfileAndDeviceLogId(dev, pairs.Value, plat, platManager);
                                plat = ret.plat;
                                if (!ret.Item1)
                                {
                                    // If any device fails, the platform data is still saved before
                                    // returning false. Ids already handed out are kept and will
                                    // not be reused, even though no device rows are updated on
                                    // this path.
                                    platManager.AddPlatformData(plat);
                                    return false;
                                }
                                devList.Add(ret.dev);
                            }
                        }
                        // The platform data is saved before the device rows are written. If the
                        // device update then fails, the stored maximum id has still moved forward,
                        // leaving a gap rather than a duplicate.
                        platManager.AddPlatformData(plat);
                        return deviceManager.UpdateDeviceIncludeName(devList, new List<string>(){
                            nameof(DeviceData.DeviceLogProfilesString),
                            nameof(DeviceData.DeviceLogId)
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Remove Device Log Profile
        /// </summary>
        /// <param name="machineList">Device Ids</param>
        /// <param name="delProfileIdList">Notification Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool RemoveDeviceLogProfileIdAsync(List<string> machineList,
            List<string> delProfileIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    var deviceList = deviceManager.GetDeviceList(machineList);

                    deviceList.ForEach(dev =>
                    {
                        // Ids not present on a device are ignored by List.Remove, as in the
                        // notification profile removal above.
                        delProfileIdList.ForEach(id => { dev.DeviceLogProfiles.Remove(id); });
                    });

                    return deviceManager.UpdateDeviceIncludeName(deviceList, new List<string>(){
                        nameof(DeviceData.DeviceLogProfilesString)
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Add NotificationProfileId
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool AddNotificationProfileId(List<string> machineList, string profileId, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceActionScenarioManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.AddNotificationProfile(machineList, profileId);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Add Device Log Profile Id
        /// </summary>
        /// <param name="machineList">Device Ids</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool AddDeviceLogProfileId(List<string> machineList, string profileId, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceActionScenarioManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    return deviceActionScenarioManager.AddDeviceLogProfile(machineList, profileId);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Set Device Master Settings Profile Id
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetDeviceMasterSettingsProfileId(List<string> machineList, string profileId, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    var deviceList = deviceManager.GetDeviceList(machineList);
                    // An empty match counts as success. Unknown ids and an empty input list both
                    // return true without writing anything.
                    if (!deviceList.Any())
                    {
                        return true;
                    }

                    deviceList.ForEach(dev =>
                    {
                        dev.DeviceMasterSettingsProfileId = profileId;
                    });

                    return deviceManager.UpdateDeviceIncludeName(deviceList, new List<string>(){
                        nameof(DeviceData.DeviceMasterSettingsProfileId)
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Set Managed Certificate Profile Id
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="profileName">Profile Name</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool SetManageCertificateProfileId(List<string> machineList, string profileId,
            string profileName, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DeviceManager.DeviceManager deviceManager = new DeviceManager.DeviceManager(dataSourcePath, password))
                {
                    var deviceList = deviceManager.GetDeviceList(machineList);
                    // An empty match counts as success, the same as in
                    // SetDeviceMasterSettingsProfileId.
                    if (!deviceList.Any())
                    {
                        return true;
                    }

                    deviceList.ForEach(dev =>
                    {
                        dev.ManageCertificateProfileId = profileId;
                        dev.ManageCertificateProfileString = profileName;
                    });

                    return deviceManager.UpdateDeviceIncludeName(deviceList, new List<string>(){
                        nameof(DeviceData.ManageCertificateProfileId),
                        nameof(DeviceData.ManageCertificateProfileString)
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Remove Device Master Settings Profile Id
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool RemoveDeviceMasterSettingsProfileId(List<string> machineList, string dataSourcePath = null, string password = null)
        {
            // Clearing stores an empty string, not null, through the same path as setting a
            // profile.
            return SetDeviceMasterSettingsProfileId(machineList, string.Empty, dataSourcePath, password);
        }

        /// <summary>
        /// Remove Managed Certificate Profile Id
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool RemoveManageCertificateProfileId(List<string> machineList, string dataSourcePath = null, string password = null)
        {
            // Clearing stores empty strings in both the id and the name.
            return SetManageCertificateProfileId(machineList, string.Empty, string.Empty, dataSourcePath, password);
        }

        /// <summary>
        /// Retrieve Task Log
        /// </summary>
        /// <param name="logIdList">Task log List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Task log Data</returns>
        public List<TaskLogData> GetTaskLog(List<long> logIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (TaskLogManager.TaskLogManager taskManager = new TaskLogManager.TaskLogManager(dataSourcePath, password))
                {
                    return taskManager.GetTaskLog(logIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Retrieve Task Log Without Detail
        /// </summary>
        /// <param name="logIdList">Task log List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Task log Data</returns>
        public List<TaskLogData> GetTaskLogWithoutDetail(List<long> logIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (TaskLogManager.TaskLogManager taskManager = new TaskLogManager.TaskLogManager(dataSourcePath, password))
                {
                    return taskManager.GetTaskLogWithoutDetail(logIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Remove Task Log
        /// </summary>
        /// <param name="logIdList">Task log List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveTaskLog(List<long> logIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (TaskLogManager.TaskLogManager taskManager = new TaskLogManager.TaskLogManager(dataSourcePath, password))
                {
                    taskManager.RemoveTaskLog(logIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Remove Task Log
        /// </summary>
        /// <param name="actionType">Action Type</param>
        /// <param name="profileIdList">profileId List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveTaskLog(DeviceActionScenarioData.ActionType actionType, List<string> profileIdList, string dataSourcePath, string password = null)
        {
            try
            {
                using (TaskLogManager.TaskLogManager taskManager = new TaskLogManager.TaskLogManager(dataSourcePath, password))
                {
                    taskManager.RemoveTaskLog(actionType, profileIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Add Discovery Automation
        /// </summary>
        /// <param name="automationList">Automation List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Add Discovery Automation Result</returns>
        public bool AddDiscoveryAutomation(List<DiscoveryAutomationData> automationList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DiscoveryAutomationManager.DiscoveryAutomationManager discoveryAutomationManager = new DiscoveryAutomationManager.DiscoveryAutomationManager(dataSourcePath, password))
                {
                    discoveryAutomationManager.AddDiscoveryAutomationData(automationList);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get Discovery Automation
        /// </summary>
        /// <param name="automationIdList">Discovery Automation Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Discovery Automation List</returns>
        public List<DiscoveryAutomationData> GetDiscoveryAutomation(List<long> automationIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DiscoveryAutomationManager.DiscoveryAutomationManager discoveryAutomationManager = new DiscoveryAutomationManager.DiscoveryAutomationManager(dataSourcePath, password))
                {
                    return discoveryAutomationManager.GetDiscoveryAutomationDataList(automationIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Remove Discovery Automation
        /// </summary>
        /// <param name="automationIdList">Discovery Automation Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveDiscoveryAutomation(List<long> automationIdList, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DiscoveryAutomationManager.DiscoveryAutomationManager discoveryAutomationManager = new DiscoveryAutomationManager.DiscoveryAutomationManager(dataSourcePath, password))
                {
                    discoveryAutomationManager.RemoveDiscoveryAutomationDataList(automationIdList);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Change Discovery Automation Active
        /// </summary>
        /// <param name="automationId">Discovery Automation Id</param>
        /// <param name="active">Discovery Automation Active</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public bool ChangeDiscoveryAutomationActive(long automationId, bool active, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (DiscoveryAutomationManager.DiscoveryAutomationManager discoveryAutomationManager = new DiscoveryAutomationManager.DiscoveryAutomationManager(dataSourcePath, password))
                {
                    // The record is read first so that the rest of its fields are written back
                    // unchanged and only Active differs.
                    List<DiscoveryAutomationData> automationList = discoveryAutomationManager.GetDiscoveryAutomationDataList(new List<long>() { automationId });
                    if (automationList != null && automationList.Any())
                    {
                        automationList[0].Active = active;
                        // The stored record is rewritten with the single changed flag.
                        discoveryAutomationManager.AddDiscoveryAutomationData(automationList[0]);
                        return true;
                    }
                    // A missing id returns false without throwing, so callers cannot tell it apart
                    // from a logged failure.
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get Platform Data
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Platform Data</returns>
        public PlatformData GetPlatformData(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (PlatformDataManager.PlatformDataManager platformDataManager = new PlatformDataManager.PlatformDataManager(dataSourcePath, password))
                {
                    return platformDataManager.GetPlatformData();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Set PC Region And Language
        /// </summary>
        /// <param name="region">Region</param>
        /// <param name="language">Language</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void SetPcRegionLanguage(string region, string language, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (PlatformDataManager.PlatformDataManager platformDataManager = new PlatformDataManager.PlatformDataManager(dataSourcePath, password))
                {
                    platformDataManager.SetPcRegionLanguage(region, language);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Set Client Azure Connection
        /// </summary>
        /// <param name="isClientAzureConnected">Client Azure Connection</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void SetIsClientAzureConnected(bool isClientAzureConnected, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (PlatformDataManager.PlatformDataManager platformDataManager = new PlatformDataManager.PlatformDataManager(dataSourcePath, password))
                {
                    platformDataManager.SetIsClientAzureConnected(isClientAzureConnected);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Get Print Volume List
        /// </summary>
        /// <param name="startDate">Start Date</param>
        /// <param name="endDate">End Date</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Print Volume List</returns>
        public List<PrintVolumeData> GetPrintVolumeList(DateTimeOffset startDate, DateTimeOffset endDate, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (PrintVolumeDataManager.PrintVolumeDataManager printVolume = new PrintVolumeDataManager.PrintVolumeDataManager(dataSourcePath, password))
                {
                    return printVolume.GetPrintVolumeList(startDate, endDate);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Get Task Status Data
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Task Status Data</returns>
        public TaskStatusData GetTaskStatusData(string dataSourcePath = null, string password = null)
        {
            using (TaskStatusManager.TaskStatusManager taskStatusManager = new TaskStatusManager.TaskStatusManager(dataSourcePath, password))
            {
                return taskStatusManager.GetTaskStatusData();
            }
        }

        /// <summary>
        /// Clear Task Status Status
        /// </summary>
        /// <param name="type">Task Type</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void ClearTaskStatusData(TaskStatusData.TaskType type, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (TaskStatusManager.TaskStatusManager taskStatusManager = new TaskStatusManager.TaskStatusManager(dataSourcePath, password))
                {
                    TaskStatusData data = taskStatusManager.GetTaskStatusData();
                    // When no status row exists, a default row is stored and the requested type is
                    // not reset separately.
                    if (data == null)
                    {
                        taskStatusManager.AddTaskStatusData(new TaskStatusData());
                        return;
                    }
                    switch (type)
                    {
                        case TaskStatusData.TaskType.InstantTask:
                            data.InstantTaskStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        case TaskStatusData.TaskType.DeviceLog:
                            data.DeviceLogStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        case TaskStatusData.TaskType.DeviceStatus:
                            data.DeviceStatusStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        case TaskStatusData.TaskType.DeviceList:
                            data.DeviceListStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        case TaskStatusData.TaskType.AutoConfiguration:
                            data.AutoConfigurationStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        case TaskStatusData.TaskType.DeviceMasterSettings:
                            data.DeviceMasterSettingsStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        case TaskStatusData.TaskType.ManageCertificate:
                            data.ManageCertificateStatus = TaskStatusData.TaskStatus.Finished;
                            break;
                        default:
                            // An unhandled task type is thrown here and then caught below. It is
                            // logged and nothing is saved, so new enum members need a case here.
                            throw new ArgumentOutOfRangeException(nameof(type), type, null);
                    }
                    // The whole row is written back, so only the selected status changes from what
                    // was read.
                    taskStatusManager.AddTaskStatusData(data);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Get Settings Data path
        /// </summary>
        /// <returns>Settings Data path</returns>
        public string GetSettingDataPath()
        {
            // This manager is created without a path or password and is not disposed.
            var serviceSettingManager = new ServiceSettingManager();
            return serviceSettingManager.GetSettingDataPath();
        }

        /// <summary>
        /// Add Auto Configuration Profile List
        /// </summary>
        /// <param name="profileList">Auto Configuration Profile List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void AddAutoConfigurationProfile(List<AutoConfigurationProfile> profileList, string dataSourcePath = null, string password = null)
        {
            using (var autoConfigurationManager = new AutoConfigurationManager(dataSourcePath, password))
            {
                autoConfigurationManager.AddAutoConfigurationProfile(profileList);
            }
        }

        /// <summary>
        /// Get Auto Configuration Profile List
        /// </summary>
        /// <param name="profileIdList">Auto Configuration Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public List<AutoConfigurationProfile> GetAutoConfigurationProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var autoConfigurationManager = new AutoConfigurationManager(dataSourcePath, password))
            {
                return autoConfigurationManager.GetAutoConfigurationProfileList(profileIdList);
            }
        }

        /// <summary>
        /// Remove Auto Configuration Profile List
        /// </summary>
        /// <param name="profileIdList">Auto Configuration Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveAutoConfigurationProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var autoConfigurationManager = new AutoConfigurationManager(dataSourcePath, password))
            {
                autoConfigurationManager.RemoveAutoConfigurationProfileList(profileIdList);
            }
        }

        /// <summary>
        /// Add Device Master Settings Profile List
        /// </summary>
        /// <param name="profileList">Device Master Settings Profile List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void AddDeviceMasterSettingsProfile(List<DeviceMasterSettingsProfile> profileList, string dataSourcePath = null, string password = null)
        {
            using (var deviceMasterSettingsManager = new DeviceMasterSettingsManager(dataSourcePath, password))
            {
                deviceMasterSettingsManager.AddDeviceMasterSettingsProfile(profileList);
            }
        }

        /// <summary>
        /// Get Device Master Settings Profile List
        /// </summary>
        /// <param name="profileIdList">Device Master Settings Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public List<DeviceMasterSettingsProfile> GetDeviceMasterSettingsProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var deviceMasterSettingsManager = new DeviceMasterSettingsManager(dataSourcePath, password))
            {
                return deviceMasterSettingsManager.GetDeviceMasterSettingsProfileList(profileIdList);
            }
        }

        /// <summary>
        /// Remove Device Master Settings Profile List
        /// </summary>
        /// <param name="profileIdList">Device Master Settings Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveDeviceMasterSettingsProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var deviceMasterSettingsManager = new DeviceMasterSettingsManager(dataSourcePath, password))
            {
                deviceMasterSettingsManager.RemoveDeviceMasterSettingsProfileList(profileIdList);
            }
        }
        /// <summary>
        /// Add Managed Certificate Profile List
        /// </summary>
        /// <param name="profileList">Managed Certificate Profile List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void AddManageCertificateProfile(List<ManageCertificateProfile> profileList, string dataSourcePath = null, string password = null)
        {
            using (var manageCertificateManager = new ManageCertificateManager(dataSourcePath, password))
            {
                manageCertificateManager.AddManageCertificateProfile(profileList);
            }
        }

        /// <summary>
        /// Get Managed Certificate Profile List
        /// </summary>
        /// <param name="profileIdList">Managed Certificate Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public List<ManageCertificateProfile> GetManageCertificateProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var manageCertificateManager = new ManageCertificateManager(dataSourcePath, password))
            {
                return manageCertificateManager.GetManageCertificateProfileList(profileIdList);
            }
        }

        /// <summary>
        /// Remove Managed Certificate Profile List
        /// </summary>
        /// <param name="profileIdList">Managed Certificate Profile Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveManageCertificateProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var manageCertificateManager = new ManageCertificateManager(dataSourcePath, password))
            {
                manageCertificateManager.RemoveManageCertificateProfileList(profileIdList);
            }
        }

        /// <summary>
        /// Add Azure Profile Status List
        /// </summary>
        /// <param name="profileList">Azure Profile Status List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void AddAzureProfileStatusList(List<AzureProfileStatus> profileList, string dataSourcePath = null, string password = null)
        {
            using (var azureProfileStatusManager = new AzureProfileStatusManager.AzureProfileStatusManager(dataSourcePath, password))
            {
                azureProfileStatusManager.AddAzureProfileStatus(profileList);
            }
        }

        /// <summary>
        /// Get Azure Profile Status List
        /// </summary>
        /// <param name="profileIdList">Azure Profile Status Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public List<AzureProfileStatus> GetAzureProfileStatusData(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var azureProfileStatusManager = new AzureProfileStatusManager.AzureProfileStatusManager(dataSourcePath, password))
            {
                return azureProfileStatusManager.GetAzureProfileStatusList(profileIdList);
            }
        }

        /// <summary>
        /// Remove Azure Profile Status List
        /// </summary>
        /// <param name="profileIdList">Azure Profile Status Id List</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void RemoveAzureProfileStatusList(List<string> profileIdList, string dataSourcePath = null, string password = null)
        {
            using (var azureProfileStatusManager = new AzureProfileStatusManager.AzureProfileStatusManager(dataSourcePath, password))
            {
                azureProfileStatusManager.RemoveAzureProfileStatusList(profileIdList);
            }
        }

        /// <summary>
        /// Get Customer Profile Data
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>Customer Profile Data</returns>
        public CustomerProfileData GetCustomerProfileData(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (CustomerProfileDataManager.CustomerProfileDataManager customerProfileData = new CustomerProfileDataManager.CustomerProfileDataManager(dataSourcePath, password))
                {
                    return customerProfileData.GetCustomerProfileData();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Set Customer Input Data
        /// </summary>
        /// <param name="isAccept">Acceptance</param>
        /// <param name="info1">Basic Information: Industry Type</param>
        /// <param name="info2">Basic Information: Company Size</param>
        /// <param name="info3">Basic Information: Company Reason For Using</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void SetCustomerInputData(bool isAccept, IndustryType info1, CompanySize info2, List<ReasonForUsing> info3, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (CustomerProfileDataManager.CustomerProfileDataManager customerProfileData = new CustomerProfileDataManager.CustomerProfileDataManager(dataSourcePath, password))
                {
                    customerProfileData.SetCustomerInputData(isAccept, info1, info2, info3);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Reset Customer Registry Uuid
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void ResetCustomerRegistryUuid(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (CustomerProfileDataManager.CustomerProfileDataManager customerProfileData = new CustomerProfileDataManager.CustomerProfileDataManager(dataSourcePath, password))
                {
                    customerProfileData.ResetCustomerRegistryUuid();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Compare Customer Registry Uuid
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        /// <returns>If compare Uuid, it returns true</returns>
        public bool? CompareCustomerRegistryUuid(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (CustomerProfileDataManager.CustomerProfileDataManager customerProfileData = new CustomerProfileDataManager.CustomerProfileDataManager(dataSourcePath, password))
                {
                    return customerProfileData.CompareCustomerRegistryUuid();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                // This is the only method that rethrows. Because it uses "throw e", the stack
                // trace restarts here. On failure, callers get an exception rather than a null
                // result.
                throw e;
            }
        }
        /// <summary>
        /// Delete Customer Profile Data
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void DeleteCustomerProfileData(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (CustomerProfileDataManager.CustomerProfileDataManager customerProfileData = new CustomerProfileDataManager.CustomerProfileDataManager(dataSourcePath, password))
                {
                    customerProfileData.DeleteCustomerProfileData();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Add OAuth Data
        /// </summary>
        /// <param name="oAuthData">OAuthData</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void AddOAuthData(OAuthData oAuthData, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (OAuthManager.OAuthManager oAuthManager = new OAuthManager.OAuthManager(dataSourcePath, password))
                {
                    // The refresh token is encrypted in place on the caller's object, so after
                    // this call the caller holds the encrypted form.
                    oAuthData.EncryptRefreshToken();
                    // The timestamp uses local time with its offset and is set on every save.
                    oAuthData.LastUpdateDate = DateTimeOffset.Now;

                    oAuthManager.AddOAuthData(oAuthData);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Delete OAuth Data
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void DeleteOAuthData(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (OAuthManager.OAuthManager oAuthManager = new OAuthManager.OAuthManager(dataSourcePath, password))
                {
                    oAuthManager.RemoveOAuthData();
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Update OAuth Data
        /// </summary>
        /// <param name="oAuthData">OAuthData</param>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public void UpdateOAuthData(OAuthData oAuthData, string dataSourcePath = null, string password = null)
        {
            try
            {
                using (OAuthManager.OAuthManager oAuthManager = new OAuthManager.OAuthManager(dataSourcePath, password))
                {
                    // The same in-place encryption applies as in AddOAuthData, so the caller's
                    // object is changed by this call.
                    oAuthData.EncryptRefreshToken();
                    oAuthData.LastUpdateDate = DateTimeOffset.Now;

                    oAuthManager.UpdateOAuthData(oAuthData);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
            }
        }

        /// <summary>
        /// Get the OAuth Data
        /// </summary>
        /// <param name="dataSourcePath">Detabase Path</param>
        /// <param name="password">Database password</param>
        public OAuthData GetOAuthData(string dataSourcePath = null, string password = null)
        {
            try
            {
                using (OAuthManager.OAuthManager oAuthManager = new OAuthManager.OAuthManager(dataSourcePath, password))
                {
                    // The stored token is encrypted, so it must be decrypted before the object is
                    // returned.
                    var oAuthData = oAuthManager.GetOAuthData();
                    // Decryption is attempted only when a row exists. A null result means either
                    // no stored data or a logged failure.
                    oAuthData?.TryDecryptRefreshToken();

                    return oAuthData;
                }
            }
            catch (Exception e)
            {
                Logger.Debug(Common.Data.Log.LogCategory.Application, e.Message);
                return null;
            }
        }

    }
}
