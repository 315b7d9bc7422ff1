using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.TaskLog;
using Umbrella.DataService.DbAccess;
using Umbrella.DataService.DbManager;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.DiscoveryAutomationManager;
using Umbrella.DataService.NotificationManager;
using Umbrella.DataService.PrintVolumeDataManager;
using Umbrella.DataService.TaskLogManager;
using Xunit;

// The managers share one process-wide semaphore and Dapper's global type handlers.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UmbrellaDataService.Tests
{
    public class DataServiceTests : IDisposable
    {
        /// <summary>
        /// A folder per test instance; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dstest-" + Guid.NewGuid().ToString("N"));
        private readonly string _db;
        private readonly DbAccessApi _api = new DbAccessApi();

        public DataServiceTests()
        {
            Directory.CreateDirectory(_dir);
            _db = Path.Combine(_dir, "umbrella.db");
        }

        public void Dispose()
        {
            // Pooled connections keep the file open, which would make the delete fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private List<string> Columns(string table)
        {
            using (var con = new SQLiteConnection("Data Source=" + _db))
            {
                con.Open();
                // Column 1 of each TABLE_INFO row is the column name.
                using (var cmd = new SQLiteCommand("PRAGMA TABLE_INFO(" + table + ")", con))
                using (var reader = cmd.ExecuteReader())
                {
                    var list = new List<string>();
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(1));
                    }
                    return list;
                }
            }
        }

        private static DeviceData Device(string id, string location)
        {
            return new DeviceData { Serial = id, ModelName = "Model", Location = location, Connected = true };
        }

        [Fact]
        public void OlderFileGetsTheMissingColumnsAndKeepsItsRows()
        {
            using (var con = new SQLiteConnection("Data Source=" + _db))
            {
                con.Open();
                // An older schema with two columns and one row.
                using (var cmd = new SQLiteCommand("CREATE TABLE Device( MachineId TEXT PRIMARY KEY, ModelName TEXT); INSERT INTO Device VALUES('old', 'Old model');", con))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            // Reading brings the table up to the columns DeviceData's attributes list. The
            // existing row must survive.
            var devices = _api.GetDevice(null, _db);

            var expected = Umbrella.Common.Data.Db.DbAttribute.MakeTableItemListFromAttribute(typeof(DeviceData).GetProperties());
            Assert.Equal(expected.OrderBy(x => x), Columns("Device").OrderBy(x => x));
            Assert.Equal("Old model", Assert.Single(devices).ModelName);
        }

        [Fact]
        public void DevicesAreAddedListedUpdatedAndDeleted()
        {
            using (var manager = new DeviceManager(_db))
            {
                // The apostrophes check that values are quoted properly when written.
                manager.AddDevice(new[] { Device("A1", "Room 1"), Device("B2", "O'Neil's desk") });
            }

            // MachineId derives from Serial, so a device built with the same serial gives the
            // stored id.
            string a1 = Device("A1", null).MachineId, b2 = Device("B2", null).MachineId;

            Assert.Equal(new[] { "A1", "B2" }, _api.GetDevice(null, _db).Select(d => d.Serial).OrderBy(x => x));
            // An unknown id is skipped rather than failing the lookup.
            Assert.Equal("O'Neil's desk", Assert.Single(_api.GetDevice(new List<string> { b2, "missing" }, _db)).Location);

            // Only the named Location column is written.
            _api.UpdateDevice(new List<DeviceData> { Device("A1", "Room 9") }, new List<string> { nameof(DeviceData.Location) }, _db);
            Assert.Equal("Room 9", _api.GetDevice(new List<string> { a1 }, _db).Single().Location);

            Assert.True(_api.AddNotificationProfileId(new List<string> { a1 }, "profile-1", _db));
            Assert.Equal(new[] { "profile-1" }, _api.GetDevice(new List<string> { a1 }, _db).Single().NotificationProfiles);

            _api.RemoveDevice(new List<string> { a1 }, _db);
            Assert.Equal("B2", _api.GetDevice(null, _db).Single().Serial);
        }

        [Fact]
        public void TaskLogsAreWrittenAndReadBack()
        {
            // DateTimeOffset equality compares the instant, so the offset read back may differ.
            var started = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(9));
            using (var manager = new TaskLogManager(_db))
            {
                // AddTaskLog returns the number of logs added.
                Assert.Equal(2, manager.AddTaskLog(new[]
                {
                    new TaskLogData { TaskLogId = 1, ProfileName = "first", StartedTime = started },
                    new TaskLogData { TaskLogId = 2, ProfileName = "second", StartedTime = started },
                }));
            }

            var log = Assert.Single(_api.GetTaskLog(new List<long> { 2 }, _db));
            Assert.Equal("second", log.ProfileName);
            Assert.Equal(started, log.StartedTime);
            Assert.Equal(new[] { "first", "second" }, _api.GetTaskLogWithoutDetail(null, _db).Select(x => x.ProfileName));

            _api.RemoveTaskLog(new List<long> { 1 }, _db);
            Assert.Equal(2, _api.GetTaskLog(null, _db).Single().TaskLogId);
        }

        [Fact]
        public void NotificationLogsAreWrittenAndReadBack()
        {
            using (var manager = new NotificationLogManager(_db))
            {
                manager.AddNotificationLog(new NotificationLog { ProfileName = "toner", DeviceId = "A1", Error = "low" });
                manager.AddNotificationLog(new NotificationLog { ProfileName = "paper", DeviceId = "A1", Error = "jam" });

                var all = manager.GetNotificationLogList(null);
                // Logs come back in the order they were added.
                Assert.Equal(new[] { "toner", "paper" }, all.Select(x => x.ProfileName));
                Assert.Equal("jam", manager.GetNotificationLog(all[1].NotificationLogId).Error);
            }
        }

        [Fact]
        public void MaintenancePrunesOldTaskLogsAndVacuums()
        {
            // Period mode with 6 months removes the 7-month-old log and keeps the 5-month-old one.
            var config = new ConfigurationSectionDbMaintenance { Mode = MethodFilter.Period, TaskLogPeriodMonths = 6 };
            using (var manager = new TaskLogManager(_db))
            {
                manager.AddTaskLog(new[]
                {
                    new TaskLogData { TaskLogId = 1, StartedTime = DateTimeOffset.Now.AddMonths(-7) },
                    new TaskLogData { TaskLogId = 2, StartedTime = DateTimeOffset.Now.AddMonths(-5) },
                    new TaskLogData { TaskLogId = 3, StartedTime = DateTimeOffset.Now },
                });
                manager.MaintenanceTaskLog(config);
                Assert.Equal(new long?[] { 2, 3 }, manager.GetTaskLog().Select(x => x.TaskLogId));

                // Number mode with a maximum of 1 keeps only the newest log, id 3.
                config.Mode = MethodFilter.Number;
                config.TaskLogMaxNumber = 1;
                manager.MaintenanceTaskLog(config);
                Assert.Equal(new long?[] { 3 }, manager.GetTaskLog().Select(x => x.TaskLogId));
            }

            using (var manager = new PrintVolumeDataManager(_db))
            {
                // Print volume maintenance must run on the same config without throwing.
                manager.MaintenancePrintVolume(config);
            }
            using (var db = new DbManager(_db))
            {
                // Vacuum returns 0 on success.
                Assert.Equal(0, db.Vacuum());
            }
        }

        [Fact]
        public void DiscoveryAutomationRowsAreRemovedByTheirIds()
        {
            // As 010's AutoConfigurationHelper removes the rules it converted: the given delete
            // quotes the id in double quotes.
            using (var manager = new DiscoveryAutomationManager(_db))
            {
                manager.AddDiscoveryAutomationData(new[] { new DiscoveryAutomationData { DiscoveryAutomationId = 1, Name = "a" }, new DiscoveryAutomationData { DiscoveryAutomationId = 2, Name = "b" } });
                manager.RemoveDiscoveryAutomationDataList(new List<long> { 1 });
                Assert.Equal("b", Assert.Single(manager.GetDiscoveryAutomationDataList()).Name);
            }
        }

        [Fact]
        public void MissingDatabaseFolderGivesTheCodesErrorResults()
        {
            var path = Path.Combine(_dir, "no-such-folder", "umbrella.db");

            // Each call reports the missing folder in its own way: null, false, or
            // ArgumentNullException.
            Assert.Null(_api.GetTaskLog(new List<long> { 1 }, path));
            Assert.False(_api.SetUsbLocationContact(new List<string> { "A1" }, "here", "me", path));
            Assert.Throws<ArgumentNullException>(() => _api.GetDevice(null, path));
        }
    }
}
