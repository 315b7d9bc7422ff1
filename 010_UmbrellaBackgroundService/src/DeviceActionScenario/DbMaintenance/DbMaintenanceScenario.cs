/*
 * Runs optional database maintenance: it prunes print-volume data, task-log data, or both, as the
 * configuration says, then vacuums the database. The synchronous database work runs on a
 * thread-pool task. Each manager is opened on dbPath and disposed before the next one opens. Any
 * exception is caught and logged with its message only, so the caller's task never faults.
 */
using System;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.DataService.DbManager;
using Umbrella.DataService.PrintVolumeDataManager;
using Umbrella.DataService.TaskLogManager;

namespace Umbrella.BackgroundService.DeviceActionScenario.DbMaintenance
{
    public static class DbMaintenanceScenario
    {
        public static async Task MaintenancePrintVolumeAndTaskLogAsync(ConfigurationSectionDbMaintenance configDbMaintenance, string dbPath)
        {
            try
            {
                if (!configDbMaintenance.Enable)
                {
                    return;
                }

                // If both sub-switches are off, the method returns before the vacuum, so no vacuum
                // runs either.
                if (!configDbMaintenance.PrintVolumeEnable && !configDbMaintenance.TaskLogEnable)
                {
                    return;
                }

                // An exception thrown inside this lambda surfaces at the await and reaches the
                // catch below. A failure in print-volume pruning therefore skips the task-log step
                // and the vacuum.
                await Task.Run(() =>
                {
                    if (configDbMaintenance.PrintVolumeEnable)
                    {
                        Logger.Debug(LogCategory.Database, @"Start PrintVolume Maintenance");
                        using (var printVolumeDataManager = new PrintVolumeDataManager(dbPath))
                        {
                            printVolumeDataManager.MaintenancePrintVolume(configDbMaintenance);
                            Logger.Debug(LogCategory.Database, @"End PrintVolume Maintenance");
                        }
                    }

                    if (configDbMaintenance.TaskLogEnable)
                    {
                        Logger.Debug(LogCategory.Database, @"Start TaskLog Maintenance");
                        using (var taskLogManager = new TaskLogManager(dbPath))
                        {
                            taskLogManager.MaintenanceTaskLog(configDbMaintenance);
                            Logger.Debug(LogCategory.Database, @"End TaskLog Maintenance");
                        }
                    }

                    // Runs whenever at least one pruning flag is set, after whichever pruning
                    // steps ran.
                    using (var dbManager = new DbManager(dbPath))
                    {
                        dbManager.Vacuum();
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Database, @"DB Maintenance Failed : " + e.Message);
            }
            
        }
    }
}
