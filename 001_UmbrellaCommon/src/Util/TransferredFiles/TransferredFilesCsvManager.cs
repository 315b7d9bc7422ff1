/*
 * Builds the header row for the transferred-files CSV from fixed column groups. The six device
 * columns come first, then one template group per output index, then one database group per index,
 * with XX replaced by the two-digit index.
 */
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.Common.Util.TransferredFiles
{
    public static class TransferredFilesCsvManager
    {
        public static List<string> MustHeaders = new List<string>
        {
            "Model Name",
            "Node Name",
            "IP Address",
            "Serial Number",
            "InstalledTemplates",
            "InstalledDatabases",
        };

        public static List<string> TemplateHeaders = new List<string>
        {
            "TemplateXXKey",
            "TemplateXXName",
            "TemplateXXSize",
            "TemplateXXTimestamp",
            "TemplateXXDatabase",
        };

        public static List<string> DatabaseHeaders = new List<string>
        {
            "DatabaseXXKey",
            "DatabaseXXName",
            "DatabaseXXSize",
            "DatabaseXXTimestamp",
        };

        /// <summary>
        /// E.g. outputCount 2 gives 6 + 2×5 + 2×4 = 24 columns: Template00Key through
        /// Template01Database, then Database00Key through Database01Timestamp. Zero or less gives
        /// only the six device columns.
        /// </summary>
        public static List<string> MakeTransferredFilesCsvHeader(int outputCount)
        {
            List<string> header = new List<string>();
            header.AddRange(MustHeaders);

            for (int i = 0; i < outputCount; i++)
            {
                header.AddRange(TemplateHeaders.Select(s => s.Replace("XX", i.ToString("00"))));
            }

            for (int i = 0; i < outputCount; i++)
            {
                header.AddRange(DatabaseHeaders.Select(s => s.Replace("XX", i.ToString("00"))));
            }

            return header;
        }
    }
}
