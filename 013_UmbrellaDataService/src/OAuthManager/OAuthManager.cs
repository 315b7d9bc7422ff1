/*
 * Stores OAuth data in its own table of the SQLite file and treats it as one record. Reads return
 * the first row found, adds replace by key, and removal clears the whole table. Reads and updates
 * hold the static DbManager semaphore, while the add builds a SQL string for DbManager.Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;
using Umbrella.Common.Data.Db;


namespace Umbrella.DataService.OAuthManager
{
    public class OAuthManager:IDisposable
    {
        // 操作対象テーブル名
        private readonly string _tableName;

        // データベースマネージャー
        private readonly DbManager.DbManager _db;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="dataSourcePath">SQLiteファイルのパスを指定します。指定しない場合、dbファイル名を指定します。</param>
        /// <param name="password">SQLiteファイルを開くためのパスワードを指定します。指定しない場合、空を指定します。</param>
        public OAuthManager(
            string dataSourcePath = null,
            string password = null)
        {
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath)) dbPath = dataSourcePath;
            _db = new DbManager.DbManager(dbPath, password);
            _db.CreateTable<OAuthData>();
            _tableName = DbAttribute.GetTableName<OAuthData>();
        }
        /// <summary>
        /// The finalizer passes false, which disposes nothing; the DbManager is released only by an
        /// explicit Dispose call.
        /// </summary>
        ~OAuthManager()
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
        ///     OAuthデータを取得。
        /// </summary>
        /// <returns>OAuthデータ</returns>
        public OAuthData GetOAuthData()
        {
            try
            {
                // The wait sits inside try so finally releases it even if the select throws.
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    var gettedData = con.Select<OAuthData>().ToList();

                    // The first row is taken in whatever order the select yields it. With no rows,
                    // the semaphore is released and null is returned after the try.
                    if (gettedData.Any()) return gettedData[0];
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }

            return null;
        }

        /// <summary>
        ///     OAuthデータを追加。
        /// </summary>
        /// <param name="data">追加するOAuthデータ</param>
        public void AddOAuthData(OAuthData data)
        {
            var sqlList = new List<string>
            {
                "replace into " + _tableName + " " +
                DbAttribute.MakeInsertDataFromAttribute(typeof(OAuthData).GetProperties(), data, true)
            };
            _db.Execute(sqlList);
        }

        /// <summary>
        ///     OAuthデータを削除。(全て）
        /// </summary>
        public void RemoveOAuthData()
        {
            _db.DeleteAll<OAuthData>();
        }

        /// <summary>
        ///     OAuthデータを更新
        /// </summary>
        /// <param name="oAuthData">更新後のOAuthデータ</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateOAuthData(OAuthData oAuthData)
        {
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    // The semaphore is released in finally after the connection is disposed, even
                    // when the update throws.
                    return con.Update(oAuthData);
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }
    }
}
