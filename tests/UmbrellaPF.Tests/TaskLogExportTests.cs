using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using Xunit;
using TaskLogListExport = Umbrella.PF.BusinessLogic.TaskLogListExport.TaskLogListExport;

namespace UmbrellaPF.Tests
{
    public class TaskLogExportTests
    {
        /// <summary>
        /// CommentText holds the serialized ActionParameter the export reads the setting file from.
        /// The times carry offset zero; the expected row shows them as 07:08 and 07:09.
        /// </summary>
        private static TaskLogData Task(TaskStatus status, string settingFile, string serial) => new TaskLogData
        {
            Status = status,
            IsRemoteTask = true,
            ActionTypeMainId = DeviceActionScenarioData.ActionType.ApplyDeviceSetting,
            ActionTypeSubId = (int)DeviceActionScenarioData.ApplyDeviceSettingType.DeviceSettingFile,
            CommentText = JsonUtil.Serialize(new ActionParameter
            {
                InstantTask = new InstantTask { DeviceActionCommon = new DeviceActionCommon { ApplyDeviceSettingFile = new ApplyDeviceSettingFile { SettingFile = settingFile } } }
            }),
            StartedTime = new DateTimeOffset(2024, 5, 6, 7, 8, 0, TimeSpan.Zero),
            FinishedTime = new DateTimeOffset(2024, 5, 6, 7, 9, 0, TimeSpan.Zero),
            DeviceResults = new List<DeviceResult> { new DeviceResult { Result = CallbackResult.Success, MachineInfo = new MachineInfo { ModelName = "MFC-STANDIN", SerialNo = serial } } },
        };

        [Fact]
        public async System.Threading.Tasks.Task FinishedTasksAreWrittenAsCsvRows()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                var path = Path.Combine(dir, "tasklog.csv");
                // The semicolon delimiter and this date format must show up in the expected header
                // and row.
                var preferences = new ConfigurationSectionPreferences { CsvDelimiter = ConfigurationSectionPreferences.Delimiter.Semicolon, DateFormat = "yyyy-MM-dd HH:mm" };
                var settingFile = Path.Combine(dir, "office.json");
                // Header plus one row means the Attention task is not written; only the Completed
                // one is.
                var tasks = new List<TaskLogData>
                {
                    Task(TaskStatus.Completed, settingFile, "E00000001"),
                    Task(TaskStatus.Attention, settingFile, "E00000002"),
                };

                var (ok, message) = await new TaskLogListExport().DoTaskLogListExport(preferences, tasks, path);

                Assert.True(ok, message);
                var bytes = File.ReadAllBytes(path);
                // The file starts with the UTF-8 byte order mark.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
                // Reading as UTF-8 drops the byte order mark, so the header compares as plain
                // text.
                var lines = File.ReadAllLines(path, Encoding.UTF8);
                Assert.Equal(2, lines.Length);
                Assert.Equal("Task;Subtask;Status;Started;Finished;Task file path;Model name;Serial number", lines[0]);
                // a remote task shows only the file name; the row takes the device's own result
                Assert.Equal($"Deploy;;Success;2024-05-06 07:08;2024-05-06 07:09;office.json;MFC-STANDIN;E00000001", lines[1]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task UnwritablePathIsReportedAsFailure()
        {
            // The random folder is never created, so the "missing" parent does not exist and the
            // write must fail.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing", "tasklog.csv");
            var tasks = new List<TaskLogData> { Task(TaskStatus.Completed, "a.json", "E00000001") };

            var (ok, message) = await new TaskLogListExport().DoTaskLogListExport(new ConfigurationSectionPreferences(), tasks, path);

            Assert.False(ok);
            Assert.False(string.IsNullOrEmpty(message));
            // A failed export leaves no file behind.
            Assert.False(File.Exists(path));
        }
    }
}
