/*
 * Flattens a DeviceData into one CSV export row: identity columns, installed template and database
 * counts, and up to outputCount decoded entries from each file list.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util.TransferredFiles;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.Common.Data.TransferredFiles
{
    public class TransferredFilesCsvData
    {
        public string ModelName { get; set; }

        public string NodeName { get; set; }

        public string IpAddress { get; set; }

        public string SerialNumber { get; set; }

        public string InstalledTemplates { get; set; }

        public string InstalledDatabases { get; set; }

        public List<TransferredFileData> TemplateList { get; set; }

        public List<TransferredFileData> DatabaseList { get; set; }

        public TransferredFilesCsvData(DeviceData data, int outputCount)
        {
            ModelName = data.ModelName;
            NodeName = data.NodeName;
            IpAddress = data.Ip;
            SerialNumber = data.Serial;
            // A null count gives a null column, not "0".
            InstalledTemplates = data.TemplateFilesCount?.ToString();
            InstalledDatabases = data.DatabaseFilesCount?.ToString();

            // A null count is passed as 0, and only Item2 of the returned tuple, the decoded list,
            // is kept.
            var templateList = TransferredFilesUtil.ConvertToTransferFilesList(data.TemplateFilesString, data.TemplateFilesCount.GetValueOrDefault(), FileType.Template).Item2;
            // Keeps the first outputCount entries: with 10 decoded templates and outputCount 3,
            // three remain, and 0 or less leaves an empty list.
            this.TemplateList = templateList.Take(outputCount).ToList();

            var databaseList = TransferredFilesUtil.ConvertToTransferFilesList(data.DatabaseFilesString, data.DatabaseFilesCount.GetValueOrDefault(), FileType.Database).Item2;
            this.DatabaseList = databaseList.Take(outputCount).ToList();

        }
    }
}
