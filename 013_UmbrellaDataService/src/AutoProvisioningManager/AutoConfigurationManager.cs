/*
 * Stores, reads and deletes AutoConfigurationProfile rows in one database table, using ProfileId
 * to pick rows. The constructor opens a DbManager, creates the table, and resolves its name once.
 * The add and remove methods build raw SQL text against that name, while lookups by id run on one
 * connection held under DbManager's static semaphore. A null id list means every row, both for
 * reading and for deleting. Call Dispose to release the DbManager, because the finalizer path
 * releases nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Util;

namespace Umbrella.DataService.AutoProvisioningManager
{
    public class AutoConfigurationManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;
        /// <summary>
        /// A null or empty dataSourcePath falls back to AppInfo.DbFileName. The table is created
        /// before its name is read, so every later statement targets an existing table.
        /// </summary>
        public AutoConfigurationManager(string dataSourcePath = null, string password = null)
        {
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dbPath = dataSourcePath;
            }
            _db = new DbManager.DbManager(dbPath, password);
            _db.CreateTable<AutoConfigurationProfile>();
            _tableName = DbAttribute.GetTableName<AutoConfigurationProfile>();

        }

        ~AutoConfigurationManager()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose call (disposing true) disposes _db; when the finalizer calls
        /// this, nothing is freed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // マネージドリソースの解放
                _db?.Dispose();
            }
        }

        /// <summary>
        /// プロファイル情報を登録
        /// </summary>
        public void AddAutoConfigurationProfile(IEnumerable<AutoConfigurationProfile> profileList)
        {
            // Each profile becomes one "replace into <table>…" statement, so a row that clashes on
            // a unique key is overwritten rather than rejected. ToList builds every statement
            // before Execute runs, and an empty input yields an empty statement list.
            var queries = profileList.Select(machine => DbAttribute.MakeInsertDataFromAttribute(typeof(AutoConfigurationProfile).GetProperties(), machine, true))
                                   .Select(items => "replace into " + _tableName + items)
                                   .ToList();

            _db.Execute(queries);
        }

        /// <summary>
        /// プロファイル情報を取得
        /// </summary>
        public List<AutoConfigurationProfile> GetAutoConfigurationProfileList(List<string> profileIds = null)
        {
            // The null path reads the whole table through GetAll and takes no semaphore in this
            // method.
            if (profileIds == null)
            {
                return _db.GetAll<AutoConfigurationProfile>().ToList();
            }

            try
            {
                DbManager.DbManager.DbSemaphoreWait();

                using (var connection = _db.GetOpenConnection())
                {
                    var list = new List<AutoConfigurationProfile>();
                    // Results follow the order of profileIds. An id with no row is skipped, only
                    // the first matching row is kept, and an id listed twice yields its row twice.
                    foreach (var profileId in profileIds)
                    {
                        var resultTmp = connection.Select<AutoConfigurationProfile>(x => x.ProfileId == profileId);
                        if (resultTmp != null && resultTmp.Any())
                        {
                            list.Add(resultTmp[0]);
                        }
                    }

                    return list;
                }
            }
            finally
            {
                // Sits in finally so the semaphore is released even when a query throws.
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        /// <summary>
        /// プロファイル情報を削除
        /// </summary>
        public void RemoveAutoConfigurationProfileList(List<string> profileIdList)
        {
            if (profileIdList == null)
            {
                _db.DeleteAll<AutoConfigurationProfile>();
                return;
            }
            var profileListForDelete = new List<string>();
            foreach (var profileId in profileIdList)
            {
                // Quotes are doubled, so O'Brien becomes 'O''Brien'. A null id concatenates as an
                // empty string, giving where ProfileId = ''.
                profileListForDelete.Add("delete from " + _tableName + " where ProfileId = '" + profileId?.Replace("'", "''") + "'");
            }

            _db.Execute(profileListForDelete);
        }
    }
}
