/*
 * Stores and reads DiscoveryAutomationData records in a DbManager database. The constructor opens
 * the database file, makes sure the table exists and caches its name for the hand-built SQL. Reads
 * either load every row or run one query per id over a single open connection. Writes turn each
 * record into a "replace into" statement and pass the whole batch to DbManager.Execute. Deletes
 * either clear the table or run one statement per id. The static helper opens its own instance,
 * rewrites profile names in every record from a configuration, and saves them back through the
 * same replace path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DeclarativeSql;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.DiscoveryAutomationManager
{
	public class DiscoveryAutomationManager : IDisposable
	{
		private readonly string _tableName;
		private readonly DbManager.DbManager _db;

		/// <summary>
		/// A null or empty dataSourcePath falls back to AppInfo.DbFileName. CreateTable runs on
		/// every construction, before _tableName is read.
		/// </summary>
		public DiscoveryAutomationManager(string dataSourcePath = null, string password = null)
		{
			var dbFilePath = AppInfo.DbFileName;
			if (!string.IsNullOrEmpty(dataSourcePath))
			{
				dbFilePath = dataSourcePath;
			}

			_db = new DbManager.DbManager(dbFilePath, password);
			_db.CreateTable<DiscoveryAutomationData>();
			_tableName = DbAttribute.GetTableName<DiscoveryAutomationData>();
		}

		~DiscoveryAutomationManager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// _db is released only on the Dispose() path. The finalizer passes false and leaves _db
		/// alone.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_db?.Dispose();
			}
		}

		/// <summary>
		/// A null list returns every row. Otherwise, for each id in input order, only the first
		/// matching row is kept and ids with no row are skipped. Duplicate ids repeat rows: ids [5,
		/// 9, 5] with no row 9 give [row5, row5].
		/// </summary>
		public List<DiscoveryAutomationData> GetDiscoveryAutomationDataList(List<long> discoveryAutomationDataIds = null)
		{
			if (discoveryAutomationDataIds == null)
			{
				return _db.GetAll<DiscoveryAutomationData>().ToList();
			}

			using (var conn = _db.GetOpenConnection())
			{
				var dataList = new List<DiscoveryAutomationData>();
				foreach (var id in discoveryAutomationDataIds)
				{
					var targetData = conn.Select((DiscoveryAutomationData x)
						=> x.DiscoveryAutomationId == id);
					if (targetData != null && targetData.Any())
					{
						dataList.Add(targetData[0]);
					}
				}

				return dataList;
			}
		}

		/// <summary>
		/// Returns null when no row has this id, because FirstOrDefault is called on an empty list.
		/// </summary>
		public DiscoveryAutomationData GetDiscoveryAutomationData(long discoveryAutomationDataId)
		{
			var list = GetDiscoveryAutomationDataList(new List<long> { discoveryAutomationDataId });
			return list.FirstOrDefault();
		}

		/// <summary>
		/// Each record becomes "replace into &lt;table&gt;" followed by the values text that
		/// MakeInsertDataFromAttribute builds from all of its public properties. The statements run
		/// as one list through Execute. A null argument does nothing.
		/// </summary>
		public void AddDiscoveryAutomationData(IEnumerable<DiscoveryAutomationData> discoveryAutomationDataList)
		{
			if (discoveryAutomationDataList != null)
			{
				var queries = discoveryAutomationDataList.Select((DiscoveryAutomationData data) =>
					DbAttribute.MakeInsertDataFromAttribute(typeof(DiscoveryAutomationData).GetProperties(), data, true)).Select((string items) =>
					"replace into " + _tableName + items).ToList();
				_db.Execute(queries);
			}
		}

		public void AddDiscoveryAutomationData(DiscoveryAutomationData data)
		{
			if (data != null)
			{
				AddDiscoveryAutomationData(new List<DiscoveryAutomationData> { data });
			}
		}

		/// <summary>
		/// Null means delete every row. An empty list instead sends an empty statement list to
		/// Execute. Each id goes into its own delete, written inside double quotes.
		/// </summary>
		public void RemoveDiscoveryAutomationDataList(List<long> discoveryAutomationDataIds)
		{
			if (discoveryAutomationDataIds == null)
			{
				_db.DeleteAll<DiscoveryAutomationData>();
				return;
			}

			var queries = new List<string>();
			foreach (var id in discoveryAutomationDataIds)
			{
				var query = $"delete from {_tableName} where DiscoveryAutomationId = \"{id}\"";
				queries.Add(query);
			}

			_db.Execute(queries);
		}

		/// <summary>
		/// Wraps the id in a one-element list, so this call never reaches the delete-all branch.
		/// </summary>
		public void RemoveDiscoveryAutomationData(long discoveryAutomationDataId)
		{
			RemoveDiscoveryAutomationDataList(new List<long> { discoveryAutomationDataId });
		}

		/// <summary>
		/// Loads all rows, updates each in memory, then writes the full list back as replace
		/// statements. The using block disposes the temporary manager afterwards.
		/// </summary>
		public static void UpdateDiscoveryAutomationProfilesName(
			ConfigurationControl config,
			string dataSourcePath = null,
			string password = null)
		{
            Logger.Debug(LogCategory.Main, "run UpdateDiscoveryAutomationProfilesName.");

			using (var dam = new DiscoveryAutomationManager(dataSourcePath, password))
			{
				var discoveryAutomationDataList = dam.GetDiscoveryAutomationDataList(null);
				foreach (var data in discoveryAutomationDataList)
				{
					data.UpdateProfilesName(config);
				}

				dam.AddDiscoveryAutomationData(discoveryAutomationDataList);
			}
		}
	}
}
