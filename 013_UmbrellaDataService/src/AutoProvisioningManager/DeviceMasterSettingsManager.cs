/*
 * Keeps DeviceMasterSettingsProfile rows in their own database table and offers add, get and
 * remove operations, with ProfileId selecting rows. Construction opens a DbManager on the chosen
 * file, creates the table if needed and caches its name for the handwritten replace and delete
 * statements. Lookups by id share one open connection while the static DbManager semaphore is
 * held. Passing null instead of an id list reads or deletes the entire table. The DbManager is
 * released only through an explicit Dispose call.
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
    public class DeviceMasterSettingsManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;
        /// <summary>
        /// Without a usable dataSourcePath the default AppInfo.DbFileName is opened. CreateTable
        /// runs first so that _tableName names a table that already exists.
        /// </summary>
        public DeviceMasterSettingsManager(string dataSourcePath = null, string password = null)
        {
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dbPath = dataSourcePath;
            }
            _db = new DbManager.DbManager(dbPath, password);
            _db.CreateTable<DeviceMasterSettingsProfile>();
            _tableName = DbAttribute.GetTableName<DeviceMasterSettingsProfile>();

        }

        ~DeviceMasterSettingsManager()
        {
            Dispose(false);
        }


        /// <summary>
        /// SuppressFinalize stops the finalizer from running once resources are released here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, the finalizer case, _db is left untouched.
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
        public void AddDeviceMasterSettingsProfile(IEnumerable<DeviceMasterSettingsProfile> profileList)
        {
            // One replace statement per profile; an existing row with the same key is replaced.
            // Each statement's text after the table name comes from MakeInsertDataFromAttribute
            // over all public properties.
            var queries = profileList.Select(machine => DbAttribute.MakeInsertDataFromAttribute(typeof(DeviceMasterSettingsProfile).GetProperties(), machine, true))
                                   .Select(items => "replace into " + _tableName + items)
                                   .ToList();

            _db.Execute(queries);
        }

        /// <summary>
        /// プロファイル情報を取得
        /// </summary>
        public List<DeviceMasterSettingsProfile> GetDeviceMasterSettingsProfileList(List<string> profileIds = null)
        {
            // Null returns every row; an empty list returns an empty result.
            if (profileIds == null)
            {
                return _db.GetAll<DeviceMasterSettingsProfile>().ToList();
            }


            try
            {
                DbManager.DbManager.DbSemaphoreWait();

                using (var connection = _db.GetOpenConnection())
                {
                    var list = new List<DeviceMasterSettingsProfile>();
                    // Input order is kept. Missing ids add nothing, and only resultTmp[0] is taken
                    // when several rows match.
                    foreach (var profileId in profileIds)
                    {
                        var resultTmp = connection.Select<DeviceMasterSettingsProfile>(x => x.ProfileId == profileId);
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
                // Runs in finally, so an exception inside the loop still frees the semaphore.
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        /// <summary>
        /// プロファイル情報を削除
        /// </summary>
        public void RemoveDeviceMasterSettingsProfileList(List<string> profileIdList)
        {
            if (profileIdList == null)
            {
                _db.DeleteAll<DeviceMasterSettingsProfile>();
                return;
            }
            var profileListForDelete = new List<string>();
            foreach (var profileId in profileIdList)
            {
                // Doubling single quotes keeps an id like a'b as the literal 'a''b'. A null entry
                // becomes ProfileId = ''.
                profileListForDelete.Add("delete from " + _tableName + " where ProfileId = '" + profileId?.Replace("'", "''") + "'");
            }

            _db.Execute(profileListForDelete);
        }
    }
}
