namespace Umbrella.Common.ApplicationCommunication.NamedPipe
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Umbrella.Common.Data.AutoProvisioning;
    using Umbrella.Common.Data.DeviceActionScenario;
    using Umbrella.Common.Data.DiscoveryAutomation;
    using DD = Umbrella.Common.Data.Device;
    using OD = Umbrella.Common.Data.PlatformData;
    using PV = Umbrella.Common.Data.PrintVolume;
    using TL = Umbrella.Common.Data.TaskLog;
    using TS = Umbrella.Common.Data.TaskStatus.TaskStatusData;

    /// <summary>
    /// Interface for JSON-RPC access to database.
    /// </summary>
    public interface IJsonRpcDbAccess
    {
        /// <summary>
        /// Adding Scenario to DB.
        /// </summary>
        /// <param name="list">Scenario <see cref="DeviceActionScenarioData"/> List</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>ScenarioID List</returns>
        Task<int> AddScenario(List<DeviceActionScenarioData> list, string dataSourcePath, string password = null);

        /// <summary>
        /// Update a scenario.
        /// </summary>
        /// <param name="scenario">Scenario</param>
        /// <param name="dataSourcePath">Data source path.</param>
        /// <param name="password">Optional password</param>
        /// <returns>Result. 0=Success</returns>
        Task<int> UpdateScenario(DeviceActionScenarioData scenario, string dataSourcePath, string password = null);

        /// <summary>
        /// Gets the device action scenario.
        /// </summary>
        /// <param name="scenarioId">Scenario ID</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>Scenario <see cref="DeviceActionScenarioData"/> List</returns>
        Task<List<DeviceActionScenarioData>> GetDeviceActionScenario(int scenarioId, string dataSourcePath, string password = null);

        /// <summary>
        /// デバイスアクションシナリオ削除
        /// </summary>
        /// <param name="scenarioIdList">シナリオIDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>タスク</returns>
        Task RemoveDeviceActionScenario(List<int> scenarioIdList, string dataSourcePath, string password = null);

        /// <summary>
        /// Acquire a device.
        /// </summary>
        /// <param name="deviceIds">List of device ID</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>Device <see cref="DD.DeviceData"/> List</returns>
        Task<List<DD.DeviceData>> GetDevice(List<string> deviceIds, string dataSourcePath, string password = null);

        /// <summary>
        /// 機器削除
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>タスク</returns>
        Task RemoveDevice(List<string> machineList, string dataSourcePath, string password = null);

        /// <summary>
        /// USBロケーションと連絡先を設定
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="location">ロケーション</param>
        /// <param name="contact">連絡先</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<bool> SetUsbLocationContact(List<string> machineList, string location, string contact, string dataSourcePath = null, string password = null);

        /// <summary>
        /// 通知プロファイルIDを設定
        /// </summary>
        /// <param name="machineInfoList">マシンリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<bool> SetNotificationProfileId(Dictionary<string, List<string>> machineInfoList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// remove device log profile id.
        /// </summary>
        /// <param name="machineList">List of machine</param>
        /// <param name="delProfileIdList">List of ProfileID</param>
        /// <param name="dataSourcePath">data source path</param>
        /// <param name="password">database password</param>
        /// <returns>Task</returns>
        Task<bool> RemoveDeviceLogProfileIdAsync(List<string> machineList, List<string> delProfileIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// remove notification profile id.
        /// </summary>
        /// <param name="machineList">List of machine</param>
        /// <param name="delProfileIdList">List of ProfileID</param>
        /// <param name="dataSourcePath">data source path</param>
        /// <param name="password">database password</param>
        /// <returns>Task</returns>
        Task<bool> RemoveNotificationProfileIdAsync(List<string> machineList, List<string> delProfileIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// デバイスログプロファイルIDを設定
        /// </summary>
        /// <param name="machineInfoList">マシンリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<bool> SetDeviceLogProfileId(Dictionary<string, List<string>> machineInfoList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Add notification profile
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="profileId">profileID</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<bool> AddNotificationProfileId(List<string> machineList, string profileId, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Add device log profile id.
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="profileId">profileID</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<bool> AddDeviceLogProfileId(List<string> machineList, string profileId, string dataSourcePath = null, string password = null);

        /// <summary>
        /// デバイスマスター設定プロファイルIDを設定
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="profileId">profileID</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<bool> SetDeviceMasterSettingsProfileId(List<string> machineList, string profileId, string dataSourcePath = null, string password = null);

        /// <summary>
        /// デバイスマスター設定プロファイルIDを削除
        /// </summary>
        /// <param name="machineList">Machine List</param>
        /// <param name="dataSourcePath">db path</param>
        /// <param name="password">database password</param>
        /// <returns>result</returns>
        Task<bool> RemoveDeviceMasterSettingsProfileId(List<string> machineList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Get Task log.
        /// </summary>
        /// <param name="logIdList">ログIDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>Task log</returns>
        Task<List<TL.TaskLogData>> GetTaskLog(List<long> logIdList, string dataSourcePath, string password = null);

        /// <summary>
        /// タスクログを削除する
        /// </summary>
        /// <param name="logIdList">ログIDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>タスク</returns>
        Task RemoveTaskLog(List<long> logIdList, string dataSourcePath, string password = null);

        /// <summary>
        /// 自動探索を追加する
        /// </summary>
        /// <param name="automationList">自動化リスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">password</param>
        /// <returns>isSuccess</returns>
        Task<bool> AddDiscoveryAutomation(List<DiscoveryAutomationData> automationList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Get Discovery automation.
        /// </summary>
        /// <param name="automationIdList">自動化IDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>自動化リスト</returns>
        Task<List<DiscoveryAutomationData>> GetDiscoveryAutomation(List<long> automationIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// 自動探索削除
        /// </summary>
        /// <param name="automationIdList">自動化IDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>タスク</returns>
        Task RemoveDiscoveryAutomation(List<long> automationIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Change active state of DiscoveryAutomation.
        /// </summary>
        /// <param name="automationId">Discovery automation ID</param>
        /// <param name="active">Activation status</param>
        /// <param name="dataSourcePath">Data source path</param>
        /// <param name="password">Database password</param>
        /// <returns>result</returns>
        Task<bool> ChangeDiscoveryAutomationActive(long automationId, bool active, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Gets the platform data.
        /// </summary>
        /// <param name="dataSourcePath">Data source path</param>
        /// <param name="password">database password</param>
        /// <returns>Platform data</returns>
        Task<OD.PlatformData> GetPlatformData(string dataSourcePath = null, string password = null);

        /// <summary>
        /// Gets the print volume list.
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="dataSourcePath">data source path</param>
        /// <param name="password">database password</param>
        /// <returns>Print volume data</returns>
        Task<List<PV.PrintVolumeData>> GetPrintVolumeList(System.DateTimeOffset startDate, System.DateTimeOffset endDate, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Set region and language of the PC.
        /// </summary>
        /// <param name="region">Region to set</param>
        /// <param name="language">Language to set</param>
        /// <param name="dataSourcePath">Data source path</param>
        /// <param name="password">Database password</param>
        /// <returns>Task</returns>
        Task SetPcRegionLanguage(string region, string language, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Clear task status data.
        /// </summary>
        /// <param name="type">Identity type of task</param>
        /// <param name="dataSourcePath">Data source path</param>
        /// <param name="password">Database password</param>
        /// <returns>Task</returns>
        Task ClearTaskStatusData(TS.TaskType type, string dataSourcePath = null, string password = null);

        /// <summary>
        /// Get task status data.
        /// </summary>
        /// <param name="dataSourcePath">Data source path</param>
        /// <param name="password">Database password</param>
        /// <returns>Task status data</returns>
        Task<TS> GetTaskStatusData(string dataSourcePath = null, string password = null);

        /// <summary>
        /// ユーザーデータ保存場所取得
        /// </summary>
        /// <returns>ユーザーデータ保存場所</returns>
        Task<string> GetSettingDataPath();

        /// <summary>
        /// オートプロビジョニングプロファイル登録
        /// </summary>
        /// <param name="autoConfigurationProfileList">機器設定プロファイル</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task AddAutoConfigurationProfile(List<AutoConfigurationProfile> autoConfigurationProfileList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// オートプロビジョニングプロファイル削除
        /// </summary>
        /// <param name="profileIdList">プロファイルIDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task RemoveAutoConfigurationProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// オートプロビジョニングプロファイル取得
        /// </summary>
        /// <param name="profileIdList">プロファイルIDリスト</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task<List<AutoConfigurationProfile>> GetAutoConfigurationProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// デバイスマスター設定プロファイル登録
        /// </summary>
        /// <param name="deviceMasterSettingsProfileList">デバイスマスター設定プロファイル</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task AddDeviceMasterSettingsProfile(List<DeviceMasterSettingsProfile> deviceMasterSettingsProfileList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// デバイスマスター設定プロファイル取得
        /// </summary>
        /// <param name="profileIdList">ProfileIdList</param>
        /// <param name="dataSourcePath">Data source path</param>
        /// <param name="password">Database password</param>
        /// <returns>デバイスマスター設定プロファイルリスト</returns>
        Task<List<DeviceMasterSettingsProfile>> GetDeviceMasterSettingsProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null);

        /// <summary>
        /// デバイスマスター設定プロファイル削除
        /// </summary>
        /// <param name="profileIdList">ProfileIdList</param>
        /// <param name="dataSourcePath">dbパス</param>
        /// <param name="password">dataSourcePathのパスワード</param>
        /// <returns>result</returns>
        Task RemoveDeviceMasterSettingsProfileList(List<string> profileIdList, string dataSourcePath = null, string password = null);
    }
}
