using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.TaskStatus;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.TaskStatusManager
{
    public class TaskStatusManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;

        public TaskStatusManager(string dataSourcePath = null, string password = null)
        {
            string dataSource = AppInfo.DbFileName;

            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dataSource = dataSourcePath;
            }

            // A null or empty path falls back to AppInfo.DbFileName, and the table is created
            // before any read or write.
            _db = new DbManager.DbManager(dataSource, password);
            _db.CreateTable<TaskStatusData>();

            _tableName = DbAttribute.GetTableName<TaskStatusData>();
        }

        ~TaskStatusManager()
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

        /// <summary>
        /// _db is released only on explicit disposal, never from the finalizer.
        /// </summary>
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
        /// Returns the first row GetAll yields, or null when the table is empty; any further rows
        /// are ignored.
        /// </summary>
        public TaskStatusData GetTaskStatusData()
        {
            List<TaskStatusData> status = _db.GetAll<TaskStatusData>().ToList();

            if (!status.Any())
            {
                return null;
            }

            return status[0];
        }

        /// <summary>
        /// "replace into" overwrites any existing row that conflicts on a unique key, so repeated
        /// calls update the stored status instead of adding rows.
        /// </summary>
        public void AddTaskStatusData(TaskStatusData data)
        {
            string command = $"replace into {_tableName} " +
                             DbAttribute.MakeInsertDataFromAttribute(typeof(TaskStatusData).GetProperties(),
                                 data, true);

            _db.Execute(new List<string> { command });
        }
    }
}
