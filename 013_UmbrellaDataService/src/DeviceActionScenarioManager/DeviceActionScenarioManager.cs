/*
 * Stores and reads device action scenarios in one table of the SQLite file through DbManager. The
 * constructor uses the default database file unless a path is given, makes sure the table and its
 * columns exist, and caches the table name for the hand-written deletes. Inserts, full reads and
 * deletes go through DbManager methods, which take the semaphore themselves. Filtered reads and
 * updates take the semaphore through DbSemaphoreWait and DbSemaphoreRelease around their own
 * connection, and have no catch, so their errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.DeviceActionScenarioManager
{
    public class DeviceActionScenarioManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;
        /// <summary>
        /// Sentinel id meaning every scenario; it is the default argument of the id-based
        /// GetDeviceActionScenario.
        /// </summary>
        public const int DeviceActionScenarioAllGet = -1;
        public DeviceActionScenarioManager(string dataSourcePath = null, string password = null)
        {
            var dataSource = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dataSource = dataSourcePath;
            }
            _db = new DbManager.DbManager(dataSource, password);
            _db.CreateTable<DeviceActionScenarioData>();
            _tableName = DbAttribute.GetTableName<DeviceActionScenarioData>();
        }
        ~DeviceActionScenarioManager()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _db?.Dispose();
            }
        }
        public List<DeviceActionScenarioData> GetDeviceActionScenario(long scenarioId = DeviceActionScenarioAllGet)
        {
            // The -1 case returns through GetAll before the semaphore is taken here, since GetAll
            // takes it itself and would block otherwise.
            if (scenarioId == DeviceActionScenarioAllGet)
                return _db.GetAll<DeviceActionScenarioData>().ToList();

            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var db = _db.GetOpenConnection())
                {
                    // DeclarativeSql turns the lambda into a WHERE clause, and ToList reads every
                    // row before the connection is disposed.
                    return db
                        .Select<DeviceActionScenarioData>(x => x.DeviceActionScenarioId == scenarioId)
                        .ToList();
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }
        public List<DeviceActionScenarioData> GetDeviceActionScenario(DeviceActionScenarioData.ActionType type)
        {
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var db = _db.GetOpenConnection())
                {
                    return db
                        .Select<DeviceActionScenarioData>(x => (int)x.ActionTypeMainId == (int)type)
                        .ToList();
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }
        public int AddDeviceActionScenario(DeviceActionScenarioData scenario)
        {
            // A single scenario still goes through the list overload, so it is bulk-inserted in a
            // transaction and returns the inserted count, or 0 on failure.
            var list = new List<DeviceActionScenarioData>() { scenario };
            return AddDeviceActionScenario(list);
        }
        public int AddDeviceActionScenario(IEnumerable<DeviceActionScenarioData> scenarioList)
        {
            return _db.Insert(scenarioList);
        }
        /// <summary>
        /// A null list deletes every row, while an empty list builds no statements and deletes
        /// nothing. Otherwise each id becomes its own DELETE, all run in one transaction; for
        /// example, ids 3 and 7 give two statements.
        /// </summary>
        public void RemoveDeviceActionScenario(List<long> scenarioIdList)
        {
            var sqlList = new List<string>();

            if (scenarioIdList != null)
            {
                foreach (var scenarioId in scenarioIdList)
                {
                    var strSql = "delete from " + _tableName + " where DeviceActionScenarioId = " + scenarioId;
                    sqlList.Add(strSql);
                }
            }
            else
            {
                _db.DeleteAll<DeviceActionScenarioData>();
                return;
            }

            _db.Execute(sqlList);
        }

        public void RemoveDeviceActionScenario(DeviceActionScenarioData.ActionType type)
        {
            var sqlList = new List<string>();

            // The enum is written as its integer, so a type with value 2 gives "where
            // ActionTypeMainId = 2".
            var strSql = "delete from " + _tableName + " where ActionTypeMainId = " + (int)type;
            sqlList.Add(strSql);

            _db.Execute(sqlList);
        }

        public void RemoveDeviceActionScenario(long scenarioId)
        {
            var scenarioIdList = new List<long>() { scenarioId };
            RemoveDeviceActionScenario(scenarioIdList);
        }

        /// <summary>
        /// Matches on DeviceActionScenarioId and returns the updated row count, which is 0 when no
        /// row has that id.
        /// </summary>
        public int UpdateDeviceActionScenario(DeviceActionScenarioData scenarioData)
        {
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var db = _db.GetOpenConnection())
                {
                    return db
                        .Update(scenarioData, x => x.DeviceActionScenarioId == scenarioData.DeviceActionScenarioId);
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        /// <summary>
        /// Returns -1 at the first failing check (the action parameter, then each schedule
        /// parameter serialized to JSON, then the result) and returns 0 when all pass.
        /// </summary>
        public int Validate(DeviceActionScenarioData scenarioData)
        {
            if (!ActionParameter.Validate(scenarioData.ActionParameter))
            {
                return -1;
            }

            foreach (var scheduleParameter in scenarioData.ScheduleParameterList)
            {
                if (!ScheduleParameter.Validate(JsonUtil.Serialize(scheduleParameter)))
                {
                    return -1;
                }
            }

            if (!ResultParameter.Validate(scenarioData.Result))
            {
                return -1;
            }

            return 0;
        }
    }
}
