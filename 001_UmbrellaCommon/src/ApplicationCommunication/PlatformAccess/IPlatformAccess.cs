namespace Umbrella.Common.ApplicationCommunication.PlatformAccess
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Umbrella.Common.ApplicationCommunication.Command;
    using Umbrella.Common.Data.DeviceActionScenario;
    using Umbrella.Common.Data.DiscoveryAutomation;
    using DD = Umbrella.Common.Data.Device;
    using OD = Umbrella.Common.Data.PlatformData;
    using PV = Umbrella.Common.Data.PrintVolume;
    using TL = Umbrella.Common.Data.TaskLog;
    using TS = Umbrella.Common.Data.TaskStatus.TaskStatusData;

    /// <summary>
    /// プラットフォームアクセスのインターフェース。
    /// </summary>
    public interface IPlatformAccess
    {
        /// <summary>
        /// Asynchronous callback for command execution.
        /// </summary>
        Func<UmbrellaCommand, Task> CallbackActionCommand { get; set; }

        /// <summary>
        /// Adding Scenario to DB.
        /// </summary>
        /// <param name="list">Scenario <see cref="DeviceActionScenarioData"/> List</param>
        /// <returns>ScenarioID List</returns>
        Task<int> AddScenarioAsync(List<DeviceActionScenarioData> list);

        /// <summary>
        /// シナリオを更新します。
        /// </summary>
        /// <param name="scenario">シナリオ</param>
        /// <returns>成功した場合 0、失敗した場合 1</returns>
        Task<int> UpdateScenarioAsync(DeviceActionScenarioData scenario);

        /// <summary>
        /// Connect to platform server.
        /// </summary>
        /// <param name="dataBasePath">Database path</param>
        /// <param name="password">Database password</param>
        /// <returns>successfully</returns>
        bool Connect(string dataBasePath, string password = null);

        /// <summary>
        /// 機器を探索する
        /// </summary>
        /// <returns>タスク</returns>
        Task<int> DiscoverAsync();

        /// <summary>
        /// Disposeする
        /// </summary>
        void Dispose();

        /// <summary>
        /// Gets the device action scenario.
        /// </summary>
        /// <param name="scenarioId">Scenario ID</param>
        /// <returns>Scenario <see cref="DeviceActionScenarioData"/> List</returns>
        Task<List<DeviceActionScenarioData>> GetDeviceActionScenarioAsync(int scenarioId);

        /// <summary>
        /// Gets the device asynchronous.
        /// </summary>
        /// <param name="deviceIds">List of device ID</param>
        /// <returns>Device <see cref="DD.DeviceData"/> List</returns>
        Task<List<DD.DeviceData>> GetDeviceAsync(List<string> deviceIds);

        /// <summary>
        /// ユーザーデータ保存場所を取得する
        /// </summary>
        /// <returns>ユーザーデータ保存場所</returns>
        Task<string> GetSettingDataPathAsync();

        /// <summary>
        /// getTaskLogAsync
        /// </summary>
        /// <param name="logIdList">List of log ID</param>
        /// <returns>Task</returns>
        Task<List<TL.TaskLogData>> GetTaskLogAsync(List<long> logIdList);

        /// <summary>
        /// RemoveDeviceActionScenarioAsync
        /// </summary>
        /// <param name="scenarioIdList">List of scenario ID</param>
        /// <returns>タスク</returns>
        Task RemoveDeviceActionScenarioAsync(List<int> scenarioIdList);

        /// <summary>
        /// Remove device asynchronous.
        /// </summary>
        /// <param name="machineList">List of machine</param>
        /// <returns>Task</returns>
        Task RemoveDeviceAsync(List<string> machineList);

        /// <summary>
        /// RemoveTaskLogAsync
        /// </summary>
        /// <param name="logIdList">List of log ID</param>
        /// <returns>Task</returns>
        Task RemoveTaskLogAsync(List<long> logIdList);

        /// <summary>
        /// Send file via platform
        /// </summary>
        /// <param name="deviceId">List of device ID to send</param>
        /// <param name="password">device password</param>
        /// <param name="filePath">path of send file</param>
        /// <returns>Task</returns>
        Task<int> SendFileAsync(List<string> deviceId, string password, string filePath);

        /// <summary>
        /// Activate light solution.
        /// </summary>
        /// <param name="deviceId">ライトソリューションを有効化するデバイスのID</param>
        /// <param name="password">デバイスのパスワード</param>
        /// <param name="licenseFile">ライセンスファイルのパス</param>
        /// <param name="outputPath">ライセンスを出力するフォルダ</param>
        /// <returns>成功した場合は 0</returns>
        Task<int> ActivateLightSolutionAsync(List<string> deviceId, string password, string licenseFile, string outputPath);

        /// <summary>
        /// ライトソリューションを有効化します
        /// </summary>
        /// <param name="deviceId">ライトソリューションを有効化するデバイスのID</param>
        /// <param name="password">デバイスのパスワード</param>
        /// <param name="licenseCode">ライセンス コード</param>
        /// <param name="outputPath">ライセンスを出力するフォルダ</param>
        /// <returns>成功した場合は 0</returns>
        Task<int> ActivateLightSolutionAsync(List<string> deviceId, string password, List<string> licenseCode, string outputPath);

        /// <summary>
        /// ライトソリューションを復旧
        /// </summary>
        /// <param name="deviceId">List of device ID to recover</param>
        /// <returns>成功した場合は 0</returns>
        Task<int> RecoveryLightSolutionAsync(List<string> deviceId);

        /// <summary>
        /// USBロケーションと連絡先を設定
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="location">ロケーション</param>
        /// <param name="contact">連絡先</param>
        /// <returns>result</returns>
        Task<bool> SetUsbLocationContactAsync(List<string> machineList, string location, string contact);

        /// <summary>
        /// 通知プロファイルIDを設定
        /// </summary>
        /// <param name="machineInfoList">マシンリスト</param>
        /// <returns>成功した場合は true</returns>
        Task<bool> SetNotificationProfileIdAsync(Dictionary<string, List<string>> machineInfoList);

        /// <summary>
        /// デバイスログプロファイルIDを設定
        /// </summary>
        /// <param name="machineInfoList">マシンリスト</param>
        /// <returns>成功した場合は true</returns>
        Task<bool> SetDeviceLogProfileIdAsync(Dictionary<string, List<string>> machineInfoList);

        /// <summary>
        /// 通知プロファイルIDを追加
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="profileId">profileID</param>
        /// <returns>成功した場合は true</returns>
        Task<bool> AddNotificationProfileIdAsync(List<string> machineList, string profileId);

        /// <summary>
        /// デバイスログプロファイルIDを追加
        /// </summary>
        /// <param name="machineList">マシンリスト</param>
        /// <param name="profileId">profileID</param>
        /// <returns>成功した場合は true</returns>
        Task<bool> AddDeviceLogProfileIdAsync(List<string> machineList, string profileId);

        /// <summary>
        /// 自動探索を追加する
        /// </summary>
        /// <param name="automationList">自動化リスト</param>
        /// <returns>成功した場合は true</returns>
        Task<bool> AddDiscoveryAutomationAsync(List<DiscoveryAutomationData> automationList);

        /// <summary>
        /// 自動探索を取得する
        /// </summary>
        /// <param name="automationIdList">自動化IDリスト</param>
        /// <returns>自動化リスト</returns>
        Task<List<DiscoveryAutomationData>> GetDiscoveryAutomationAsync(List<long> automationIdList);

        /// <summary>
        /// 自動探索を削除する
        /// </summary>
        /// <param name="automationIdList">自動化IDリスト</param>
        /// <returns>タスク</returns>
        Task RemoveDiscoveryAutomationAsync(List<long> automationIdList);

        /// <summary>
        /// 自動探索有効無効化
        /// </summary>
        /// <param name="automationId">自動探索ID</param>
        /// <param name="active">active</param>
        /// <returns>成功した場合は true</returns>
        Task<bool> ChangeDiscoveryAutomationActiveAsync(long automationId, bool active);

        /// <summary>
        /// 操作状態を空にする
        /// </summary>
        /// <param name="type">Identity type of task</param>
        /// <returns>タスク</returns>
        Task ClearTaskStatusDataAsync(TS.TaskType type);

        /// <summary>
        /// 操作状態を取得する.
        /// </summary>
        /// <returns>操作状態</returns>
        Task<TS> GetTaskStatusDataAsync();

        /// <summary>
        /// プラットフォームデータを取得する
        /// </summary>
        /// <returns>platform data</returns>
        Task<OD.PlatformData> GetPlatformDataAsync();

        /// <summary>
        /// 印刷量リストを取得する
        /// </summary>
        /// <param name="startDate">開始日</param>
        /// <param name="endDate">終了日</param>
        /// <returns>印刷量データ</returns>
        Task<List<PV.PrintVolumeData>> GetPrintVolumeListAsync(DateTimeOffset startDate, DateTimeOffset endDate);
    }
}
