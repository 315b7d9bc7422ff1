/*
 * Exports a task-log list to a CSV file by passing the preferences, list and path to the
 * control-layer exporter and returning its (bool, string) result unchanged.
 */
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.TaskLog;
using Umbrella.PF.Control.TaskLogListExport;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Umbrella.PF.BusinessLogic.TaskLogListExport
{
    public class TaskLogListExport
    {
        public async Task<(bool, string)> DoTaskLogListExport(
            ConfigurationSectionPreferences preferences,
            List<TaskLogData> taskLogList,
            string filePath)
        {
            return await global::Umbrella.PF.Control.TaskLogListExport.TaskLogListExport.TaskLogListExportToCsv(preferences, taskLogList, filePath).ConfigureAwait(false);
        }
    }
}
