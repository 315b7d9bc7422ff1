/*
 * Keeps platform-wide settings in a PlatformData table that the constructor creates. Reads take
 * the first row the select returns, and writes rebuild a full "replace into" statement from every
 * PlatformData property. The setters read the current row, or start from a new PlatformData when
 * the table is empty, change one or two fields, and write the whole row back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.PlatformDataManager
{
    /// <summary>
    ///     SCALE-X platform data management
    /// </summary>
    public class PlatformDataManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;

        public const int DeviceActionLogAllGet = -1;

        public PlatformDataManager(string dataSourcePath = null, string password = null)
        {
            var dbFileName = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
                dbFileName = dataSourcePath;

            _db = new DbManager.DbManager(dbFileName, password);
            _db.CreateTable<global::Umbrella.Common.Data.PlatformData.PlatformData>();
            _tableName = DbAttribute.GetTableName<global::Umbrella.Common.Data.PlatformData.PlatformData>();
        }

        ~PlatformDataManager()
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
            if (disposing) _db?.Dispose();
        }

        /// <summary>
        ///     Platform からDBアクセス
        /// </summary>
        /// <returns></returns>
        public PlatformData GetPlatformData()
        {
            // Returns the first row of an unordered select, or null when the table is empty. The
            // semaphore is released in finally, before the null return.
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    var platformData = con.Select<PlatformData>().ToList();
                    if (platformData.Any()) return platformData[0];
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }

            return null;
        }

        /// <summary>
        /// Every PlatformData property is written. SQLite's replace into removes any row that
        /// conflicts on a unique key before inserting this one.
        /// </summary>
        public void AddPlatformData(PlatformData data)
        {
            var items = DbAttribute.MakeInsertDataFromAttribute(typeof(PlatformData).GetProperties(), data);
            var sql = "replace into " + _tableName + " " + items;
            var list = new List<string> {sql};

            _db.Execute(list);
        }

        /// <summary>
        /// Returns the count that the library's Update reports for the given object.
        /// </summary>
        public int UpdatePlatformData(PlatformData platformData)
        {
            using (var con = _db.GetOpenConnection())
            {
                return con.Update(platformData);
            }
        }

        public void RemovePlatformData()
        {
            _db.DeleteAll<PlatformData>();
        }

        /// <summary>
        /// All other fields keep the values read from the current row, because the whole row is
        /// written back.
        /// </summary>
        public void SetPcRegionLanguage(string region, string language)
        {
            var pfData = this.GetPlatformData() ?? new PlatformData();
            pfData.PcRegion = region;
            pfData.PcLanguage = language;
            this.AddPlatformData(pfData);
        }

        public void SetIsClientAzureConnected(bool value)
        {
            var pfData = this.GetPlatformData() ?? new PlatformData();
            pfData.IsClientAzureConnected = value;
            this.AddPlatformData(pfData);
        }
        
        
    }
}
