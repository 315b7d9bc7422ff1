/*
 * Wraps the ClientData table of a SQLite file reached through a DbManager. The constructor opens
 * the file and creates the table if it is missing. Reads go through GetAll or an open connection,
 * and writes are built as SQL strings and handed to DbManager.Execute. Multi-id reads hold the
 * static DbManager semaphore, which every manager that calls DbManager.DbSemaphoreWait shares. The
 * single-item methods wrap their argument in a one-element list and reuse the range methods, so
 * the range rules also hold for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.Azure.ClientConfigureSettings;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.ClientDataManager
{
    public class ClientDataManager : IDisposable
    {
        private readonly DbManager.DbManager _db;
        private readonly string _tableName;

        public ClientDataManager(
            string dataSourcePath = null,
            string password = null)
        {
            // An empty dataSourcePath is treated like null, so only a non-empty path replaces the
            // default file name.
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath)) dbPath = dataSourcePath;
            _db = new DbManager.DbManager(dbPath, password);
            // Table creation runs on every construction, so a new file works without a separate
            // setup step.
            _db.CreateTable<ClientData>();
            _tableName = DbAttribute.GetTableName<ClientData>();
        }
        /// <summary>
        /// The finalizer passes false, which disposes nothing; the DbManager is released only by an
        /// explicit Dispose call.
        /// </summary>
        ~ClientDataManager()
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
        /// Select実行時に指定した条件を満たすClientDataをListで取得するメソッド
        /// </summary>
        /// <returns> ClientDataのList </returns>
        public List<ClientData> GetClientDataRange(List<string> ids = null)
        {

            //  idの指定がなければ，検索結果として全てのClientData格納したListを返す．
            if (ids == null)
            {
                return _db.GetAll<ClientData>().ToList();
            }

            // idの指定が有れば，該当するデータを取得する．
            try
            {
                // The wait sits inside try so the finally releases it even when a select throws.
                // One select runs per id, so duplicate ids return the same rows twice and an empty
                // list returns an empty list.
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    var gettedData = new List<ClientData>();
                    foreach (var id in ids)
                    {
                        var extractedData = con.Select<ClientData>(x => x.ClientPrimaryId == id);
                        if (extractedData != null && extractedData.Any())
                        {
                            gettedData.AddRange(extractedData);
                        }
                    }

                    return gettedData;
                }
            }
            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }
        }
        
        
        /// <summary>
        /// Select実行時に指定した条件を満たすClientDataが一つだけあった場合に，ClientDataを1つ取得するメソッド．
        /// </summary>
        /// <returns> ClientData </returns>
        public ClientData GetClientDataSingle(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            var ClientDataList = GetClientDataRange(new List<string> { id });
            // Zero matches and more than one match both give null, so a caller cannot tell a
            // missing id from a duplicated one.
            if (ClientDataList.Count != 1) return null;
            return ClientDataList[0];
        }
        
        
        /// <summary>
        /// ClientDataを複数個登録するメソッド．
        /// </summary>
        /// <param name="clientDataList"> List<ClientData> </param>
        public void AddClientDataRange(IEnumerable<ClientData> clientDataList)
        {
            // Each item becomes its own "replace into" statement, so a row whose key already
            // exists is replaced rather than rejected. ToList builds every statement before any of
            // them runs.
            var sqlTextList = clientDataList.Select(clientData =>
                DbAttribute.MakeInsertDataFromAttribute(
                    typeof(ClientData).GetProperties(), clientData, true)).Select(items =>
                "replace into " + _tableName + items).ToList();
            _db.Execute(sqlTextList);
        }
        
        
        /// <summary>
        /// ClientDataを1つ登録するメソッド．
        /// </summary>
        public void AddClientDataSingle(ClientData data)
        {
            var clientDataList = new List<ClientData> { data };
            AddClientDataRange(clientDataList);
        }
        
        
        /// <summary>
        /// ClientDataを削除する．
        /// </summary>
        public void RemoveClientData(List<string> ids = null)
        {
            var sqlTextList = new List<string>();
            // Null ids deletes every row; an empty list builds no statements and passes an empty
            // list to Execute.
            if (ids != null)
                foreach (var id in ids)
                {
                    // Double quotes inside the id are doubled so the value stays within the quoted
                    // literal; a null id yields an empty literal.
                    var queryText = "delete from " + _tableName + " where clientprimaryid = \"" + id?.Replace("\"", "\"\"") + "\"";
                    sqlTextList.Add(queryText);
                }
            else
            {
                _db.DeleteAll<ClientData>();
                return;
            }
            _db.Execute(sqlTextList);
        }

        
        /// <summary>
        /// 保存したデータを更新する．
        /// </summary>
        /// <returns> 更新した行数 </returns>
        public int UpdateClientDataSingle(ClientData clientData)
        {
            // Rows are matched on ClientPrimaryId, and the result is the number of rows the update
            // changed.
            using (var con = _db.GetOpenConnection())
            {
                return con.Update(clientData,
                    x => x.ClientPrimaryId == clientData.ClientPrimaryId);
            }
        }
    }
}
