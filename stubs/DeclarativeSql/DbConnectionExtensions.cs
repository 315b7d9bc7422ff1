// Stand-in for DeclarativeSql.Dapper's IDbConnection extensions: builds the SQL from the entity's
// [Table]/[NotMapped] attributes and runs it through Dapper with the values as parameters.
// Update and Delete without a predicate touch every row, as in the package.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Dapper;

namespace DeclarativeSql.Dapper
{
    public static class DbConnectionExtensions
    {
        public static IReadOnlyList<T> Select<T>(this IDbConnection connection)
        {
            return connection.Query<T>(TableInfo.Of<T>().SelectSql).AsList();
        }

        public static IReadOnlyList<T> Select<T>(this IDbConnection connection, Expression<Func<T, bool>> predicate)
        {
            var parameters = new Dictionary<string, object>();
            var sql = TableInfo.Of<T>().SelectSql + " where " + WhereClause.Build(predicate, parameters);
            return connection.Query<T>(sql, new DynamicParameters(parameters)).AsList();
        }

        public static ulong Count<T>(this IDbConnection connection)
        {
            return connection.ExecuteScalar<ulong>("select count(*) from " + TableInfo.Of<T>().Name);
        }

        public static int Insert<T>(this IDbConnection connection, T data)
        {
            return connection.Execute(TableInfo.Of<T>().InsertSql, data);
        }

        public static int BulkInsert<T>(this ScopeTransaction transaction, IEnumerable<T> data)
        {
            var sql = TableInfo.Of<T>().InsertSql;
            // Runs one insert statement per row; the package sends all rows in a single multi-row
            // insert.
            return data.Sum(x => transaction.Execute(sql, x));
        }

        public static int Update<T>(this IDbConnection connection, T data)
        {
            return connection.Execute(TableInfo.Of<T>().UpdateSql, data);
        }

        public static int Update<T>(this IDbConnection connection, T data, Expression<Func<T, bool>> predicate)
        {
            var where = new Dictionary<string, object>();
            var sql = TableInfo.Of<T>().UpdateSql + " where " + WhereClause.Build(predicate, where);
            var parameters = new DynamicParameters(data);
            parameters.AddDynamicParams(where);
            return connection.Execute(sql, parameters);
        }

        public static int Delete<T>(this IDbConnection connection)
        {
            return connection.Execute("delete from " + TableInfo.Of<T>().Name);
        }
    }
}
