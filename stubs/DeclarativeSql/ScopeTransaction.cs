// Stand-in for DeclarativeSql's transaction scope: StartTransaction opens a transaction on the
// connection; Complete commits it, and disposing it without Complete rolls it back.
using System;
using System.Data;
using Dapper;

namespace DeclarativeSql
{
    public sealed class ScopeTransaction : IDisposable
    {
        private bool _completed;

        public IDbConnection Connection { get; }
        public IDbTransaction Transaction { get; }

        internal ScopeTransaction(IDbConnection connection)
        {
            Connection = connection;
            Transaction = connection.BeginTransaction();
        }

        public int Execute(string sql, object param = null)
        {
            return Connection.Execute(sql, param, Transaction);
        }

        public void Complete()
        {
            Transaction.Commit();
            _completed = true;
        }

        public void Dispose()
        {
            if (!_completed)
            {
                Transaction.Rollback();
            }
            Transaction.Dispose();
        }
    }

    public static class TransactionExtensions
    {
        public static ScopeTransaction StartTransaction(this IDbConnection connection)
        {
            return new ScopeTransaction(connection);
        }
    }
}
