/*
 * Describes one cloud action queued for a device: the target machine and scenario, its parameters
 * and setting file, the blob paths for upload and download, and a result that starts as Waiting.
 * The constructor binds the task to a single Azure profile.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Data.Azure
{
    public class CloudConnectionTask
    {
        public string AzureProfileId;

        public string MachineId { get; set; }
        public string Scenario { get; set; }

        public ActionParameter ActionParam { get; set; }
        public SettingFileData SettingJsonData { get; set; }

        public CallbackResult Result { get; set; } = CallbackResult.Waiting;

        public string Serial { get; set; }
        public string ModelName { get; set; }

        public string BlobUploadPath { get; set; }
        public string BlobUploadFileName { get; set; }

        public string BlobDownloadPath { get; set; }
        public string BlobDownloadFileName { get; set; }

        public string BlobBasePath { get; set; }

        public CloudConnectionTask(string deviceId, string scenario, IEnumerable<string> azureProfiles = null)
        {
            MachineId = deviceId;
            Scenario = scenario;
            // Only the first profile is kept. For example, ["p1", "p2"] gives "p1", while a null
            // or empty sequence gives "".
            AzureProfileId = azureProfiles?.FirstOrDefault() ?? "";
        }
    }
}
