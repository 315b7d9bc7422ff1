namespace Umbrella.Common.ApplicationCommunication.PlatformAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading.Tasks;
    using StreamJsonRpc;
    using Umbrella.Common.ApplicationCommunication.Command;
    using Umbrella.Common.ApplicationCommunication.NamedPipe;
    using Umbrella.Common.Data.AutoProvisioning;
    using Umbrella.Common.Data.ConfigurationControl;
    using Umbrella.Common.Data.Azure.ClientConfigureSettings;
    using Umbrella.Common.Data.CustomerProfileData;
    using Umbrella.Common.Data.DeviceActionScenario;
    using Umbrella.Common.Data.DiscoveryAutomation;
    using Umbrella.Common.Data.Log;
    using Umbrella.Common.Data.OAuth;
    using Umbrella.Common.Log;
    using DD = Umbrella.Common.Data.Device;
    using OD = Umbrella.Common.Data.PlatformData;
    using PV = Umbrella.Common.Data.PrintVolume;
    using TL = Umbrella.Common.Data.TaskLog;
    using TS = Umbrella.Common.Data.TaskStatus.TaskStatusData;

    /// <summary>
    /// The programs' end of the service's pipes. Commands go both ways over "UmbrellaPipe" (UTF-16
    /// JSON, one connection held while connected); each database call opens "UmbrellaRpcPipe",
    /// names the protocol with the line "rpc" and calls the service's JSON-RPC API on it.
    /// </summary>
    public class PlatformAccess : IPlatformAccess, IDisposable
    {
        /// <summary>Scenario id that asks for every scenario.</summary>
        private const int AllScenarios = -1;

        /// <summary>Sub ids of the light solution scenarios.</summary>
        private const int LightSolutionActivate = 1, LightSolutionRecovery = 2;

        /// <summary>Sub id of an auto configuration run asked for by hand (the service's SubType.AutoConfiguration.ManualTask).</summary>
        private const int AutoConfigurationManualTask = 2;

        /// <summary>
        /// This lock guards _pipe in Connect, Dispose and Send. It also serializes writes so two
        /// commands' bytes never interleave on the pipe.
        /// </summary>
        private readonly object _writeLock = new object();
        private NamedPipeClientStream _pipe;
        private string _dataBasePath;
        private string _password;
        private bool _isCallback;

        /// <summary>
        /// Shared instance. No constructor is declared, so separate instances can still be made
        /// with new.
        /// </summary>
        public static PlatformAccess Instance { get; } = new PlatformAccess();

        /// <summary>How long a connection to the service is waited for, in milliseconds.</summary>
        public int ConnectTimeout { get; set; } = 5000;

        /// <summary>
        /// Invoked from the receive loop on a thread-pool thread, not on the thread that called
        /// Connect.
        /// </summary>
        public Func<UmbrellaCommand, Task> CallbackActionCommand { get; set; }

        /// <summary>
        /// Commands from the service are passed to CallbackActionCommand.
        /// </summary>
        public bool Connect(string dataBasePath, string password = null)
        {
            return Connect(dataBasePath, password, true);
        }

        /// <summary>
        /// Connects to the service's command pipe. Database calls afterwards use the given database.
        /// </summary>
        /// <param name="isCallback">Whether commands the service sends are handed to <see cref="CallbackActionCommand"/>.</param>
        /// <returns>false when the service cannot be reached</returns>
        public bool Connect(string dataBasePath, string password, bool isCallback)
        {
            // Closing the old pipe ends its receive loop through the
            // IOException/ObjectDisposedException catch.
            Dispose();
            // The database settings are stored before the connection attempt. Database calls open
            // their own pipe, so they use these values even when Connect returns false.
            _dataBasePath = dataBasePath;
            _password = password;
            _isCallback = isCallback;
            // "." is the local machine. Asynchronous is set so ReceiveAsync's reads overlap rather
            // than block a thread.
            var pipe = new NamedPipeClientStream(".", NamedPipeConfig.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                // Blocks for up to ConnectTimeout milliseconds and throws TimeoutException when
                // the service does not answer.
                pipe.Connect(ConnectTimeout);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                Logger.Error(LogCategory.ServerCommunicate, "Connect: " + e.Message);
                pipe.Dispose();
                return false;
            }

            // The pipe is published only after it is connected, so Send never sees a pipe that is
            // still connecting.
            lock (_writeLock)
            {
                _pipe = pipe;
            }
            // The loop is given this pipe, not the field. It ends when this pipe is disposed,
            // whether by a later Connect or by Dispose, and never reads a newer connection.
            _ = Task.Run(() => ReceiveAsync(pipe));
            return true;
        }

        public void Dispose()
        {
            lock (_writeLock)
            {
                _pipe?.Dispose();
                _pipe = null;
            }
        }

        /// <summary>
        /// Reads the commands the service sends until the pipe closes.
        /// </summary>
        private async Task ReceiveAsync(Stream pipe)
        {
            var buffer = new byte[4096];
            // The decoder is kept across reads because a two-byte UTF-16 char can be split between
            // reads. For example, a read of 4095 bytes gives 2047 chars, and the decoder holds the
            // last byte until the next read.
            var decoder = Encoding.Unicode.GetDecoder();
            // Holds the part of a command whose end has not arrived yet.
            var text = string.Empty;
            try
            {
                int count;
                // ReadAsync returns 0 when the service closes its end, which ends the loop
                // normally.
                while ((count = await pipe.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    var chars = new char[decoder.GetCharCount(buffer, 0, count)];
                    decoder.GetChars(buffer, 0, count, chars, 0);
                    // Complete commands are handed on. The unfinished tail comes back as rest and
                    // is put in front of the next chunk.
                    var (commands, rest) = UmbrellaCommand.DeserializeAll(text + new string(chars));
                    text = rest;
                    foreach (var command in commands)
                    {
                        // The handler is read once per command, so it can be replaced or cleared
                        // between commands without a null call.
                        var callback = CallbackActionCommand;
                        // Commands are still read when they are not handed on, so the service's
                        // writes do not back up.
                        if (command != null && _isCallback && callback != null)
                        {
                            // Handlers are awaited one at a time, so they see commands in arrival
                            // order, and a slow handler holds up the rest. An exception from a
                            // handler is logged below and ends this loop, so no more commands are
                            // read on this connection.
                            await callback(command).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The pipe was closed by Dispose or by the service.
            }
            catch (Exception e)
            {
                // Any other error is logged and ends the loop. The pipe itself stays open.
                Logger.Error(LogCategory.ServerCommunicate, "Receive: " + e.Message);
            }
        }

        /// <summary>
        /// Sends a command to the service.
        /// </summary>
        /// <returns>false when not connected</returns>
        private bool Send(UmbrellaCommand command)
        {
            // The command is encoded outside the lock to keep the lock short.
            // Encoding.Unicode.GetBytes writes no byte order mark, which matches the decoder in
            // ReceiveAsync.
            var bytes = Encoding.Unicode.GetBytes(command.ToJson());
            lock (_writeLock)
            {
                // Once the service has closed its end, sending returns false instead of throwing.
                if (_pipe == null || !_pipe.IsConnected)
                {
                    return false;
                }

                try
                {
                    _pipe.Write(bytes, 0, bytes.Length);
                    _pipe.Flush();
                    return true;
                }
                catch (IOException e)
                {
                    Logger.Error(LogCategory.ServerCommunicate, "Send: " + e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs one call on a new connection to the service's JSON-RPC pipe.
        /// </summary>
        /// <returns>the call's result, or <paramref name="failed"/> when the call fails</returns>
        private async Task<T> CallAsync<T>(Func<IJsonRpcDbAccess, JsonRpc, Task<T>> call, T failed = default)
        {
            // Each call opens its own connection, so calls can run side by side without sharing
            // state. The cost is one connect per call.
            try
            {
                using (var stream = new NamedPipeClientStream(".", NamedPipeConfig.RpcPipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    await stream.ConnectAsync(ConnectTimeout).ConfigureAwait(false);
                    // The head is written before JsonRpc attaches, so this line comes ahead of the
                    // first JSON-RPC message on the stream.
                    var head = Encoding.UTF8.GetBytes("rpc\n");
                    await stream.WriteAsync(head, 0, head.Length).ConfigureAwait(false);
                    // The return is awaited inside the using blocks, so the connection stays open
                    // until the result has arrived. Returning the task unawaited would dispose the
                    // connection under the pending call.
                    using (var rpc = JsonRpc.Attach(stream))
                    {
                        return await call(rpc.Attach<IJsonRpcDbAccess>(), rpc).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.ServerCommunicate, "JSON-RPC: " + e.Message);
                return failed;
            }
        }

        /// <summary>
        /// Used when only the typed proxy is needed.
        /// </summary>
        private Task<T> CallAsync<T>(Func<IJsonRpcDbAccess, Task<T>> call, T failed = default)
        {
            return CallAsync((db, _) => call(db), failed);
        }

        private Task<bool> CallAsync(Func<IJsonRpcDbAccess, Task> call)
        {
            // Turns a call with no result into true on completion. A failure gives false, the
            // default.
            return CallAsync(async db => { await call(db).ConfigureAwait(false); return true; });
        }

        /// <summary>
        /// Calls the service method by name, passing the arguments by position. The name and
        /// argument order must match the service. A failure gives default(T).
        /// </summary>
        private Task<T> InvokeAsync<T>(string method, params object[] arguments)
        {
            return CallAsync((_, rpc) => rpc.InvokeAsync<T>(method, arguments));
        }

        /// <summary>
        /// True once the call completes. False on failure.
        /// </summary>
        private Task<bool> InvokeAsync(string method, params object[] arguments)
        {
            return CallAsync(async (_, rpc) => { await rpc.InvokeAsync(method, arguments).ConfigureAwait(false); return true; });
        }

        /// <summary>
        /// Saves a scenario to run once now and tells the service to read the scenarios again.
        /// </summary>
        /// <returns>-1 on failure</returns>
        private async Task<int> RunScenarioAsync(DeviceActionScenarioData.ActionType actionType, int actionSubType = 0, ActionParameter actionParameter = null)
        {
            var scenario = new DeviceActionScenarioData
            {
                ActionTypeMainId = actionType,
                ActionTypeSubId = actionSubType,
                Active = true,
                Status = DeviceActionScenarioData.TaskStatus.Waiting,
                ActionParameter = actionParameter == null ? null : Util.JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<ScheduleParameter> { new ScheduleParameter { Frequency = FrequencyType.OneTime, StartTime = DateTime.Now } },
            };
            // AddScenarioAsync yields -1 when the call fails. Any other value is passed back as
            // the service returned it.
            var result = await AddScenarioAsync(new List<DeviceActionScenarioData> { scenario }).ConfigureAwait(false);
            if (result != -1)
            {
                // Called only after the save succeeded. The Send result is not checked: with no
                // command connection the scenario stays saved, the service is not told, and the
                // saved result is still returned.
                UpdateScenario(false);
            }

            return result;
        }

        #region commands

        /// <summary>
        /// Tells the service to read the scenarios from the database again.
        /// </summary>
        public bool UpdateScenario(bool allClientSend)
        {
            return Send(new UmbrellaCommand { Type = CommandType.UpdateScenario, AllClientSend = allClientSend });
        }

        /// <summary>
        /// Tells the service to read setting.ini again; it answers with UpdateConfigComplete.
        /// </summary>
        public bool UpdateConfig(bool allClientSend = true)
        {
            return Send(UmbrellaCommand.CreateUpdateConfigCommand(allClientSend));
        }

        /// <summary>
        /// Asks the service to update this client's row in the Azure table; it answers with UpdateTableClientComplete.
        /// </summary>
        public bool UpdateTableClientSetting()
        {
            return Send(new UmbrellaCommand { Type = CommandType.AzureUpdateTableClientAsync });
        }

        public bool UpdateAutoConfigurationProfile(bool allClientSend)
        {
            return Send(new UmbrellaCommand { Type = CommandType.UpdateAutoConfigProfile, AllClientSend = allClientSend });
        }

        public bool UpdateScheduledTask()
        {
            return Send(new UmbrellaCommand { Type = CommandType.UpdateScheduledTaskScenario });
        }

        public bool UpdateDeviceMasterSettingsScenario()
        {
            return Send(new UmbrellaCommand { Type = CommandType.UpdateDeviceMasterSettingsProfile });
        }

        public bool CancelScenario(long? scenarioId)
        {
            // A null id is sent as it is.
            return Send(new UmbrellaCommand { Type = CommandType.CancelScenario, ScenarioId = scenarioId });
        }

        /// <summary>
        /// Asks for the results so far of a running task; they come back as TaskDetailUpdateListNotice.
        /// </summary>
        public bool RequestInstantTaskInterimResults(int scenarioId)
        {
            return Send(new UmbrellaCommand { Type = CommandType.GetInstantTaskInterimResults, ScenarioId = scenarioId });
        }

        /// <summary>
        /// Asks whether the service may write the path; the answer comes back as ActionStart (yes) or ActionFinish (no).
        /// </summary>
        public bool CheckWritePermissionScenario(string path, DeviceActionScenarioData.ActionType actionType)
        {
            return Send(new UmbrellaCommand { Type = CommandType.ExtensiblePermissionCheck, Path = path, ActionType = actionType });
        }

        /// <summary>
        /// Asks whether the service may read the path; the answer comes back as ActionReadStart (yes) or ActionReadFinish (no).
        /// </summary>
        public bool CheckReadPermissionScenario(string path, DeviceActionScenarioData.ActionType actionType)
        {
            return Send(new UmbrellaCommand { Type = CommandType.ExtensibleReadPermissionCheck, Path = path, ActionType = actionType });
        }

        public bool FilePathPermissionCheckScenario(ConfigurationControl config)
        {
            return Send(new UmbrellaCommand { Type = CommandType.FilePathPermissionCheck, Config = config });
        }

        public bool IsRemoveOldFlowFromAutoConfigProfileScenario()
        {
            return Send(new UmbrellaCommand { Type = CommandType.RemoveOldFlowFromAutoConfigProfile });
        }

        public bool ValidateDeploymentProfile(string path, string zipPassword)
        {
            return Send(new UmbrellaCommand { Type = CommandType.ValidateDeploymentProfile, Path = path, ZipPassword = zipPassword });
        }

        public bool TaskLogExport(List<TL.TaskLogData> taskLogList, string filePath)
        {
            return Send(UmbrellaCommand.CreateTaskLogExportScheduledScenarioCommand(taskLogList, filePath));
        }

        public bool CheckAccessToTable(string uri, ConfigurationSectionProxy proxy)
        {
            return SendAzure(CommandType.AzureCheckAccessForUserSetting, new AzureCommandData { Uri = uri, Proxy = proxy });
        }

        public bool CheckAccessToBlob(string uri, ConfigurationSectionProxy proxy)
        {
            return SendAzure(CommandType.AzureCheckAccess, new AzureCommandData { Uri = uri, Proxy = proxy });
        }

        public bool GetTableAzureSettings(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy)
        {
            return SendAzure(CommandType.AzureGetTableSettingsAsync, new AzureCommandData { Profile = profile, Proxy = proxy });
        }

        public bool UpdateTableSettingsAndTemplate(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy)
        {
            return SendAzure(CommandType.AzureUpdateTableSettingsAsync, new AzureCommandData { Profile = profile, Proxy = proxy });
        }

        public bool UpdateTableDeviceRegistration(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<string> deviceIds)
        {
            return SendAzure(CommandType.AzureUpdateTableDeviceDataAsync, new AzureCommandData { Profile = profile, Proxy = proxy, ActionParamList = deviceIds });
        }

        public bool UpdateTableDeviceProgress(List<string> deviceIds, DD.RegisterStatus status)
        {
            // The status travels as its enum name, not its number.
            return SendAzure(CommandType.AzureUpdateTableDeviceProgressAsync, new AzureCommandData { ActionParamString = status.ToString(), ActionParamList = deviceIds });
        }

        public bool UpdateTableDeviceImage(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<string> modelNames)
        {
            return SendAzure(CommandType.AzureUpdateTableDeviceImageAsync, new AzureCommandData { Profile = profile, Proxy = proxy, ActionParamList = modelNames });
        }

        /// <summary>
        /// Deletes the rows with the given row keys under one partition key of the profile's table.
        /// </summary>
        public bool DeleteTableRecordsSamePartitionKey(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string partitionKey, List<string> rowKeys)
        {
            // The table URI is taken from the profile. A null profile sends a null URI.
            return SendAzure(CommandType.AzureDeleteTableDataBatchAsync, new AzureCommandData { Profile = profile, Uri = profile?.TableUri, Proxy = proxy, ActionParamString = partitionKey, ActionParamList = rowKeys });
        }

        private bool SendAzure(CommandType type, AzureCommandData data)
        {
            return Send(new UmbrellaCommand { Type = type, ExtendAzureParam = data });
        }

        public Task<int> DiscoverAsync()
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.Discover);
        }

        /// <summary>
        /// Has the service read the devices' state again. The service refreshes every device; the
        /// ids, when given, name the devices the user asked for.
        /// </summary>
        public Task<int> RefreshAsync(List<string> deviceId = null)
        {
            // With no ids the scenario carries no parameter at all, not an empty device list.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.Refresh, 0, deviceId == null ? null : new ActionParameter { DeviceId = deviceId });
        }

        /// <summary>Has the service add the devices at these addresses (AddDeviceRemote).</summary>
        public Task<int> AddDeviceAsync(List<string> addressList, string addressInfo)
        {
            return AddDeviceAsync(new AddDevice { AddDeviceList = addressList, AddressInfo = addressInfo });
        }

        /// <summary>Has the service add the devices connected by USB.</summary>
        public Task<int> AddDeviceUsbAsync()
        {
            return AddDeviceAsync(new AddDevice { AddUsb = true });
        }

        /// <summary>Has the service add the devices its Azure profiles hold.</summary>
        public Task<int> AddDeviceAzureAsync()
        {
            return AddDeviceAsync(new AddDevice { AddAzure = true });
        }

        private Task<int> AddDeviceAsync(AddDevice addDevice)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.AddDeviceRemote, 0,
                DeviceTask(null, null, new DeviceActionCommon { AddDevice = addDevice }));
        }

        /// <summary>
        /// Has the service import the discovery automation settings packed in the zip file.
        /// </summary>
        public Task<int> ImportDiscoveryAutomationDataAsync(string zipFile)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.DiscoverAutomationData, DeviceActionScenarioData.ActionTypeSubDiscoverAutomationData.ImportDiscoveryDeviceEntry,
                DeviceTask(null, null, new DeviceActionCommon { ImportDiscoveryAutomationData = new ImportDiscoveryAutomationData { ZipFileFullPathName = zipFile } }));
        }

        public Task<int> SendFileAsync(List<string> deviceId, string password, string filePath)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.SendFile, 0,
                DeviceTask(deviceId, password, new DeviceActionCommon { Send = new Send { SendFile = new SendFile { File = filePath } } }));
        }

        public Task<int> ActivateLightSolutionAsync(List<string> deviceId, string password, string licenseFile, string outputPath)
        {
            return ActivateLightSolutionAsync(deviceId, password, new ActivateLightSolution { LicenseFile = licenseFile, Output = outputPath });
        }

        public Task<int> ActivateLightSolutionAsync(List<string> deviceId, string password, List<string> licenseCode, string outputPath)
        {
            return ActivateLightSolutionAsync(deviceId, password, new ActivateLightSolution { LicenseCode = licenseCode, Output = outputPath });
        }

        private Task<int> ActivateLightSolutionAsync(List<string> deviceId, string password, ActivateLightSolution settings)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.LightSolution, LightSolutionActivate,
                DeviceTask(deviceId, password, new DeviceActionCommon { ManageSolution = new ManageSolution { ActivateLightSolution = settings } }));
        }

        public Task<int> RecoveryLightSolutionAsync(List<string> deviceId)
        {
            return RecoveryLightSolutionAsync(deviceId, null);
        }

        public Task<int> RecoveryLightSolutionAsync(List<string> deviceId, string password)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.LightSolution, LightSolutionRecovery,
                DeviceTask(deviceId, password, new DeviceActionCommon()));
        }

        public Task<int> ExportApplicationDataAsync(string exportPath)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.ExportApplicationData, 0,
                DeviceTask(null, null, new DeviceActionCommon { ExportApplicationData = new ExportApplicationData { ExportPath = exportPath } }));
        }

        public Task<int> ImportApplicationDataAsync(string importPath)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.ImportApplicationData, 0,
                DeviceTask(null, null, new DeviceActionCommon { ImportApplicationData = new ImportApplicationData { ImportPath = importPath } }));
        }

        public Task<int> DeviceLogTestAsync(string profileId, string emailTo)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.DeviceLogManagement, DeviceActionScenarioData.ActionTypeSubLogManagement.LogTest,
                new ActionParameter { TestTask = new TestTask { DeviceLogTest = new DeviceLogTest { DeviceLogProfile = profileId, EmailTo = emailTo } } });
        }

        public Task<int> DeviceNotificationTestAsync(string profileId, string emailTo)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.NotificationTest, DeviceActionScenarioData.ActionTypeSubNotificationManagement.Test,
                new ActionParameter { TestTask = new TestTask { DeviceNotificationTest = new DeviceNotificationTest { DeviceNotificationProfile = profileId, EmailTo = emailTo } } });
        }

        public Task<int> ExportDeviceListTestAsync(string profileId, string emailTo)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.OutputListManagement, DeviceActionScenarioData.ActionTypeSubOutputListManagement.ExportTest,
                new ActionParameter { TestTask = new TestTask { ExportDeviceListTest = new ExportDeviceListTest { ExportDeviceListProfile = profileId, EmailTo = emailTo } } });
        }

        /// <summary>Applies the setting file (json, dpk, edpk, ssf ...) to the devices.</summary>
        public Task<int> DeployAsync(List<string> deviceId, string password, string settingFile, string edpkPassword)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.Deploy, (int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.ApplyDeviceSetting,
                DeviceTask(deviceId, password, new DeviceActionCommon { ApplyDeviceSettingFile = new ApplyDeviceSettingFile { SettingFile = settingFile, EdpkPassword = edpkPassword } }));
        }

        /// <summary>Backs the devices' settings up into the output folder (all settings, or the items given).</summary>
        public Task<int> RetrieveAsync(List<string> deviceId, string password, string output, bool isCheckAll, List<Data.Deploy.DeployData.RetrieveItem> items, bool excludeDeviceSpecificSettings)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.RetrieveDeviceSettings, (int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.Backup,
                DeviceTask(deviceId, password, new DeviceActionCommon { RetrieveDeviceSettingFile = new RetrieveDeviceSettingFile { Output = output, IsCheckAll = isCheckAll, BackupItems = items, ExcludeDeviceSpecificSettings = excludeDeviceSpecificSettings } }));
        }

        /// <summary>Reads the devices' settings for the setting file editor (kept in the service, no file).</summary>
        public Task<int> BackupFileWithEditorAsync(List<string> deviceId, string password)
        {
            // Reads every setting (IsCheckAll) without writing a file. The result is fetched with
            // GetFileDataWithEditorAsync.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.EditAndSendConfigFile, (int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.Backup,
                DeviceTask(deviceId, password, new DeviceActionCommon { RetrieveDeviceSettingFile = new RetrieveDeviceSettingFile { NeedOutputFile = false, IsCheckAll = true } }));
        }

        /// <summary>Applies a deployment profile (zip or csv) to the devices.</summary>
        public Task<int> MapplyAsync(List<string> deviceId, string deploymentProfilePath, string zipPassword)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.Deploy, (int)DeviceActionScenarioData.MaintenanceFirmwareActionSubType.ClientConfig,
                DeviceTask(deviceId, null, new DeviceActionCommon { Mapply = new Mapply { DeploymentProfilePath = deploymentProfilePath, ZipPassword = zipPassword } }));
        }

        public Task<int> CryptPjlAsync(List<string> deviceId, string password, string filePath, string solutionProviderId)
        {
            // The inner Send also carries the action type. SendFileAsync leaves it unset.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.SendCryptPjl, 0, DeviceTask(deviceId, password, new DeviceActionCommon
            {
                Send = new Send { ActionType = DeviceActionScenarioData.ActionType.SendCryptPjl, SendCryptPjl = new SendCryptPjl { File = filePath, SolutionProviderId = solutionProviderId } },
            }));
        }

        /// <summary>Changes the devices' network settings; each value is applied only when its flag is set.</summary>
        public Task<int> SnmpAsync(List<string> deviceId, bool changeIpAddress, string ipAddress, bool changeSubnetMask, string subnetMask, bool changeGateway, string gateway,
            bool changeBootMethod, int bootMethod, bool changeNodeName, string nodeName, bool changeLocation, string location, bool changeContact, string contact, string password)
        {
            return SnmpTaskAsync(deviceId, password, DeviceActionCommon.DeviceActionSubtype.ApplyNetworkConfig, new DeviceActionNetwork
            {
                ConfigureNetworkSettings = new ConfigureNetworkSettings
                {
                    ChangeIpAddress = changeIpAddress, IpAddress = ipAddress, ChangeSubnetMask = changeSubnetMask, SubnetMask = subnetMask, ChangeGateway = changeGateway, Gateway = gateway,
                    ChangeBootMethod = changeBootMethod, BootMethod = bootMethod, ChangeNodeName = changeNodeName, NodeName = nodeName,
                    ChangeLocation = changeLocation, Location = location, ChangeContact = changeContact, Contact = contact,
                },
            });
        }

        /// <summary>Gives unconfigured devices (found by MAC address) their network settings.</summary>
        public Task<int> SnmpSetUnConfigureDeviceAsync(List<string> deviceId, string macAddress, string ipAddress, string subnetMask, string gateway, int bootMethod, DD.DeviceMaker deviceMaker)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.DeviceListManagement, DeviceActionScenarioData.ActionTypeSubDeviceListManage.ConfigureUnconfiguredDevices, new ActionParameter
            {
                DeviceId = deviceId ?? new List<string>(),
                InstantTask = new InstantTask
                {
                    DeviceActionNetwork = new DeviceActionNetwork
                    {
                        ConfigureUnconfiguredDevice = new ConfigureUnConfiguredDevice { MacAddress = macAddress, IpAddress = ipAddress, SubnetMask = subnetMask, Gateway = gateway, BootMethod = bootMethod, DeviceMaker = deviceMaker },
                    },
                },
            });
        }

        public Task<int> SnmpRebootAsync(List<string> deviceId, string password)
        {
            return SnmpTaskAsync(deviceId, password, DeviceActionCommon.DeviceActionSubtype.Reboot, new DeviceActionNetwork { RebootDevice = new RebootDevice { Reboot = true } });
        }

        public Task<int> SnmpNetworkResetAsync(List<string> deviceId, string password)
        {
            return SnmpTaskAsync(deviceId, password, DeviceActionCommon.DeviceActionSubtype.ResetNetworkSettings, new DeviceActionNetwork { ResetDevice = new ResetDevice { Reset = true } });
        }

        public Task<int> SnmpChangePasswordAsync(List<string> deviceId, string currentPassword, string newPassword)
        {
            // The current password goes in InstantTask.DevicePassword; the new one is the value
            // being set.
            return SnmpTaskAsync(deviceId, currentPassword, DeviceActionCommon.DeviceActionSubtype.ChangeDevicePassword,
                new DeviceActionNetwork { SetDevicePassword = new SetDevicePassword { DevicePassword = newPassword } });
        }

        /// <summary>Replaces the devices' initial password (no current password is needed).</summary>
        public Task<int> SnmpChangeInitialPasswordAsync(List<string> deviceId, string newPassword)
        {
            // Uses the SetDevicePassword sub id with no current password, unlike
            // SnmpChangePasswordAsync, which uses ChangeDevicePassword.
            return SnmpTaskAsync(deviceId, null, DeviceActionCommon.DeviceActionSubtype.SetDevicePassword,
                new DeviceActionNetwork { SetDevicePassword = new SetDevicePassword { DevicePassword = newPassword } });
        }

        private Task<int> SnmpTaskAsync(List<string> deviceId, string password, int subType, DeviceActionNetwork network)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.Snmp, subType, new ActionParameter
            {
                DeviceId = deviceId ?? new List<string>(),
                InstantTask = new InstantTask { DevicePassword = password, DeviceActionNetwork = network },
            });
        }

        public Task<int> RemotePanelAsync(List<string> deviceId, string password)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.CommonButtonPressActivate, 0, DeviceTask(deviceId, password, new DeviceActionCommon()));
        }

        public Task<int> RegisterDeviceWithBrotherOnlineAsync(List<string> deviceId, string password, string pinCode, Data.BrotherOnlineRegistration.ProxySettings proxy)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.BrotherOnlineRegistration, 0, DeviceTask(deviceId, password, new DeviceActionCommon
            {
                BrotherOnlineRegistration = new BrotherOnlineRegistration { PinCode = pinCode, EditProxySettings = proxy != null, Proxy = proxy },
            }));
        }

        public Task<int> CustomUiDeployAsync(List<string> deviceId, string password, string customUiFile, string writeLockPassword)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.CustomUiDeploy, 0, DeviceTask(deviceId, password, new DeviceActionCommon
            {
                ManageSolution = new ManageSolution { DeployCustomUi = new DeployCustomUi { CustomUiFile = customUiFile, WriteLockPassword = writeLockPassword } },
            }));
        }

        public Task<int> CustomUiWriteLockAsync(List<string> deviceId, string password, bool writeLock, string writeLockPassword)
        {
            // Shares ActionType.CustomUiDeploy with CustomUiDeployAsync. The two differ only in
            // which ManageSolution member is set.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.CustomUiDeploy, 0, DeviceTask(deviceId, password, new DeviceActionCommon
            {
                ManageSolution = new ManageSolution { WriteLockCustomUi = new WriteLockCustomUi { WriteLock = writeLock, WriteLockPassword = writeLockPassword } },
            }));
        }

        /// <summary>Updates the devices' firmware (AutoCheck: checked and applied).</summary>
        public Task<int> FirmwareUpdateAsync(List<string> deviceId, string password)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.FirmwareUpdate, 0,
                DeviceTask(deviceId, password, new DeviceActionCommon { AutoCheckFirmwareUpdate = new AutoCheckFirmwareUpdate { AutoCheck = true } }));
        }

        /// <summary>Only checks whether newer firmware is available for the devices.</summary>
        public Task<int> FirmwareUpdateCheckAsync(List<string> deviceId)
        {
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.FirmwareUpdate, 0,
                DeviceTask(deviceId, null, new DeviceActionCommon { AutoCheckFirmwareUpdate = new AutoCheckFirmwareUpdate { AutoCheck = false } }));
        }

        /// <summary>Runs the auto configuration profile now, whether it is active or not.</summary>
        public Task<int> AutoConfigurationAsync(string profileId)
        {
            // AutoConfigurationManualTask (2) marks the run as asked for by hand.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.AutoConfiguration, AutoConfigurationManualTask,
                DeviceTask(null, null, new DeviceActionCommon { AutoConfiguration = new AutoConfiguration { AutoConfigurationProfile = profileId } }));
        }

        public Task<int> DeviceMasterSettingsAsync(string profileId)
        {
            // The sub id is the value of TaskTriggerType.InstantTask.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.DeviceMasterSettings, (int)DeviceActionScenarioData.TaskTriggerType.InstantTask,
                DeviceTask(null, null, new DeviceActionCommon { DeviceMasterSettings = new DeviceMasterSettings { DeviceMasterSettingsProfile = profileId } }));
        }

        public Task<int> ManageCertificateAsync(string profileId)
        {
            // The sub id is the value of ActionType.MngCertificateManual.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.ManageCertificate, (int)DeviceActionScenarioData.ActionType.MngCertificateManual,
                DeviceTask(null, null, new DeviceActionCommon { ManageCertificate = new ManageCertificate { ManageCertificateProfile = profileId } }));
        }

        /// <summary>Has the service read the client PCs of the Azure profiles again.</summary>
        public Task<int> ClientRefreshAsync(List<string> profileIdList)
        {
            // No device list; the profiles in ProfileId choose what is read.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.ClientRefresh, 0, new ActionParameter { ProfileId = profileIdList, DeviceId = new List<string>() });
        }

        public Task<int> SettingUploadAsync(string clientId, Data.Azure.ClientSetting setting)
        {
            // One client only. The setting travels as a JSON string inside the command.
            return ClientTaskAsync(new List<string> { clientId }, DeviceActionScenarioData.ClientSubType.SettingsUploadRegisterNow, new ClientActionCommon { SettingsUpLoad = new SettingsUpLoad { SettingsString = Util.JsonUtil.Serialize(setting) } });
        }

        public Task<int> RequestToDiscoverAsync(List<string> clientIds)
        {
            return ClientTaskAsync(clientIds, DeviceActionScenarioData.ClientSubType.RequestToDiscover, new ClientActionCommon());
        }

        public Task<int> UpdateSasKeyAsync(List<string> clientIds, string blobUrl, string tableUrl)
        {
            return ClientTaskAsync(clientIds, DeviceActionScenarioData.ClientSubType.UpdateSasKey, new ClientActionCommon { UpdateSasKey = new UpdateSasKey { BlobUrl = blobUrl, TableUrl = tableUrl } });
        }

        public Task<int> ChangeSettingLockPasswordAsync(List<string> clientIds, string currentPassword, string newPassword)
        {
            return ClientTaskAsync(clientIds, DeviceActionScenarioData.ClientSubType.SettingLock, new ClientActionCommon
            {
                ChangeSettingLockPassword = new ChangeSettingLockPassword { CurrentSettingLockPassword = currentPassword, NewSettingLockPassword = newPassword },
            });
        }

        /// <summary>A task for client PCs, which the service runs as its client task (DefaultValueDecision).</summary>
        private Task<int> ClientTaskAsync(List<string> clientIds, DeviceActionScenarioData.ClientSubType subType, ClientActionCommon action)
        {
            // Client tasks carry an empty device list and their targets in ClientId. A null client
            // list becomes empty.
            return RunScenarioAsync(DeviceActionScenarioData.ActionType.DefaultValueDecision, (int)subType, new ActionParameter
            {
                ClientId = clientIds ?? new List<string>(),
                DeviceId = new List<string>(),
                InstantTask = new InstantTask { ClientActionCommon = action },
            });
        }

        /// <summary>
        /// A null device list becomes an empty list, so the parameter never carries null for
        /// DeviceId.
        /// </summary>
        private static ActionParameter DeviceTask(List<string> deviceId, string password, DeviceActionCommon action)
        {
            return new ActionParameter { DeviceId = deviceId ?? new List<string>(), InstantTask = new InstantTask { DevicePassword = password, DeviceActionCommon = action } };
        }

        #endregion

        #region database

        /// <summary>
        /// The failed value -1 is the value RunScenarioAsync checks for.
        /// </summary>
        public Task<int> AddScenarioAsync(List<DeviceActionScenarioData> list)
            => CallAsync(db => db.AddScenario(list, _dataBasePath, _password), -1);

        /// <summary>
        /// A failed call yields 1.
        /// </summary>
        public Task<int> UpdateScenarioAsync(DeviceActionScenarioData scenario)
            => CallAsync(db => db.UpdateScenario(scenario, _dataBasePath, _password), 1);

        /// <summary>
        /// Without an id, AllScenarios (-1) asks for every scenario.
        /// </summary>
        public Task<List<DeviceActionScenarioData>> GetDeviceActionScenarioAsync(int scenarioId = AllScenarios)
            => CallAsync(db => db.GetDeviceActionScenario(scenarioId, _dataBasePath, _password));

        /// <summary>
        /// The bool from CallAsync is hidden by the Task return type. Awaiting callers see no
        /// failure; failures are only logged.
        /// </summary>
        public Task RemoveDeviceActionScenarioAsync(List<int> scenarioIdList)
            => CallAsync(db => db.RemoveDeviceActionScenario(scenarioIdList, _dataBasePath, _password));

        public Task<List<DD.DeviceData>> GetDeviceAsync(List<string> deviceIds = null)
            => CallAsync(db => db.GetDevice(deviceIds, _dataBasePath, _password));

        public Task RemoveDeviceAsync(List<string> machineList)
            => CallAsync(db => db.RemoveDevice(machineList, _dataBasePath, _password));

        /// <summary>
        /// Takes no database path or password.
        /// </summary>
        public Task<string> GetSettingDataPathAsync()
            => CallAsync(db => db.GetSettingDataPath());

        public Task<List<TL.TaskLogData>> GetTaskLogAsync(List<long> logIdList)
            => CallAsync(db => db.GetTaskLog(logIdList, _dataBasePath, _password));

        public Task<List<TL.TaskLogData>> GetTaskLogWithoutDetailAsync(List<long> logIdList = null)
            => InvokeAsync<List<TL.TaskLogData>>("GetTaskLogWithoutDetail", logIdList, _dataBasePath, _password);

        public Task RemoveTaskLogAsync(List<long> logIdList)
            => CallAsync(db => db.RemoveTaskLog(logIdList, _dataBasePath, _password));

        /// <summary>Removes the task logs of this action type that the given profiles made.</summary>
        public async Task RemoveTaskLogAsync(DeviceActionScenarioData.ActionType actionType, List<string> profileIdList)
        {
            // A failed read gives null, which becomes an empty list, so nothing is removed.
            var logs = await GetTaskLogWithoutDetailAsync().ConfigureAwait(false) ?? new List<TL.TaskLogData>();
            // profileIdList must not be null, because Contains is called on it for each log. Logs
            // with no TaskLogId are skipped. With no match, the remove call still goes out with an
            // empty list.
            await RemoveTaskLogAsync(logs.Where(log => log.ActionTypeMainId == actionType && profileIdList.Contains(log.ProfileId) && log.TaskLogId != null)
                .Select(log => (long)log.TaskLogId).ToList()).ConfigureAwait(false);
        }

        public Task<bool> SetUsbLocationContactAsync(List<string> machineList, string location, string contact)
            => CallAsync(db => db.SetUsbLocationContact(machineList, location, contact, _dataBasePath, _password));

        public Task<bool> SetNotificationProfileIdAsync(Dictionary<string, List<string>> machineInfoList)
            => CallAsync(db => db.SetNotificationProfileId(machineInfoList, _dataBasePath, _password));

        public Task<bool> SetDeviceLogProfileIdAsync(Dictionary<string, List<string>> machineInfoList)
            => CallAsync(db => db.SetDeviceLogProfileId(machineInfoList, _dataBasePath, _password));

        public Task<bool> AddNotificationProfileIdAsync(List<string> machineList, string profileId)
            => CallAsync(db => db.AddNotificationProfileId(machineList, profileId, _dataBasePath, _password));

        public Task<bool> AddDeviceLogProfileIdAsync(List<string> machineList, string profileId)
            => CallAsync(db => db.AddDeviceLogProfileId(machineList, profileId, _dataBasePath, _password));

        public Task<bool> AddDiscoveryAutomationAsync(List<DiscoveryAutomationData> automationList)
            => CallAsync(db => db.AddDiscoveryAutomation(automationList, _dataBasePath, _password));

        public Task<List<DiscoveryAutomationData>> GetDiscoveryAutomationAsync(List<long> automationIdList)
            => CallAsync(db => db.GetDiscoveryAutomation(automationIdList, _dataBasePath, _password));

        public Task RemoveDiscoveryAutomationAsync(List<long> automationIdList)
            => CallAsync(db => db.RemoveDiscoveryAutomation(automationIdList, _dataBasePath, _password));

        public Task<bool> ChangeDiscoveryAutomationActiveAsync(long automationId, bool active)
            => CallAsync(db => db.ChangeDiscoveryAutomationActive(automationId, active, _dataBasePath, _password));

        public Task ClearTaskStatusDataAsync(TS.TaskType type)
            => CallAsync(db => db.ClearTaskStatusData(type, _dataBasePath, _password));

        public Task<TS> GetTaskStatusDataAsync()
            => CallAsync(db => db.GetTaskStatusData(_dataBasePath, _password));

        public Task<OD.PlatformData> GetPlatformDataAsync()
            => CallAsync(db => db.GetPlatformData(_dataBasePath, _password));

        public Task<List<PV.PrintVolumeData>> GetPrintVolumeListAsync(DateTimeOffset startDate, DateTimeOffset endDate)
            => CallAsync(db => db.GetPrintVolumeList(startDate, endDate, _dataBasePath, _password));

        public Task<bool> RemoveNotificationProfileIdAsync(List<string> machineList, List<string> delProfileIdList)
            => CallAsync(db => db.RemoveNotificationProfileIdAsync(machineList, delProfileIdList, _dataBasePath, _password));

        public Task<bool> RemoveDeviceLogProfileIdAsync(List<string> machineList, List<string> delProfileIdList)
            => CallAsync(db => db.RemoveDeviceLogProfileIdAsync(machineList, delProfileIdList, _dataBasePath, _password));

        public Task<bool> SetDeviceMasterSettingsProfileIdAsync(List<string> machineList, string profileId)
            => CallAsync(db => db.SetDeviceMasterSettingsProfileId(machineList, profileId, _dataBasePath, _password));

        public Task<bool> RemoveDeviceMasterSettingsProfileIdAsync(List<string> machineList)
            => CallAsync(db => db.RemoveDeviceMasterSettingsProfileId(machineList, _dataBasePath, _password));

        public Task<bool> SetManageCertificateProfileIdAsync(List<string> machineList, string profileId, string profileName)
            => InvokeAsync<bool>("SetManageCertificateProfileId", machineList, profileId, profileName, _dataBasePath, _password);

        public Task<bool> RemoveManageCertificateProfileIdAsync(List<string> machineList)
            => InvokeAsync<bool>("RemoveManageCertificateProfileId", machineList, _dataBasePath, _password);

        public Task<bool> AddAutoConfigurationProfileAsync(List<AutoConfigurationProfile> profileList)
            => CallAsync(db => db.AddAutoConfigurationProfile(profileList, _dataBasePath, _password));

        public Task<List<AutoConfigurationProfile>> GetAutoConfigurationProfileListAsync(List<string> profileIdList = null)
            => CallAsync(db => db.GetAutoConfigurationProfileList(profileIdList, _dataBasePath, _password));

        public Task<bool> RemoveAutoConfigurationProfileListAsync(List<string> profileIdList)
            => CallAsync(db => db.RemoveAutoConfigurationProfileList(profileIdList, _dataBasePath, _password));

        public Task<List<DeviceMasterSettingsProfile>> GetDeviceMasterSettingsProfileListAsync(List<string> profileIdList = null)
            => CallAsync(db => db.GetDeviceMasterSettingsProfileList(profileIdList, _dataBasePath, _password));

        public Task<List<ManageCertificateProfile>> GetManageCertificateProfileListAsync(List<string> profileIdList = null)
            => InvokeAsync<List<ManageCertificateProfile>>("GetManageCertificateProfileList", profileIdList, _dataBasePath, _password);

        public Task<List<ClientData>> GetClientDataAsync(List<string> ids = null)
            => InvokeAsync<List<ClientData>>("GetClientData", ids, _dataBasePath, _password);

        public Task<bool> UpdateClientDataAsync(List<ClientData> clientList)
            => InvokeAsync("UpdateClientData", clientList, _dataBasePath, _password);

        public Task<bool> RemoveClientDataAsync(List<string> ids)
            => InvokeAsync("RemoveClientData", ids, _dataBasePath, _password);

        /// <summary>
        /// Tuple element names exist only at compile time. The service gets the three values by
        /// position.
        /// </summary>
        public Task<bool> UpdateDbDeviceAzureProfileAsync(List<(string DeviceId, string ConnectFrom, string Profile)> deviceList)
            => InvokeAsync("UpdateDbDeviceAzureProfile", deviceList, _dataBasePath, _password);

        public Task<bool> SetPcRegionLanguage(string region, string language)
            => CallAsync(db => db.SetPcRegionLanguage(region, language, _dataBasePath, _password));

        public Task<CustomerProfileData> GetCustomerProfileDataAsync()
            => InvokeAsync<CustomerProfileData>("GetCustomerProfileData", _dataBasePath, _password);

        public Task<bool> SetCustomerInputData(bool isAccept, IndustryType industry, CompanySize companySize, List<ReasonForUsing> reasons)
            => InvokeAsync("SetCustomerInputData", isAccept, industry, companySize, reasons, _dataBasePath, _password);

        public Task<bool> ResetCustomerRegistryUuid()
            => InvokeAsync("ResetCustomerRegistryUuid", _dataBasePath, _password);

        /// <summary>
        /// Whether the customer registry id kept here matches the server's; null when unknown.
        /// </summary>
        public Task<bool?> CompareCustomerRegistryUuid()
            => InvokeAsync<bool?>("CompareCustomerRegistryUuid", _dataBasePath, _password);

        /// <summary>
        /// Returns the bool of InvokeAsync under a Task type. Failures are only logged.
        /// </summary>
        public Task AddOAuthData(OAuthData oAuthData)
            => InvokeAsync("AddOAuthData", oAuthData, _dataBasePath, _password);

        public Task DeleteOAuthData()
            => InvokeAsync("DeleteOAuthData", _dataBasePath, _password);

        public Task<OAuthData> GetOAuthData()
            => InvokeAsync<OAuthData>("GetOAuthData", _dataBasePath, _password);

        /// <summary>
        /// The device's settings that the service holds for the setting file editor.
        /// </summary>
        public Task<EditorDevInfo> GetFileDataWithEditorAsync()
            => InvokeAsync<EditorDevInfo>("GetFileDataWithEditor");

        /// <summary>
        /// Hands the edited settings back to the service, which applies them to the device.
        /// </summary>
        public Task<bool> SetFileDataWithEditorAsync(EditorDevInfo editorDevInfo)
            => InvokeAsync<bool>("SetFileDataWithEditor", editorDevInfo);

        #endregion
    }
}
