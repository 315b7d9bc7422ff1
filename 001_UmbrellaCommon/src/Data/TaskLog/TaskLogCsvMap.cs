/*
 * Maps TaskLogData records to CSV columns for CsvHelper, each column named after the property it
 * carries. Most members are written with CsvHelper's default conversion for their type.
 * ActionTypeSubId is turned into a sub-type name picked by the record's ActionTypeMainId.
 * DeviceResultString is passed through its own converter unchanged.
 */
using System;
using CsvHelper.Configuration;
using Umbrella.Common.Data.DeviceActionScenario;

namespace Umbrella.Common.Data.TaskLog
{
    /// <summary>
    /// The map takes effect only once it is registered with a CsvHelper configuration or context;
    /// without that, CsvHelper maps TaskLogData members automatically.
    /// </summary>
    public sealed class TaskLogCsvMap : ClassMap<TaskLogData>
    {
        public TaskLogCsvMap()
        {
            Map(x => x.TaskLogId)
                .Index(0)
                .Name("TaskLogId");

            Map(x => x.DeviceActionScenarioId)
                .Index(0)
                .Name("DeviceActionScenarioId");

            Map(x => x.ApplicationId)
                .Index(0)
                .Name("ApplicationId");

            // The main type is an enum, so CsvHelper's default enum conversion writes its member
            // name rather than the number.
            Map(x => x.ActionTypeMainId)
                .Index(0)
                .Name("ActionTypeMainId");

            // A sub id is only a number whose meaning depends on the main type, so it is cast to
            // that main type's sub-type enum and written as the member name. A value with no
            // matching member is printed as digits, because Enum.ToString falls back to the
            // numeric value. This converter takes the whole record, so it is used when writing.
            Map(m => m.ActionTypeSubId).ConvertUsing(x =>
            {
                switch (x.ActionTypeMainId)
                {
                    case DeviceActionScenarioData.ActionType.Deploy:
                        return ((DeviceActionScenarioData.DeployActionSubType) x.ActionTypeSubId).ToString();
                    case DeviceActionScenarioData.ActionType.DeviceLog:
                        return ((DeviceActionScenarioData.DeviceLogActionSubType) x.ActionTypeSubId).ToString();
                    case DeviceActionScenarioData.ActionType.Notification:
                        return ((DeviceActionScenarioData.NotificationActionSubType) x.ActionTypeSubId)
                            .ToString();
                    case DeviceActionScenarioData.ActionType.SendFile:
                        return ((DeviceActionScenarioData.SendFileActionSubType) x.ActionTypeSubId).ToString();
                    case DeviceActionScenarioData.ActionType.FirmwareUpdate:
                        return ((DeviceActionScenarioData.FirmwareUpdateActionSubType) x.ActionTypeSubId)
                            .ToString();
                    case DeviceActionScenarioData.ActionType.Snmp:
                        return ((DeviceActionScenarioData.SnmpActionSubType) x.ActionTypeSubId).ToString();
                    // The ExportApplicationData main type is written using the names of
                    // ExportDeviceListActionSubType.
                    case DeviceActionScenarioData.ActionType.ExportApplicationData:
                        return ((DeviceActionScenarioData.ExportDeviceListActionSubType) x.ActionTypeSubId)
                            .ToString();
                    case DeviceActionScenarioData.ActionType.CustomUiDeploy:
                        return ((DeviceActionScenarioData.CustomUiDeployActionSubType) x.ActionTypeSubId)
                            .ToString();
                    case DeviceActionScenarioData.ActionType.DiscoveryAutomation:
                        return ((DeviceActionScenarioData.DiscoveryAutomationActionSubType) x.ActionTypeSubId)
                            .ToString();
                    case DeviceActionScenarioData.ActionType.LightSolution:
                        return ((DeviceActionScenarioData.LightSolutionActionSubType) x.ActionTypeSubId)
                            .ToString();
                    case DeviceActionScenarioData.ActionType.Other:
                        return ((DeviceActionScenarioData.OtherActionSubType) x.ActionTypeSubId).ToString();
                    case DeviceActionScenarioData.ActionType.Refresh:
                        return ((DeviceActionScenarioData.RefreshActionSubType) x.ActionTypeSubId).ToString();
                    // A main type not listed above gives an empty cell when the sub id is 0, and
                    // the text "Unknown ActionSubType" for any other value; for example, sub id 3
                    // writes "Unknown ActionSubType".
                    default:
                        return x.ActionTypeSubId == 0 ? String.Empty : "Unknown ActionSubType";
                }
            }).Index(0).Name("ActionTypeSubId");

            Map(x => x.TaskType).Index(0).Name("TaskType");

            Map(x => x.Status).Index(0).Name("Status");

            Map(x => x.StatusDetail).Index(0).Name("StatusDetail");

            Map(x => x.StartedTime).Index(0).Name("StartedTime");

            Map(x => x.FinishedTime).Index(0).Name("FinishedTime");

            Map(x => x.CommentText).Index(0).Name("CommentText");

            Map(x => x.ProfileName).Index(0).Name("ProfileName");

            Map(x => x.ProfileId).Index(0).Name("ProfileId");

            // The converter returns the stored string as is, so the cell holds exactly the text
            // already in DeviceResultString.
            Map(x => x.DeviceResultString).ConvertUsing(x => x.DeviceResultString)
                .Index(0)
                .Name("DeviceResultString");

            Map(x => x.AppliedDeviceNum).Index(0).Name("AppliedDeviceNum");
            
            Map(x => x.DiscoveryAutomationId)
                .Index(0)
                .Name("DiscoveryAutomationId");
            Map(x => x.DiscoveryAutomationName)
                .Index(0)
                .Name("DiscoveryAutomationName");
        }
    }
}
