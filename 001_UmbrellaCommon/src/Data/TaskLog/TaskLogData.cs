/*
 * Represents one row of the TaskLog table, pairing each in-memory value marked NotMapped with a
 * Db-tagged text property that converts it to and from its stored string. Timestamps are kept as
 * invariant-culture text, and the device results, client results, auto-configuration result and
 * automation flow are kept as JSON through JsonUtil. Writing a row reads these string getters, and
 * loading a row assigns the string setters, which rebuild the typed fields. The enum at the end
 * gives a named value for one sub-action code stored in ActionTypeSubId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.TaskLog
{
    /// <summary>
    /// ロギングデータ
    /// </summary>
    [Table("TaskLog")]
    public class TaskLogData
    {
        /// <summary>
        /// ロギング自動採番ID
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public long? TaskLogId { get; set; }

        /// <summary>
        /// デバイス操作シナリオ自動採番ID
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public long DeviceActionScenarioId { get; set; }

        /// <summary>True when the task came from the cloud (the service sets it from the scenario's Azure transactions).</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsRemoteTask { get; set; }

        /// <summary>
        /// アプリケーションID
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public DeviceActionScenarioData.ApplicationType ApplicationId { get; set; }

        /// <summary>
        /// 操作種別コード(メイン)
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public DeviceActionScenarioData.ActionType ActionTypeMainId { get; set; }

        /// <summary>
        /// 操作種別コード(サブ)
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int ActionTypeSubId { get; set; }

        /// <summary>
        /// コメント
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CommentText { get; set; } = string.Empty;

        /// <summary>
        /// ロギングタスク種別
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskType TaskType { get; set; }

        /// <summary>
        /// プロファイル名
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileName { get; set; } = string.Empty;

        /// <summary>
        /// プロファイルID
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; } = string.Empty;

        /// <summary>
        /// 割当デバイス数
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int AppliedDeviceNum { get; set; } = -1;

        /// <summary>
        /// 対象デバイス数
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int TargetDeviceNum { get; set; } = -1;

        /// <summary>
        /// ステータス
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public TaskStatus Status { get; set; }

        /// <summary>
        /// ステータス詳細
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public CallbackResult StatusDetail { get; set; }

        /// <summary>
        /// 開始日時
        /// </summary>
        [NotMapped]
        public DateTimeOffset StartedTime { get; set; }

        /// <summary>
        /// 開始日時文字列(DB登録用)
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string StartedTimeString
        {
            // The invariant culture keeps the stored text the same on every machine and matches
            // the culture the setter parses with, so a value written here can be read back. The
            // default format keeps the seconds and the offset but no fraction of a second.
            get => StartedTime.ToString(CultureInfo.InvariantCulture);
            // Null or unparseable text leaves StartedTime at DateTimeOffset.MinValue instead of
            // throwing, so a blank column still loads.
            set => StartedTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var startedTime)
                ? startedTime : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// 終了日時
        /// </summary>
        [NotMapped]
        public DateTimeOffset FinishedTime { get; set; }

        /// <summary>
        /// 終了日時文字列(DB登録用)
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string FinishedTimeString
        {
            // Uses the same invariant-culture format as StartedTimeString, so both time columns
            // are read and written the same way.
            get => FinishedTime.ToString(CultureInfo.InvariantCulture);
            // As with StartedTimeString, failed parsing yields DateTimeOffset.MinValue, so code
            // that reads FinishedTime must treat MinValue as "no time stored".
            set => FinishedTime = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var finishedTime)
                ? finishedTime : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// デバイス処理結果リスト
        /// </summary>
        [NotMapped]
        public List<DeviceResult> DeviceResults = new List<DeviceResult>();

        /// <summary>
        /// デバイス処理結果文字列(DB登録用)
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceResultString
        {
            // Serializes the whole DeviceResults list each time it is read, so edits to the list
            // are picked up at the next save.
            get => JsonUtil.GetStringFromClassList(DeviceResults);
            // The parsed list replaces the field outright, so any reference to the previous list
            // no longer reflects the loaded row.
            set => DeviceResults = JsonUtil.GetClassListFromString<DeviceResult>(value);
        }

        /// <summary>
        /// 自動検出適用自動採番ID
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public long DiscoveryAutomationId { get; set; }

        /// <summary>
        /// 自動検出適用名称
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DiscoveryAutomationName { get; set; } = string.Empty;

        /// <summary>
        /// 自動構成結果
        /// </summary>
        [NotMapped]
        public AutoConfigurationTaskLogResult AutoConfigurationTaskLogResult;

        /// <summary>
        /// 自動構成結果文字列(DB登録用)
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AutoConfigurationTaskLogResultString
        {
            // The field has no initializer and is null until assigned, and the getter passes it to
            // JsonUtil.Serialize as it is.
            get => JsonUtil.Serialize(AutoConfigurationTaskLogResult);
            // Whatever JsonUtil.Deserialize returns is assigned directly, with no fallback object.
            set => AutoConfigurationTaskLogResult = JsonUtil.Deserialize<AutoConfigurationTaskLogResult>(value);
        }

        /// <summary>
        /// In-memory list of per-client results. Its only stored form is ClientResultString.
        /// </summary>
        [NotMapped]
        public List<AzureClientResult> ClientResults = new List<AzureClientResult>();

        /// <summary>
        /// Text column that holds ClientResults as JSON.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientResultString
        {
            // Serialized in the same way as DeviceResultString, using the list helper.
            get => JsonUtil.GetStringFromClassList(ClientResults);
            // Replaces ClientResults with a newly parsed list on every load.
            set => ClientResults = JsonUtil.GetClassListFromString<AzureClientResult>(value);
        }

        /// <summary>
        /// Ordered list of action types for the automation flow. It is stored through
        /// AutomationFlowListString.
        /// </summary>
        [NotMapped]
        public List<DeviceActionScenarioData.ActionType> AutomationFlowList = new List<DeviceActionScenarioData.ActionType>();

        /// <summary>
        /// Text column that holds AutomationFlowList as a JSON array of enum values.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AutomationFlowListString
        {
            // Uses the general Serialize call rather than the list helper used for the result
            // lists.
            get => JsonUtil.Serialize(AutomationFlowList);
            // When Deserialize returns null, an empty list is assigned, so AutomationFlowList is
            // never null after a load through this setter.
            set => AutomationFlowList = JsonUtil.Deserialize<List<DeviceActionScenarioData.ActionType>>(value) ?? new List<DeviceActionScenarioData.ActionType>();
        }

        /// <summary>
        /// The device counters from here down have no initializer and start at 0, unlike
        /// AppliedDeviceNum and TargetDeviceNum, which start at -1.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int CompletedDevNum { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int ErrorDevNum { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int IgnoredDevNum { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int NotDiscoveredDevNum { get; set; }

        /// <summary>
        /// Plain integer column, set by callers and never derived from DeviceResults inside this
        /// class.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int ModifiedDeviceNum { get; set; }
    }

    /// <summary>The sub id (ActionTypeSubId) of a device-log task that sends the test e-mail (DeviceLogTestAsync).</summary>
    public enum DeviceLogTaskType
    {
        /// <summary>
        /// Takes its value from LogTest, so comparing ActionTypeSubId with this member finds test
        /// e-mail entries, and a change to LogTest carries over here.
        /// </summary>
        TestEmail = DeviceActionScenarioData.ActionTypeSubLogManagement.LogTest,
    }
}
