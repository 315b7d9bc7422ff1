/*
 * Reads, writes and deletes NotificationLog rows in a database file, either the application's
 * default file or a path the caller supplies. The constructor opens a DbManager, makes sure the
 * table exists and caches its name, which later methods put into SQL text for inserts and deletes.
 * Lookups by id hold the shared static DbManager semaphore around a connection they open
 * themselves, while whole-table reads, inserts and deletes go through DbManager. The single-item
 * methods wrap their argument in a one-element list and hand it to the list versions.
 */
using DeclarativeSql.Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.NotificationManager
{
    public class NotificationLogManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;

        /// <summary>
        /// A null or empty dataSourcePath falls back to AppInfo.DbFileName, and CreateTable runs
        /// before any query so the table is present for the first read or write.
        /// </summary>
        public NotificationLogManager(string dataSourcePath = null, string password = null)
        {
            string dataSource = AppInfo.DbFileName;

            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dataSource = dataSourcePath;
            }

            _db = new DbManager.DbManager(dataSource, password);
            _db.CreateTable<NotificationLog>();

            _tableName = DbAttribute.GetTableName<NotificationLog>();
        }

        ~NotificationLogManager()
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
                // Only the explicit path releases _db, because managed objects it refers to may
                // already have been finalized when the finalizer runs.
                _db?.Dispose();
            }
        }

        /// <summary>
        /// A null id list returns every row, or null if GetAll yields null. Otherwise one select
        /// runs per id and at most the first match is kept. Ids with no row are skipped and
        /// repeated ids give repeated entries, so [5, 9, 5] with only row 5 present yields two
        /// copies of row 5.
        /// </summary>
        public List<NotificationLog> GetNotificationLogList(List<long?> notificationLogIds)
        {
            if (notificationLogIds == null)
            {
                var data = _db.GetAll<NotificationLog>();

                if (data == null)
                {
                    return null;
                }

                return data.ToList();
            }

            try
            {
                // The release sits in the finally block so that a failing select does not leave
                // the semaphore held.
                DbManager.DbManager.DbSemaphoreWait();
                using IDbConnection connection = _db.GetOpenConnection();
                List<NotificationLog> log = new();
                foreach (var notificationLogId in notificationLogIds)
                {
                    var result = connection.Select<NotificationLog>(x => x.NotificationLogId == notificationLogId);
                    if (result != null && result.Any())
                    {
                        log.Add(result[0]);
                    }
                }
                return log;
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        public NotificationLog GetNotificationLog(long? notificationLogId)
        {
            if (notificationLogId == null)
            {
                return null;
            }

            List<long?> notificationLogIds = new() { notificationLogId };

            List<NotificationLog> data = GetNotificationLogList(notificationLogIds);

            // The list holds zero or one entry here, and zero means no row has that id.
            if (data.Count != 1)
            {
                return null;
            }

            return data[0];
        }

        public void AddNotificationLog(IEnumerable<NotificationLog> notificationLogList)
        {
            // Each item becomes its own "replace into" statement, so an item whose key matches an
            // existing row overwrites that row instead of adding a second one. All the statements
            // go to Execute as one list.
            List<string> commandList = notificationLogList.Select(machine => DbAttribute.MakeInsertDataFromAttribute(
                    typeof(NotificationLog).GetProperties(), machine, true)).Select(items => "replace into " + _tableName + items).ToList();

            _db.Execute(commandList);
        }

        public void AddNotificationLog(NotificationLog data)
        {
            List<NotificationLog> dataList = new() { data };
            AddNotificationLog(dataList);
        }

        /// <summary>
        /// A null list deletes the whole table, while an empty list builds no commands and deletes
        /// nothing.
        /// </summary>
        public void RemoveNotificationLogList(List<long> notificationLogList)
        {
            List<string> commandList = new();
            if (notificationLogList != null)
            {
                foreach (long notificationLog in notificationLogList)
                {
                    var command = "delete from " + _tableName + " where NotificationLogId = \"" + notificationLog + "\"";
                    commandList.Add(command);
                }
            }
            else
            {
                _db.DeleteAll<NotificationLog>();
                return;
            }
            _db.Execute(commandList);
        }

        /// <summary>
        /// A null id does nothing; any other id sends exactly one delete statement.
        /// </summary>
        public void RemoveNotificationLog(long? notificationLogId)
        {
            List<string> commandList = new();
            if (notificationLogId == null)
            {
                return;
            }
            else
            {
                var command = "delete from " + _tableName + " where NotificationLogId = \"" + notificationLogId + "\"";
                commandList.Add(command);
            }
            _db.Execute(commandList);
        }
    }
}
