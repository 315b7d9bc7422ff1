/*
 * Stores and reads NotificationData records, keyed by string ids, in a DbManager database,
 * following the same open, create-table and cache-table-name setup as the other managers. Reads by
 * id run while holding DbManager's static semaphore, which is released in a finally block. Writes
 * batch "replace into" statements built from attribute metadata. Deletes build SQL with each id in
 * single quotes and any embedded single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DeclarativeSql;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.NotificationManager
{
	public class NotificationManager : IDisposable
	{
		private readonly string _tableName;
		private readonly DbManager.DbManager _db;

		public NotificationManager(string dataSourcePath = null, string password = null)
		{
			var dbFilePath = AppInfo.DbFileName;
			if (!string.IsNullOrEmpty(dataSourcePath))
			{
				dbFilePath = dataSourcePath;
			}

			_db = new DbManager.DbManager(dbFilePath, password);
			_db.CreateTable<NotificationData>();
			_tableName = DbAttribute.GetTableName<NotificationData>();
		}

		~NotificationManager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_db?.Dispose();
			}
		}

		/// <summary>
		/// A null list loads all rows without taking the semaphore. For a list of ids, each id runs
		/// its own Select on one connection, and only the first match per id is added.
		/// </summary>
		public List<NotificationData> GetNotificationDataList(List<string> notificationDataIds)
		{
			if (notificationDataIds == null)
			{
				return _db.GetAll<NotificationData>().ToList();
			}

			try
			{
				DbManager.DbManager.DbSemaphoreWait();

				using (var conn = _db.GetOpenConnection())
				{
					var dataList = new List<NotificationData>();
					foreach (var notificationDataId in notificationDataIds)
					{
						var targetData = conn.Select((NotificationData x) => x.NotificationDataId == notificationDataId);
						if (targetData != null && targetData.Any())
						{
							dataList.Add(targetData[0]);
						}
					}

					return dataList;
				}
			}
			finally
			{
				DbManager.DbManager.DbSemaphoreRelease();
			}
		}

		/// <summary>
		/// Returns null for a null id or when the lookup does not return exactly one record. The
		/// list path adds at most one row per id, so the count is 0 or 1.
		/// </summary>
		public NotificationData GetNotificationData(string notificationDataId)
		{
			if (notificationDataId == null)
			{
				return null;
			}

			var targetIds = new List<string> { notificationDataId };
			var list = GetNotificationDataList(targetIds);
			if (list.Count != 1)
			{
				return null;
			}

			return list[0];
		}

		/// <summary>
		/// Each record is turned into "replace into &lt;table&gt;" plus its attribute-built values,
		/// and all statements are passed to Execute together.
		/// </summary>
		public void AddNotificationData(IEnumerable<NotificationData> notificationDataList)
		{
			var queries = notificationDataList.Select((NotificationData machine) =>
				DbAttribute.MakeInsertDataFromAttribute(typeof(NotificationData).GetProperties(), machine, true)).Select((string items) =>
				"replace into " + _tableName + items).ToList();
			_db.Execute(queries);
		}

		public void AddNotificationData(NotificationData data)
		{
			var list = new List<NotificationData>{ data};
			AddNotificationData(list);
		}

		/// <summary>
		/// A null list deletes every row. Otherwise each id has its quotes doubled, so a'b becomes
		/// 'a''b', and a null entry in the list becomes ''.
		/// </summary>
		public void RemoveNotificationDataList(List<string> notificationDataList)
		{
			var queries = new List<string>();
			if (notificationDataList != null)
			{
				foreach (var notificationData in notificationDataList)
				{
					var query = $"delete from {_tableName} where NotificationDataId = '{notificationData?.Replace("'", "''")}'";
					queries.Add(query);
				}
			}
			else
			{
				_db.DeleteAll<NotificationData>();
				return;
			}

			_db.Execute(queries);
		}

		/// <summary>
		/// A null id returns without running anything, unlike the list method, where null clears
		/// the table.
		/// </summary>
		public void RemoveNotificationData(string notificationDataId)
		{
			var queries = new List<string>();
			if (notificationDataId == null)
			{
				return;
			}

			var query = $"delete from {_tableName} where NotificationDataId = '{notificationDataId.Replace("'", "''")}'";
			queries.Add(query);
			_db.Execute(queries);
		}
	}
}
