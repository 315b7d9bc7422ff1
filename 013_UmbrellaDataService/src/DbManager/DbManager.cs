/*
 * Wraps one SQLite database file: it builds a connection string that carries a password, creates
 * or extends tables from attribute-marked types, and runs reads, inserts, deletes and raw SQL
 * through Dapper and DeclarativeSql. Each data method takes the machine-wide DbSemaphore, opens a
 * fresh connection through GetOpenConnection, does its work, disposes the connection and releases
 * the semaphore in finally, so no connection lives between calls. The semaphore has a count of one
 * and is not reentrant, so these methods must not run while the caller already holds it. Most
 * failures are logged and turned into null, zero or false; Vacuum lets them through.
 */
using Dapper;
using DeclarativeSql;
using DeclarativeSql.Dapper;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace Umbrella.DataService.DbManager
{
    /// <summary>
    /// Stores DateTimeOffset as invariant-culture text and reads it back. The column value is cast
    /// to string, so the column is expected to hold text; text that does not parse gives
    /// default(DateTimeOffset) instead of an error.
    /// </summary>
    public class DateTimeOffsetTypeHandler : SqlMapper.TypeHandler<DateTimeOffset>
    {
        public override DateTimeOffset Parse(object value)
        {
            return DateTimeOffset.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset result)
                ? result
                : default(DateTimeOffset);
        }

        public override void SetValue(IDbDataParameter parameter, DateTimeOffset value)
        {
            // The default invariant format keeps the offset and whole seconds only, so fractions
            // of a second do not survive a round trip through Parse.
            parameter.Value = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class DbManager : IDisposable
    {
        ///<summary>
        /// Db File Path
        /// </summary>
        private string _dataSource;

        /// <summary>
        /// Connection string with no password part, kept so ChangePassword can rebuild _dataSource
        /// from it.
        /// </summary>
        private readonly string _backupDataSource;

        private readonly SQLiteConnection _conn = new SQLiteConnection();

        public DbManager(string dataSource, string password = null)
        {
            _dataSource = "Data Source=" + dataSource;
            _backupDataSource = _dataSource;
            // The constructor never builds a password-free string: a null or empty password is
            // replaced by the value from AppInfo.GetDbName().
            if (!string.IsNullOrEmpty(password))
            {
                _dataSource += ";password=" + password;
            }
            else
            {
                //special password
                _dataSource += ";password=" + AppInfo.GetDbName();
            }
            // SqlMapper is static, so the handler applies process-wide to every DateTimeOffset
            // Dapper maps, not only to this instance; each new DbManager registers it again.
            SqlMapper.AddTypeHandler(new DateTimeOffsetTypeHandler());
        }

        /// <summary>
        /// Returns false when T has no table name or any step throws, and true once the table
        /// exists and any missing columns have been sent.
        /// </summary>
        public bool CreateTable<T>()
        {
            try
            {
                var table = DbAttribute.GetTableName<T>();

                //CreateTable
                if (table == null)
                {
                    return false;
                }

                var tableSqlItems = DbAttribute.MakeTableItemFromAttribute(typeof(T).GetProperties());
                // Example: if the items render as "(Id INTEGER, Age INTEGER DEFAULT 0)", the
                // statement is "CREATE TABLE IF NOT EXISTS T(Id INTEGER, Age INTEGER DEFAULT 0);".
                var createTableAttributesCmdStr = "CREATE TABLE IF NOT EXISTS " + table + tableSqlItems + ";";
                var sqlList = new List<string> { createTableAttributesCmdStr };
                ExecuteWithoutTransaction(sqlList);

                //Add Column from attribute
                var tableCmd = "PRAGMA TABLE_INFO(" + table + ")";
                var addColumnNotExistsItem = CheckIfColumnNotExists(tableCmd, DbAttribute.MakeTableItemListFromAttribute(typeof(T).GetProperties()));
                if (addColumnNotExistsItem.Any() == false)
                {
                    return true;
                }

                var addTableItemList = new List<string>();
                // Splitting on commas and closing parentheses gives one piece per column
                // definition. In the example the pieces are "CREATE TABLE IF NOT EXISTS T(Id
                // INTEGER", " Age INTEGER DEFAULT 0" and ";".
                var itemList = createTableAttributesCmdStr.Split(new[] { ',', ')' });
                addColumnNotExistsItem.ForEach(x =>
                {
                    // NOTE:assumes that default constraint ():
                    string strSql;
                    // A piece matches only if it begins with space, name, space, so a missing Age
                    // gives "ALTER TABLE T ADD COLUMN Age INTEGER DEFAULT 0;". The first column's
                    // piece starts with the CREATE text and never matches, so that column is added
                    // by name alone.
                    var findItem = itemList.FirstOrDefault(y => y.IndexOf(" " + x + " ", StringComparison.Ordinal) == 0);

                    if (findItem != null)
                    {
                        strSql = "ALTER TABLE " + table + " ADD COLUMN" + findItem + ";";
                    }
                    else
                    {
                        strSql = "ALTER TABLE " + table + " ADD COLUMN " + x + ";";
                    }

                    addTableItemList.Add(strSql);
                });

                // Execute runs the ALTER statements in one transaction and logs any that fail
                // without stopping.
                Execute(addTableItemList);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "CreateTable Exception Error :" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Dropping a table that does not exist throws inside the try and is only logged.
        /// </summary>
        public void RemoveTable(string table)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var conn = this.GetOpenConnection())
                {
                    var strSql = "drop table " + table + ";";
                    conn.Execute(strSql);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "RemoveTable Exception Error :" + ex.Message);
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        /// <summary>
        /// Check if column not exists
        /// </summary>
        /// <param name="tableCmd"></param>
        /// <param name="columnList"></param>
        /// <returns>columnList is not exists items</returns>
        private List<string> CheckIfColumnNotExists(string tableCmd, List<string> columnList)
        {
            try
            {
                DbSemaphore.WaitOne();
                // This opens its own connection from _dataSource instead of calling
                // GetOpenConnection, so the double-quote option is not set here.
                using (var conn = new SQLiteConnection(this._dataSource))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = tableCmd;
                        var dataReader = cmd.ExecuteReader();
                        //Name Column Ordinal
                        var nameColumnOrdinal = dataReader.GetOrdinal("Name");
                        while (dataReader.Read())
                        {
                            var columnItem = dataReader.GetString(nameColumnOrdinal);
                            if (columnList.Contains(columnItem))
                            {
                                columnList.Remove(columnItem);
                            }
                        }
                    }
                }
                return columnList;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "CheckIfColumnNotExists Exception Error :" + ex.Message);
            }
            finally
            {
                DbSemaphore.Release();
            }

            return null;
        }

        ~DbManager()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path touches _conn. The connections the other methods open are
        /// disposed by their own using blocks.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _conn?.Dispose();
            }
        }

        /// <summary>
        /// Each call returns a new open connection that the caller owns and must dispose. It does
        /// not take DbSemaphore: the methods here take it first, and outside callers wrap their use
        /// in DbSemaphoreWait and DbSemaphoreRelease.
        /// </summary>
        public IDbConnection GetOpenConnection()
        {
            var connection = new SQLiteConnection(this._dataSource);
            connection.Open();
            // The statements put values in double quotes, which this SQLite build reads as column
            // names unless double-quoted strings are turned on.
            connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_DQS_DML, true);
            return connection;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the query fails.
        /// </summary>
        public IEnumerable<T> GetAll<T>()
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var db = this.GetOpenConnection())
                {
                    return db.Select<T>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "GetAll Exception Error :" + ex.Message);
                return null;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns the deleted row count, or 0 on failure, which looks the same as an empty table.
        /// </summary>
        public int DeleteAll<T>()
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var db = this.GetOpenConnection())
                {
                    return db.Delete<T>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "DeleteAll Exception Error :" + ex.Message);
                return 0;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        /// <summary>
        /// Complete is reached only when BulkInsert succeeds; if anything throws, the catch returns
        /// 0.
        /// </summary>
        public int Insert<T>(IEnumerable<T> list)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var db = this.GetOpenConnection())
                {
                    using (var transaction = db.StartTransaction())
                    {
                        var count = transaction.BulkInsert(list);
                        transaction.Complete();
                        return count;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "Insert Exception Error :" + ex.Message);
                return 0;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        public int Insert<T>(T data)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var db = this.GetOpenConnection())
                {
                    return db.Insert(data);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "Insert Exception Error :" + ex.Message);
                return 0;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        public ulong Count<T>()
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var db = this.GetOpenConnection())
                {
                    return db.Count<T>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "Count Exception Error :" + ex.Message);
                return 0;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs the statements in order on one connection and transaction. A failing statement is
        /// logged and skipped, and Complete is still called, so the statements that ran are kept.
        /// An empty list runs nothing.
        /// </summary>
        public void Execute(IEnumerable<string> sqlList)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var db = this.GetOpenConnection())
                using (var transaction = db.StartTransaction())
                {
                    foreach (var item in sqlList)
                    {
                        try
                        {
                            transaction.Execute(item);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(LogCategory.DataBase, "Execute Exception Error :" + ex.Message);
                        }
                    }
                    transaction.Complete();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "Execute Exception Error :" + ex.Message);
            }
            finally
            {
                DbSemaphore.Release();
            }
        }
        /// <summary>
        /// Each statement takes effect on its own, with no transaction. A failure does not stop the
        /// loop and is not logged, but it makes the result false; for example, three statements
        /// where the second fails all run and return false.
        /// </summary>
        public bool ExecuteWithoutTransaction(IEnumerable<string> sqlList)
        {
            try
            {
                DbSemaphore.WaitOne();
                var ret = true;
                using (var db = this.GetOpenConnection())
                {
                    foreach (var item in sqlList)
                    {
                        try
                        {
                            db.Execute(item);
                        }
                        catch (Exception)
                        {
                            ret = false;
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "ExecuteWithoutTransaction Exception Error :" + ex.Message);
                return false;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        public IEnumerable<T> ExecuteQuery<T>(string strSql)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var conn = this.GetOpenConnection())
                {
                    // Dapper's Query buffers rows by default, so the result is filled before the
                    // using block closes the connection.
                    return conn.Query<T>(strSql);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "ExecuteQuery Exception Error :" + ex.Message);
                return null;
            }
            finally
            {
                DbSemaphore.Release();
            }
        }
        /// <summary>
        /// Rekeys the file this instance uses, then rebuilds _dataSource. A null or empty
        /// newPassword leaves no password in the string, unlike the constructor's fallback. If the
        /// rekey throws, the rebuild is skipped and the old password stays.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var conn = new SQLiteConnection(this._dataSource))
                {
                    conn.Open();
                    conn.ChangePassword(newPassword);
                }

                //Recreate connection
                _dataSource = _backupDataSource;
                if (!string.IsNullOrEmpty(newPassword))
                {
                    _dataSource += ";password=" + newPassword;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "ChangePassword Exception Error :" + ex.Message);
            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        /// <summary>
        /// Opens the file at the given path with no password in the connection string, then rekeys
        /// it; this instance's _dataSource is left unchanged.
        /// </summary>
        public void ChangePassword(string dataSource, string newPassword)
        {
            try
            {
                DbSemaphore.WaitOne();
                using (var conn = new SQLiteConnection("Data Source=" + dataSource))
                {
                    conn.Open();
                    conn.ChangePassword(newPassword);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "ChangePassword Exception Error :" + ex.Message);
            }
            finally
            {
                DbSemaphore.Release();
            }
        }
        /// <summary>
        /// Returns true only when opening with the password and rekeying to that same password both
        /// succeed, which leaves the key as it was. Any exception is logged and gives false.
        /// </summary>
        public bool CheckPassword(string dataSource, string password)
        {
            try
            {
                DbSemaphore.WaitOne();
                var datasourcre = "Data Source=" + dataSource;
                if (!string.IsNullOrEmpty(password))
                {
                    datasourcre += ";password=" + password;
                }
                using (var conn = new SQLiteConnection(datasourcre))
                {
                    conn.Open();
                    conn.ChangePassword(password);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.DataBase, "ChangePassword Exception Error :" + ex.Message);
            }
            finally
            {
                DbSemaphore.Release();
            }

            return false;
        }

        /// <summary>
        /// There is no catch here, so a failure reaches the caller after finally releases the
        /// semaphore. VACUUM rebuilds the whole file, so the lock is held until it finishes.
        /// </summary>
        public int Vacuum()
        {
            try
            {
                DbSemaphore.WaitOne();

                using (var conn = new SQLiteConnection(_dataSource))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand("VACUUM", conn))
                    {
                        return cmd.ExecuteNonQuery();
                    }
                }

            }
            finally
            {
                DbSemaphore.Release();
            }
        }

        /// <summary>
        /// These let other classes hold the same lock around their own GetOpenConnection work. Each
        /// wait needs exactly one release. Calling a DbManager method in between blocks on the lock
        /// the caller already holds.
        /// </summary>
        public static void DbSemaphoreWait()
        {
            DbSemaphore.WaitOne();
        }

        public static void DbSemaphoreRelease()
        {
            DbSemaphore.Release();
        }
    }
}
