/*
 * Stores and maintains TaskLogData rows. It looks rows up by id, reads them whole or without some
 * columns, inserts and updates them, deletes them by id, profile or age, and runs a migration pass
 * that recomputes summary counts. The constructor picks the database file, makes sure the table
 * exists and caches its name for the SQL text that most methods build and send through DbManager.
 * Per-id selects and updates open a connection directly and hold the shared static semaphore while
 * they run. Several deletions first read every row with GetTaskLog(null), filter them in memory
 * and pass the ids that remain to RemoveTaskLog.
 */
using DeclarativeSql.Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.TaskLogManager
{
    public class TaskLogManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;

        /// <summary>
        /// A null or empty path uses AppInfo.DbFileName, and CreateTable runs before any statement
        /// uses the table.
        /// </summary>
        public TaskLogManager(string dataSourcePath = null, string password = null)
        {
            string dataSource = AppInfo.DbFileName;

            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dataSource = dataSourcePath;
            }

            _db = new DbManager.DbManager(dataSource, password);
            _db.CreateTable<TaskLogData>();

            _tableName = DbAttribute.GetTableName<TaskLogData>();
        }

        ~TaskLogManager()
        {
            // Finalizer needs for Db properly released
            Dispose(false);
        }

        /// <summary>
        /// A destructor that is called by user
        /// </summary>
        public void Dispose()
        {
            // Dispose = Explicit release. Call before instance is freed by garbage collector.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // if argument is True, explicit release, so disposable object is released explicitly
            // if argument is False, call from finalizer
            if (disposing)
            {
                _db?.Dispose();
            }
        }

        /// <summary>
        /// A null list returns all rows. Otherwise one select runs per id and every match is
        /// appended in input order, so missing ids add nothing and repeated ids repeat their rows.
        /// </summary>
        public List<TaskLogData> GetTaskLog(List<long> logIdList = null)
        {
            if (logIdList != null)
            {
                try
                {
                    // The semaphore is held across all per-id selects and released in finally,
                    // even when a select throws.
                    DbManager.DbManager.DbSemaphoreWait();
                    using IDbConnection connection = _db.GetOpenConnection();
                    List<TaskLogData> logList = new();
                    foreach (long logId in logIdList)
                    {
                        List<TaskLogData> log = connection.Select<TaskLogData>(x => x.TaskLogId == logId).ToList();
                        logList.AddRange(log);
                    }
                    return logList;
                }
                finally
                {
                    DbManager.DbManager.DbSemaphoreRelease();
                }
            }
            else
            {
                return _db.GetAll<TaskLogData>().ToList();
            }
        }

        /// <summary>
        /// Leaves out the two result-string columns and reads the rest of each row.
        /// </summary>
        public List<TaskLogData> GetTaskLogWithoutDetail(List<long> logIdList)
        {
            List<string> excludeName = new()
            {
                nameof(TaskLogData.DeviceResultString),
                nameof(TaskLogData.AutoConfigurationTaskLogResultString),
            };
            return GetTaskLog(logIdList, excludeName);
        }

        public List<TaskLogData> GetTaskLog(List<long> logIdList, List<string> excludeName)
        {
            // Every TaskLogData property except the excluded names becomes a quoted column name,
            // so excluded properties are never read from the table.
            List<PropertyInfo> propeties = typeof(TaskLogData).GetProperties().Where(x => !excludeName.Contains(x.Name)).ToList();
            string dbData = string.Join(", ", propeties.Select(x => $"\"{x.Name}\""));
            List<TaskLogData> logList = new();
            if (logIdList != null)
            {
                // An empty list returns at once without running a query.
                if (logIdList.Count == 0)
                {
                    return logList;
                }
                StringBuilder list = new("(");
                foreach (long logId in logIdList)
                {
                    list.Append($"'{logId}',");
                }
                // Drops the trailing comma, so ids [3, 7] give ('3','7').
                list.Length--;
                list.Append(')');
                var command = $"select {dbData} from {_tableName} where TaskLogId in {list}";
                logList.AddRange(_db.ExecuteQuery<TaskLogData>(command));
            }
            else
            {
                // A null list selects the chosen columns from every row.
                var command = $"select {dbData} from {_tableName}";
                logList.AddRange(_db.ExecuteQuery<TaskLogData>(command));
            }
            return logList;
        }

        public int AddTaskLog(TaskLogData data)
        {
            List<TaskLogData> dataList = new() { data };
            return AddTaskLog(dataList);
        }

        public int AddTaskLog(IEnumerable<TaskLogData> dataList)
        {
            // Returns whatever count DbManager.Insert reports for the batch.
            return _db.Insert(dataList);
        }

        public void RemoveTaskLog(long logId)
        {
            List<long> logIdList = new() { logId };
            RemoveTaskLog(logIdList);
        }

        public void RemoveTaskLog(List<long> logIdList)
        {
            List<string> commandList = new();
            // A null list deletes every row, but an empty list builds no statement and deletes
            // nothing. The filtered removals below rely on this when no row matches.
            if (logIdList != null)
            {
                foreach (long logId in logIdList)
                {
                    var command = "delete from " + _tableName + " where TaskLogId = " + logId;
                    commandList.Add(command);
                }
            }
            else
            {
                _db.DeleteAll<TaskLogData>();
                return;
            }
            _db.Execute(commandList);
        }

        public void RemoveTaskLog(DeviceActionScenarioData.ActionType actionType, string profileName)
        {
            // The rows are filtered in memory, and rows with a null TaskLogId are skipped because
            // they cannot be deleted by id.
            List<long> logIdList = GetTaskLog(null).Where(x => x.ActionTypeMainId == actionType
                                                             && x.ProfileName == profileName
                                                             && x.TaskLogId != null).Select(x => x.TaskLogId.Value).ToList();
            RemoveTaskLog(logIdList);
        }

        public void RemoveTaskLog(DeviceActionScenarioData.ActionType actionType, List<string> profileIdList)
        {
            // A null or empty list returns without building the in-list.
            if (profileIdList == null || profileIdList.Count == 0)
            {
                return;
            }
            StringBuilder profileIds = new("(");
            foreach (var profile in profileIdList)
            {
                // Single quotes are doubled for SQL string literals and a null entry becomes ''.
                // So ["a", "b'c"] turns into ('a','b''c') once the trailing comma is removed
                // below.
                profileIds.Append("'" + profile?.Replace("'", "''") + "',");
            }
            profileIds.Length--;
            profileIds.Append(')');
            // The enum is cast to its integer value for the comparison with ActionTypeMainId.
            var command = $"delete from {_tableName} where ActionTypeMainId = {(int)actionType} and ProfileId in {profileIds}";
            List<string> commandList = new() { command };
            _db.Execute(commandList);
        }

        public void RemoveAutoConfigTaskLogExceptForLatestOne()
        {
            List<string> commandList = new();
            DeviceActionScenarioData.ActionType autoConfig = DeviceActionScenarioData.ActionType.AutoConfiguration;
            // Among AutoConfiguration rows, only the highest TaskLogId for each ProfileName is
            // kept and the rest are deleted. For a profile with ids 4 and 9, id 4 is deleted. Rows
            // of other action types are untouched.
            var command = $"delete from {_tableName} where ActiontypeMainId = {(int)autoConfig} and TaskLogId not in" +
                          $"(select max(TaskLogId) from {_tableName} where ActiontypeMainId = {(int)autoConfig} group by ProfileName)";
            commandList.Add(command);
            _db.Execute(commandList);
        }

        /// <summary>
        /// Reads every row and recomputes its summary fields from its stored detail results,
        /// choosing the rules by ActionTypeMainId. All rows are then written back as one batch of
        /// update statements keyed by TaskLogId.
        /// </summary>
        public void MigrateSomeDetailToTaskLogData()
        {
            List<TaskLogData> taskLogList = GetTaskLog(null);
            List<string> commandList = new();
            PropertyInfo[] propety = typeof(TaskLogData).GetProperties();
            foreach (var taskLog in taskLogList)
            {
                switch (taskLog.ActionTypeMainId)
                {
                    case DeviceActionScenarioData.ActionType.AutoConfiguration:
                        List<AutoConfigurationDeviceResult> details = new();
                        // Flattens the device lists (Item2) of all filter-and-match entries. With
                        // entries (f1, [d1, d2]) and (f2, []), details holds 2 devices, and
                        // NotDiscoveredDevNum below becomes 1 because it counts entries whose
                        // device list is empty.
                        taskLog.AutoConfigurationTaskLogResult.AutoConfigurationFilterAndMatchDeviceResults.ForEach(x => details.AddRange(x.Item2));
                        taskLog.CompletedDevNum = details.Count(r => AutoConfigurationUtil.IsComplete(r.Result));
                        taskLog.IgnoredDevNum = details.Count(r => r.Ignored);
                        taskLog.ErrorDevNum = details.Count(r => AutoConfigurationUtil.IsError(r.Result));
                        taskLog.NotDiscoveredDevNum = taskLog.AutoConfigurationTaskLogResult.AutoConfigurationFilterAndMatchDeviceResults.Count(r => r.Item2.Count == 0);
                        // The flow list is rebuilt from scratch, so it holds only the action types
                        // of scenarios that are currently active, in scenario order.
                        taskLog.AutomationFlowList = new List<DeviceActionScenarioData.ActionType>();
                        taskLog.AutoConfigurationTaskLogResult.DeviceActionScenarioDataList.ForEach(x =>
                        {
                            if (x.Active)
                            {
                                taskLog.AutomationFlowList.Add(x.ActionTypeMainId);
                            }
                        });
                        // A Completed task with no device results at all is changed to Attention.
                        if (!details.Any() && taskLog.Status == TaskStatus.Completed)
                            taskLog.Status = TaskStatus.Attention;
                        break;

                    case DeviceActionScenarioData.ActionType.ContinuousDiscovery:
                        taskLog.ModifiedDeviceNum = taskLog.DeviceResults.Count(result => result.Result == CallbackResult.RecoveryModified);
                        break;

                    default:
                        // With no device results, the counts already stored are kept instead of
                        // being set to zero.
                        if (taskLog.DeviceResults.Any())
                        {
                            taskLog.CompletedDevNum = taskLog.DeviceResults.Count(x => AutoConfigurationUtil.IsComplete(x.Result));
                            taskLog.ErrorDevNum = taskLog.DeviceResults.Count(x => AutoConfigurationUtil.IsError(x.Result));
                        }
                        break;
                }

                // The SET clause is built from the full property list and the recomputed object.
                var command = $"update {_tableName} set " +
                        DbAttribute.MakeInsertDataFromAttributeUpdate(propety, taskLog) + " " +
                        $"where TaskLogId = '{taskLog.TaskLogId}' ;";
                commandList.Add(command);
            }
            _db.Execute(commandList);
        }

        public int UpdateTaskLog(TaskLogData data)
        {
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using IDbConnection connection = _db.GetOpenConnection();
                // Updates the row whose TaskLogId equals data.TaskLogId and returns the count that
                // Update reports, while holding the shared semaphore.
                return connection.Update(data, x => x.TaskLogId == data.TaskLogId);
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        public void MaintenanceTaskLog(ConfigurationSectionDbMaintenance configDbMaintenance)
        {
            // Period mode deletes by age, and any other mode keeps a fixed number of the highest
            // TaskLogIds.
            if (configDbMaintenance.Mode == MethodFilter.Period)
            {
                // The cutoff is now minus TaskLogPeriodMonths months, so with 6, logs that started
                // more than six months before now are removed.
                DateTimeOffset period = DateTimeOffset.Now.AddMonths(configDbMaintenance.TaskLogPeriodMonths * -1);
                try
                {
                    List<long> validList = GetTaskLog(null).Where(x => x.StartedTime < period && x.TaskLogId != null).Select(x => x.TaskLogId.Value).ToList();
                    RemoveTaskLog(validList);
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.DataBase, e.Message);
                    Logger.Debug(LogCategory.DataBase, "Delete all but the latest 20 Task logs because Task log deletion failed.");
                    // If the age-based removal throws, the error is logged and the table is cut
                    // down to the 20 rows with the highest TaskLogId.
                    var command = "delete from " + _tableName + " where TaskLogId not in (select TaskLogId from " + _tableName + " order by TaskLogId desc limit 20)";
                    List<string> commandList = new() { command };
                    _db.Execute(commandList);
                }
            }
            else
            {
                // Keeps the TaskLogMaxNumber rows with the highest TaskLogId. With 100 and ids 1
                // to 150, ids 1 to 50 are deleted.
                var command = $"delete from {_tableName} where TaskLogId not in (select TaskLogId from {_tableName} order by TaskLogId desc limit {configDbMaintenance.TaskLogMaxNumber})";
                List<string> commandList = new() { command };
                _db.Execute(commandList);
            }
        }
    }
}
