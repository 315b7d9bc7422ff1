/*
 * Tracks per-profile Azure online state as AzureProfileStatus rows in one database table. It
 * offers add (insert or replace), lookup by ProfileId, delete and a status update. The constructor
 * opens a DbManager and caches the table name used in the raw SQL strings. Id lookups hold
 * DbManager's static semaphore around one open connection. UpdateAzureProfileStatus reuses the
 * lookup and add methods: it reads the stored row, changes it in memory and writes it back with a
 * replace. Dispose must be called explicitly to release the DbManager.
 */
using System;
using System.Collections.Generic;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Db;
using Umbrella.DataService.DbManager;
using System.Reflection;
using System.Linq;
using Umbrella.Common.Util;
using DeclarativeSql.Dapper;

namespace Umbrella.DataService.AzureProfileStatusManager
{
    /// <summary>
    /// AzureProfileStatusクラス
    /// </summary>
    public class AzureProfileStatusManager : IDisposable
    {
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dataSourcePath">データソースパス</param>
        /// <param name="password">データベースファイルのパスワード</param>
        public AzureProfileStatusManager(string dataSourcePath = null, string password = null)
        {
            // When dataSourcePath is null or empty, AppInfo.DbFileName is used instead.
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dbPath = dataSourcePath;
            }

            _db = new DbManager.DbManager(dbPath, password);
            // The table is created before its name is resolved, so statements built later hit an
            // existing table.
            _db.CreateTable<AzureProfileStatus>();

            _tableName = DbAttribute.GetTableName<AzureProfileStatus>();
        }


        /// <summary>
        /// デストラクタ
        /// </summary>
        ~AzureProfileStatusManager()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable関連

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once the DbManager is released here, the finalizer has nothing left to do, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The finalizer passes false, so _db is disposed only on the explicit path.
            if (disposing)
            {
                // マネージドリソースの解放
                _db?.Dispose();
            }
        }

        #endregion

        #region プロファイル情報を登録

        /// <summary>
        /// プロファイル情報を登録
        /// </summary>
        /// <param name="profileList">プロファイル情報のリスト</param>
        public void AddAzureProfileStatus(IEnumerable<AzureProfileStatus> profileList)
        {
            // Every status becomes a "replace into" statement, so a row with the same key is
            // overwritten. This is what lets UpdateAzureProfileStatus write back a modified row
            // through this method.
            var queries = profileList.Select(machine => DbAttribute.MakeInsertDataFromAttribute(typeof(AzureProfileStatus).GetProperties(), machine, true))
                                             .Select(items => "replace into " + _tableName + items)
                                             .ToList();

            _db.Execute(queries);
        }

        #endregion

        #region プロファイル情報を取得

        /// <summary>
        /// プロファイル情報を取得
        /// </summary>
        /// <param name="profileIds">取得対象のプロファイルIDのリスト ※nullは全件取得</param>
        /// <returns>取得結果(取得対象がない場合は取得結果なし)</returns>
        public List<AzureProfileStatus> GetAzureProfileStatusList(List<string> profileIds)
        {
            // The null case reads the whole table via GetAll and takes no semaphore in this
            // method.
            if (profileIds == null)
            {
                return _db.GetAll<AzureProfileStatus>().ToList();
            }

            try
            {
                DbManager.DbManager.DbSemaphoreWait();

                using (var connection = _db.GetOpenConnection())
                {
                    var list = new List<AzureProfileStatus>();
                    // Order follows profileIds. Ids without a row are skipped, only the first
                    // match is kept, and duplicate ids give duplicate entries.
                    foreach (var profileId in profileIds)
                    {
                        var resultTmp = connection.Select<AzureProfileStatus>(x => x.ProfileId == profileId);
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
                // Placed in finally so a failing query cannot leave the semaphore held.
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }

        #endregion

        #region プロファイル情報を削除

        /// <summary>
        /// プロファイル情報を削除
        /// </summary>
        /// <param name="profileIdList">削除対象のプロファイルIDのリスト ※nullは全件削除対象</param>
        public void RemoveAzureProfileStatusList(List<string> profileIdList)
        {
            // Null deletes every row, while an empty list produces no delete statements.
            if (profileIdList == null)
            {
                _db.DeleteAll<AzureProfileStatus>();
                return;
            }

            var profileListForDelete = new List<string>();
            foreach (var profileId in profileIdList)
            {
                // Quotes in the id are doubled, for example ab'c becomes 'ab''c'. A null id yields
                // where ProfileId = ''.
                profileListForDelete.Add("delete from " + _tableName + " where ProfileId = '" + profileId?.Replace("'", "''") + "'");
            }

            _db.Execute(profileListForDelete);
        }
        #endregion

        #region プロファイルの状態情報を編集

        /// <summary>
        /// プロファイルの状態情報を編集
        /// </summary>
        /// <param name="profileId">プロファイルID</param>
        /// <param name="isAzureOnline">Azureの状態</param>
        public void UpdateAzureProfileStatus(string profileId, bool isAzureOnline)
        {
            // Null or empty ids are ignored silently, with no read or write.
            if (string.IsNullOrEmpty(profileId))
            {
                return;
            }

            // When no row exists for the id the list is empty, so nothing is written and no new
            // row is created.
            var list = GetAzureProfileStatusList(new List<string> { profileId });
            foreach (var item in list)
            {
                item.IsAzureOnline = isAzureOnline;
                // LastOnlineDate is refreshed only on the online transition. Setting offline keeps
                // the last time the profile was seen online.
                if (item.IsAzureOnline)
                {
                    item.LastOnlineDate = DateTimeOffset.Now;
                }
            }

            // The read and this write are separate calls, so the semaphore is released between
            // them.
            AddAzureProfileStatus(list);
        }
        #endregion
    }
}
