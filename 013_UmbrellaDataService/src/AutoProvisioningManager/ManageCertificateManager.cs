/*
 * Persists ManageCertificateProfile records in a dedicated database table and retrieves or deletes
 * them by ProfileId. The constructor opens a DbManager, ensures the table exists and stores its
 * name, which the insert and delete paths splice into SQL strings. Id-based reads hold DbManager's
 * static semaphore for the lifetime of one connection. A null list argument widens a read or
 * delete to all rows. Explicit disposal releases the DbManager; the finalizer releases nothing.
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
    public class ManageCertificateManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;
        /// <summary>
        /// An empty or missing dataSourcePath keeps the default AppInfo.DbFileName. The table is
        /// ensured before its name is cached.
        /// </summary>
        public ManageCertificateManager(string dataSourcePath = null, string password = null)
        {
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dbPath = dataSourcePath;
            }
            _db = new DbManager.DbManager(dbPath, password);
            _db.CreateTable<ManageCertificateProfile>();
            _tableName = DbAttribute.GetTableName<ManageCertificateProfile>();

        }

        ~ManageCertificateManager()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases _db only for an explicit Dispose call, never from the finalizer.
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
        public void AddManageCertificateProfile(IEnumerable<ManageCertificateProfile> profileList)
        {
            // Builds one "replace into" statement per profile from all public properties, so
            // re-adding a profile with an existing key overwrites that row. All statements are
            // materialized before Execute.
            var queries = profileList.Select(machine => DbAttribute.MakeInsertDataFromAttribute(typeof(ManageCertificateProfile).GetProperties(), machine, true))
                                   .Select(items => "replace into " + _tableName + items)
                                   .ToList();

            _db.Execute(queries);
        }

        /// <summary>
        /// プロファイル情報を取得
        /// </summary>
        public List<ManageCertificateProfile> GetManageCertificateProfileList(List<string> profileIds = null)
        {
            // The null case returns the full table without taking the semaphore in this method.
            if (profileIds == null)
            {
                return _db.GetAll<ManageCertificateProfile>().ToList();
            }

            try
            {
                DbManager.DbManager.DbSemaphoreWait();

                using (var connection = _db.GetOpenConnection())
                {
                    var list = new List<ManageCertificateProfile>();
                    // One query per id, appended in input order. Unknown ids are dropped, only the
                    // first match is used, and repeated ids give repeated entries.
                    foreach (var profileId in profileIds)
                    {
                        var resultTmp = connection.Select<ManageCertificateProfile>(x => x.ProfileId == profileId);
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
                // The release is in finally, so it runs however the try block exits.
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        /// <summary>
        /// プロファイル情報を削除
        /// </summary>
        public void RemoveManageCertificateProfileList(List<string> profileIdList)
        {
            if (profileIdList == null)
            {
                _db.DeleteAll<ManageCertificateProfile>();
                return;
            }
            var profileListForDelete = new List<string>();
            foreach (var profileId in profileIdList)
            {
                // Each id gets its own delete. Quotes are doubled, so x'y becomes 'x''y', and a
                // null id deletes rows whose ProfileId is ''.
                profileListForDelete.Add("delete from " + _tableName + " where ProfileId = '" + profileId?.Replace("'", "''") + "'");
            }

            _db.Execute(profileListForDelete);
        }
    }
}
