/*
 * Keeps per-machine device logs in the DeviceLog table and groups each written batch under a
 * session id one greater than the largest stored one. ReplaceDeviceLog first asks
 * GetLatestDeviceLog which machines already have rows. It then updates those machines in place and
 * inserts the rest in one statement, while AddDeviceLog inserts every item. Reads by session id
 * hold the static DbManager semaphore around an open connection, and writes are lists of SQL
 * strings handed to DbManager.Execute. Removal deletes by session id, deletes everything, or
 * prunes each machine down to its newest row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.DeviceLog;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;
using Umbrella.Common.Data.Db;

namespace Umbrella.DataService.DeviceLogManager
{
    public class DeviceLogManager : IDisposable
    {
        // SearchQueryで指定したコマンドで全データ種を取得するときの整数値。
        public const int DeviceActionLogAllGet = -1;

        // 操作対象テーブル名
        private readonly string _tableName;

        // データベースマネージャー
        private readonly DbManager.DbManager _db;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="dataSourcePath">SQLiteファイルのパスを指定します。指定しない場合、dbファイル名を指定します。</param>
        /// <param name="password">SQLiteファイルを開くためのパスワードを指定します。指定しない場合、空を指定します。</param>
        public DeviceLogManager(
            string dataSourcePath = null,
            string password = null)
        {
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath)) dbPath = dataSourcePath;
            _db = new DbManager.DbManager(dbPath, password);
            _db.CreateTable<DeviceLogData>();
            _tableName = DbAttribute.GetTableName<DeviceLogData>();
        }

        /// <summary>
        /// The finalizer passes false, which disposes nothing; the DbManager is released only by an
        /// explicit Dispose call.
        /// </summary>
        ~DeviceLogManager()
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
        ///     デバイスログを取得する。
        /// </summary>
        /// <param name="sessionIds">取得したいセッションIDのリスト</param>
        /// <returns>取得したデータ。</returns>
        public List<DeviceLogData> GetDeviceLogDataList(List<long> sessionIds)
        {
            // セッションIDを指定しなかったら、全データを返す。
            if (sessionIds == null)
                return _db.GetAll<DeviceLogData>().ToList();

            // Each session id gets its own select on one connection, and finally releases the
            // semaphore even when a select throws. Duplicate ids repeat rows, and an empty list
            // gives an empty result.
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                using (var con = _db.GetOpenConnection())
                {
                    var gettedData = new List<DeviceLogData>();
                    foreach (var id in sessionIds)
                    {
                        var extractedData = con.Select<DeviceLogData>(x => x.SessionId == id);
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

        public List<DeviceLogData> GetLatestDeviceLog(List<string> machineIdList)
        {
            // Builds a parenthesized IN list such as ('A','B'). Single quotes inside an id are
            // doubled, a null id becomes '', and ReplaceDeviceLog calls this only with at least
            // one id.
            var machineIdListString = new StringBuilder("(");
            foreach (var machineId in machineIdList)
            {
                machineIdListString.Append("'" + machineId?.Replace("'", "''") + "',");
            }

            // 最後の,を消す。
            machineIdListString.Length--;
            machineIdListString.Append(')');

            // The subquery finds the highest Id for each requested MachineId, and the join keeps
            // the full row with that Id, so at most one row per machine comes back. For example,
            // machine A with Ids 3, 8 and 12 yields only the row with Id 12.
            var query = "SELECT * FROM DeviceLog AS mainTable" +
                        string.Format(" INNER JOIN(SELECT MachineId, MAX(Id) as maxId From DeviceLog Where MachineId IN {0} GROUP BY MachineId) AS subTable",
                            machineIdListString) +
                        " ON subTable.MachineId = mainTable.MachineId AND subTable.maxId = mainTable.Id";
            var data = _db.ExecuteQuery<DeviceLogData>(query);

            // データが無かったらnullで返す。
            if (data == null)
                return null;
            return data.ToList();
        }


        /// <summary>
        ///     セッションIDを指定してデバイスログデータを取得する。
        /// </summary>
        /// <param name="sessionId">取得するセッションID</param>
        /// <returns>取得したデータ。</returns>
        public DeviceLogData GetDeviceLogData(long sessionId)
        {
            // Zero is taken as no session and returns null without querying.
            if (sessionId == 0)
                return null;
            var sessionIds = new List<long> { sessionId };

            var gettedData = GetDeviceLogDataList(sessionIds);
            // Null is returned both when no row and when several rows carry this session id.
            if (gettedData.Count != 1) return null;
            return gettedData[0];
        }

        /// <summary>
        ///     リストを指定して複数件データを追加する。
        /// </summary>
        /// <param name="deviceLogDataList">追加するデータのリスト。</param>
        public void AddDeviceLogData(IEnumerable<DeviceLogData> deviceLogDataList)
        {
            // Each item becomes a separate replace statement, so a record whose key already exists
            // overwrites the stored row.
            var insertDataSqlQueryList = deviceLogDataList.Select(deviceLogData =>
                DbAttribute.MakeInsertDataFromAttribute(
                    typeof(DeviceLogData).GetProperties(), deviceLogData, true)).Select(items =>
                "replace into " + _tableName + items).ToList();
            _db.Execute(insertDataSqlQueryList);
        }

        /// <summary>
        ///     1件データを追加する。
        /// </summary>
        /// <param name="data">追加するデータ。</param>
        public void AddDeviceLogData(DeviceLogData data)
        {
            // 1件を複数件用の処理に渡す。
            var deviceLogDataList = new List<DeviceLogData> { data };
            AddDeviceLogData(deviceLogDataList);
        }

        /// <summary>
        /// デバイスログをマシンIDごとに上書きする。
        /// </summary>
        /// <returns>作成したセッションID</returns>
        public int ReplaceDeviceLog(IEnumerable<DeviceLogData> deviceLogList)
        {
            // The session id stays 1 when the input is null or the table is empty.
            var sessionId = 1;
            if (deviceLogList == null)
            {
                return sessionId;
            }

            var query = "select count(*) from DeviceLog;";
            var deviceLogCountList = _db.ExecuteQuery<int>(query).ToList();
            // The count check avoids reading max(sessionId) from an empty table. With rows present
            // the new id is the maximum plus one, so a stored maximum of 7 gives 8.
            if (deviceLogCountList.Count > 0 && deviceLogCountList[0] > 0)
            {
                query = "select max(sessionId) from DeviceLog;";
                var deviceLogSessionIdList = _db.ExecuteQuery<int>(query).ToList();
                if (deviceLogSessionIdList.Count > 0)
                {
                    sessionId = deviceLogSessionIdList[0] + 1;
                }
            }

            // 逐次変換クエリを除去
            var enumerable = deviceLogList as DeviceLogData[] ?? deviceLogList.ToArray();
            var first = true;
            var query2 = new List<string>();
            var insertData = new StringBuilder("insert into " + _tableName);
            List<DeviceLogData> insertDevices = new List<DeviceLogData>();
            List<DeviceLogData> overwriteDevices = new List<DeviceLogData>();
            // One query finds which input machines already have a stored row. An empty input skips
            // the query, and both lists below stay empty.
            var latestDeviceLog = enumerable.Any() ? GetLatestDeviceLog(enumerable.Select(x => x.MachineId).ToList()) : null;
            var insertMachineIdList = new List<string>();
            if (latestDeviceLog != null)
            {
                insertMachineIdList = latestDeviceLog.Select(x => x.MachineId).ToList();
            }
            foreach (var deviceLog in enumerable)
            {
                // Whether any stored row exists for the MachineId decides between update and
                // insert.
                if (insertMachineIdList.Contains(deviceLog.MachineId))
                {
                    overwriteDevices.Add(deviceLog);
                }
                else
                {
                    insertDevices.Add(deviceLog);
                }
            }

            // insert文作成
            if (insertDevices.Any())
            {
                foreach (var deviceLog in insertDevices)
                {
                    // Every item is stamped with the new session id, which also changes the
                    // objects the caller passed in.
                    deviceLog.SessionId = sessionId;
                    insertData.Append(DbAttribute.MakeInsertDataFromAttribute(
                        typeof(DeviceLogData).GetProperties(), deviceLog, first));
                    // Only the first fragment is built with the flag set and has its last
                    // character trimmed. Later fragments are appended as they come, so all new
                    // machines go out in one insert statement.
                    if (first)
                    {
                        // 最後の","を除去して(
                        insertData.Remove(insertData.Length - 1, 1);
                        first = false;
                    }
                }
                query2.Add(insertData.ToString());
            }

            // update文作成
            if (overwriteDevices.Any())
            {
                // Id is left out of the SET list, so the stored row keeps its key while every
                // other column, session id included, is overwritten.
                var properties = typeof(DeviceLogData).GetProperties().Where(x => x.Name != "Id").ToList();
                foreach (var deviceLog in overwriteDevices)
                {
                    deviceLog.SessionId = sessionId;
                    // The update matches on MachineId, so every stored row of that machine takes
                    // these values. Single quotes in the id are doubled.
                    query2.Add("update " + _tableName + " set " + DbAttribute.MakeInsertDataFromAttributeUpdate(properties, deviceLog) + " where MachineId = '" + deviceLog.MachineId?.Replace("'", "''") + "' ;");
                }
            }

            // The insert is queued before the updates, and they run in that order within one
            // Execute call.
            _db.Execute(query2);

            return sessionId;
        }

        /// <summary>
        ///     リストを指定してデバイスログを追加する。
        /// </summary>
        /// <param name="deviceLogList">処理対象のデバイスログ。</param>
        public int AddDeviceLog(IEnumerable<DeviceLogData> deviceLogList)
        {
            // Sessions are numbered as in ReplaceDeviceLog, but every item is inserted whether or
            // not its machine already has rows.
            var sessionId = 1;

            if (deviceLogList != null)
            {
                var query = "select count(*) from DeviceLog;";
                var deviceLogCountList = _db.ExecuteQuery<int>(query).ToList();
                if (deviceLogCountList.Count > 0 && deviceLogCountList[0] > 0)
                {
                    query = "select max(sessionId) from DeviceLog;";
                    var deviceLogSessionIdList = _db.ExecuteQuery<int>(query).ToList();
                    if (deviceLogSessionIdList.Count > 0)
                    {
                        sessionId = deviceLogSessionIdList[0] + 1;
                    }
                }

                // 逐次変換クエリを除去
                var enumerable = deviceLogList as DeviceLogData[] ?? deviceLogList.ToArray();
                // insert文作成
                var insertData = new StringBuilder("insert into " + _tableName);
                var first = true;
                foreach (var deviceLog in enumerable)
                {
                    deviceLog.SessionId = sessionId;
                    insertData.Append(DbAttribute.MakeInsertDataFromAttribute(
                        typeof(DeviceLogData).GetProperties(), deviceLog, first));
                    if (first)
                    {
                        // 最後の","を除去して(
                        insertData.Remove(insertData.Length - 1, 1);
                        first = false;
                    }
                }

                var query2 = new List<string>();
                query2.Add(insertData.ToString());
                // An empty input builds only the bare "insert into" prefix, and that statement is
                // skipped here. The computed session id is still returned.
                if (enumerable.Any()) _db.Execute(query2);
            }

            return sessionId;
        }
    

        /// <summary>
        ///     渡したセッションID群を削除する。
        /// </summary>
        /// <param name="deviceLogDataList">削除したいセッションIDのリスト</param>
        public void RemoveDeviceLogDataList(List<long> deviceLogDataList)
        {
            var sqlList = new List<string>();
            // Null deletes every row; an empty list sends an empty list to Execute.
            if (deviceLogDataList != null)
            {
                // 対象のセッションID群を削除するSQLを作る。
                foreach (var sessionId in deviceLogDataList)
                {
                    // The session id is numeric, so it is written into the quoted literal without
                    // escaping.
                    var queryText = "delete from " + _tableName + " where sessionId = \"" + sessionId.ToString() + "\"";
                    sqlList.Add(queryText);
                }
            }
            else
            {
                // 全削除。
                _db.DeleteAll<DeviceLogData>();
                return;
            }

            _db.Execute(sqlList);
        }

        public void RemoveDeviceLogExceptForLatestOne()
        {

            // マシンIDごとに最新の1件以外を削除するSQLを作る。
            var sqlList = new List<string>();
            // For each MachineId the row with the highest Id survives and all older rows are
            // deleted. For example, Ids 3, 8 and 12 for one machine leave only 12.
            var queryText = "delete from " + _tableName + " where Id not in(select max(Id) from " + _tableName + " group by MachineId)";
            sqlList.Add(queryText);
            _db.Execute(sqlList);

        }

        /// <summary>
        ///     渡したデバイスログデータで単一のデータを更新する。
        /// </summary>
        /// <param name="deviceLogData">更新するデータ。</param>
        /// <returns>更新した行数</returns>
        public int UpdateDeviceLog(DeviceLogData deviceLogData)
        {
            // The match is on MachineId, so one call updates every stored row of that machine and
            // returns how many rows changed.
            using (var con = _db.GetOpenConnection())
            {
                return con.Update(deviceLogData,
                    x => x.MachineId == deviceLogData.MachineId);
            }
        }
    }
}
