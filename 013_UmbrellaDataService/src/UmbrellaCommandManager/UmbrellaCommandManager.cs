using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.UmbrellaCommandManager
{
    /// <summary>
    /// Each instance opens its own DbManager on the database file and must be disposed to release
    /// it.
    /// </summary>
    public class UmbrellaCommandManager : IDisposable
    {
        private readonly DbManager.DbManager _db;

        public string TableName { get; }

        /// <summary>
        /// A null or empty path falls back to AppInfo.DbFileName; the table is created here so
        /// later calls can assume it exists.
        /// </summary>
        public UmbrellaCommandManager(string dataSourcePath = null, string password = null)
        {
            string dataSource = AppInfo.DbFileName;

            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                dataSource = dataSourcePath;
            }

            _db = new DbManager.DbManager(dataSource, password);
            _db.CreateTable<UmbrellaCommand>();

            TableName = DbAttribute.GetTableName<UmbrellaCommand>();
        }

        ~UmbrellaCommandManager()
        {
            // Finalizer needs for Db properly released
            Dispose(false);
        }

        /// <summary>
        /// A destructor that is called by user
        /// </summary>
        public void Dispose()
        {
            // Dispose = Explicit release. Call before instance is freed by garbage collector.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit path disposes _db; the finalizer path leaves it alone because other
        /// managed objects may already be finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // if argument is True, explicit release, so disposable object is released explicitly
            // if argument is False, call from finalizer       
            if (disposing)
            {
                _db?.Dispose();
            }
        }


        // Get list
        public List<UmbrellaCommand> GetUmbrellaCommandList()
        {
            return _db.GetAll<UmbrellaCommand>().ToList();
        }

        public int AddUmbrellaCommandData(UmbrellaCommand data)
        {
            return _db.Insert(data);
        }

        /// <summary>
        /// Deletes every queued command; there is no removal of single commands.
        /// </summary>
        public void RemoveUmbrellaCommandList()
        {
            _db.DeleteAll<UmbrellaCommand>();
        }
    }
}
