/*
 * Records daily page counts per printer in the PrintVolume table and reads them back for a date
 * range. AddPrintVolume turns connected DeviceData into rows written by one replace statement.
 * GetPrintVolumeList returns each machine's first and last rows within a range.
 * MaintenancePrintVolume prunes the table by age or by row count, as its configuration says. Dates
 * are compared with PrintDateId as yyyyMMdd strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Dapper;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.PrintVolume;
using Umbrella.Common.Util;
using Umbrella.DataService.DbManager;
using Umbrella.Common.Data.Db;

namespace Umbrella.DataService.PrintVolumeDataManager
{
    public class PrintVolumeDataManager : IDisposable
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
        public PrintVolumeDataManager(
            string dataSourcePath = null,
            string password = null)
        {
            var dbPath = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath)) dbPath = dataSourcePath;
            _db = new DbManager.DbManager(dbPath, password);
            _db.CreateTable<PrintVolumeData>();
            _tableName = DbAttribute.GetTableName<PrintVolumeData>();
        }

        /// <summary>
        /// The finalizer passes false, which disposes nothing; the DbManager is released only by an
        /// explicit Dispose call.
        /// </summary>
        ~PrintVolumeDataManager()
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
        ///     PrintVolumeに追加する。重複する情報は上書きする。
        ///     （その日にちの総枚数、カラー、モノクロページ数）
        /// </summary>
        /// <param name="devices">検出した全プリンター</param>
        public void AddPrintVolume(IEnumerable<DeviceData> devices)
        {
            // Disconnected devices are dropped, and when none are left no SQL runs at all.
            var connectedDeviceList = devices.Where(x => x.Connected).ToList();
            if (connectedDeviceList.Count == 0) return;

            // The day of each row comes from the device's LastUpdateDateString, not from the
            // current time.
            var printVolumeDataList = connectedDeviceList.Select(d => new PrintVolumeData
            {
                MachineId = d.MachineId,
                DateString = d.LastUpdateDateString,
                TotalPageCount = d.TotalPageCount,
                ColorPageCount = d.ColorPageCount,
                MonochromePageCount = d.MonochromePageCount
            }).ToList();
            var sqlText = new StringBuilder("replace into " + _tableName);
            var isFirst = true;
            foreach (var data in printVolumeDataList)
            {
                sqlText.Append(
                    DbAttribute.MakeInsertDataFromAttribute(typeof(PrintVolumeData).GetProperties(), data, isFirst)
                );
                // Only the first fragment is built with the flag set and has its last character
                // trimmed, so every row goes into one replace statement.
                if (isFirst)
                {
                    // 最後の","を除去して(
                    sqlText.Remove(sqlText.Length - 1, 1);
                    isFirst = false;
                }
            }

            var sqlList = new List<string> { sqlText.ToString() };
            _db.Execute(sqlList);
        }

        /// <summary>
        ///  指定した期間のプリントボリュームのデータリストを取得する
        /// </summary>
        public List<PrintVolumeData> GetPrintVolumeList(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            try
            {
                DbManager.DbManager.DbSemaphoreWait();
                // For each MachineId the subquery takes the earliest and latest PrintDateId within
                // the range, and the join returns the rows on those two dates. Rows on days 5, 10
                // and 28 of a month-long range give the day-5 and day-28 rows, and a single row
                // gives one. The fixed-width yyyyMMdd format makes string order match date order.
                var query =
                    string.Format(
                        "select PV.*  from (Select MachineId, Max(PrintDateId)EndDate, Min(PrintDateId)StartDate from PrintVolume " +
                        " where('{0:yyyyMMdd}' <= PrintDateId And PrintDateId <= '{1:yyyyMMdd}') group by MachineId) as DateInfo " +
                        " inner join PrintVolume PV on PV.PrintDateId in(DateInfo.StartDate, DateInfo.EndDate) and DateInfo.MachineId = PV.MachineId",
                        startDate, endDate);

                using (var con = _db.GetOpenConnection())
                {
                    var gettedData = con.Query<PrintVolumeData>(query).ToList();

                    // With no rows the code falls through to an empty list, so callers never
                    // receive null.
                    if (gettedData.Any()) return gettedData;
                }
            }

            finally
            {
                DbManager.DbManager.DbSemaphoreRelease();
            }

            return new List<PrintVolumeData>();
        }

        /// <summary>
        ///     指定した期間または、データ件数以降のデータの削除を行う。
        /// </summary>
        /// <param name="configDbMaintenance">SQLiteのメンテナンス設定値</param>
        public void MaintenancePrintVolume(ConfigurationSectionDbMaintenance configDbMaintenance)
        {
            string query;

            // Period mode deletes by age, and any other mode deletes by count.
            if (configDbMaintenance.Mode == MethodFilter.Period)
            {
                // Months are subtracted from the current time. A setting of 6 deletes every row
                // whose PrintDateId is earlier than the same day six months ago.
                var period = DateTimeOffset.Now.AddMonths(configDbMaintenance.PrintVolumePeriodMonths * -1);
                query = string.Format("delete from {0} where PrintDateId < '{1:yyyyMMdd}'",
                    _tableName, period);
            }
            else
            {
                // Keeps the PrintVolumeMaxNumber rows with the newest PrintDateId across all
                // machines together, not per machine, and deletes every other row. Rows tied on
                // the date at the limit are kept or dropped in whatever order the query returns
                // them.
                query = string.Format(
                    "delete from {0} where(PrintDateId, MachineId) not in (select PrintDateId, MachineId from {1} " +
                    "order by PrintDateId desc limit {2})",
                    _tableName, _tableName, configDbMaintenance.PrintVolumeMaxNumber
                );
            }

            var sqlList = new List<string>
            {
                query
            };
            _db.Execute(sqlList);
        }
    }
}
