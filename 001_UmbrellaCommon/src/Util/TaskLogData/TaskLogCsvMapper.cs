/*
 * Builds a CsvHelper class map that binds the eight string properties of TaskLogDataResult to
 * named, ordered CSV columns. The header list drives the loop: each known header text maps one
 * property, becomes that column's name and receives the next index, so list order is column order.
 */
using CsvHelper.Configuration;
using System.Collections.Generic;

namespace Umbrella.Common.Util.TaskLogData
{
    public static class TaskLogDataMapper
    {
        public static ClassMap<TaskLogDataResult> CreateTaskLogMapper()
        {
            List<string> headerString = new List<string>()
            {
                "Task",
                "Subtask",
                "Status",
                "Started",
                "Finished",
                "Task file path",
                "Model name",
                "Serial number",
            };

            var mapper = new DefaultClassMap<TaskLogDataResult>();
            // Incremented before use, so indexes run from 1 to 8 ("Task" is 1, "Serial number" is
            // 8) and index 0 is never assigned.
            int index = 0;

            foreach (var it in headerString)
            {
                // A list entry without a matching case maps nothing and does not consume an index.
                switch (it)
                {
                    case "Task":
                        mapper.Map(d => d.TaskType, true).Index(++index).Name(it);
                        break;
                    case "Subtask":
                        mapper.Map(d => d.SubTaskType, true).Index(++index).Name(it);
                        break;
                    case "Status":
                        mapper.Map(d => d.TaskStatus, true).Index(++index).Name(it);
                        break;
                    case "Started":
                        mapper.Map(d => d.StartTime, true).Index(++index).Name(it);
                        break;
                    case "Finished":
                        mapper.Map(d => d.FinishTime, true).Index(++index).Name(it);
                        break;
                    case "Task file path":
                        mapper.Map(d => d.AppliedFilePath, true).Index(++index).Name(it);
                        break;
                    case "Model name":
                        mapper.Map(d => d.ModelName, true).Index(++index).Name(it);
                        break;
                    case "Serial number":
                        mapper.Map(d => d.SerialNumber, true).Index(++index).Name(it);
                        break;
                }
            }

            return mapper;
        }
    }

    /// <summary>
    /// One CSV row; times and status stay as text, so no parsing or date conversion happens when
    /// rows are read or written.
    /// </summary>
    public class TaskLogDataResult
    {
        public string TaskType { get; set; }

        public string SubTaskType { get; set; }

        public string TaskStatus { get; set; }

        public string StartTime { get; set; }

        public string FinishTime { get; set; }

        public string AppliedFilePath { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }
    }
}
