/*
 * Maps between ExtType values and file extensions through one table, so both directions of lookup
 * stay consistent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UmbrellaUIModules.Models;

namespace MassDeploymentTool.Models
{
    public static class ExtensionService
    {
        private static readonly Dictionary<ExtType, string> extensionTable = new()
        {
            { ExtType.Json, ".json" },
            { ExtType.Pjl, ".pjl" },
            { ExtType.Prn, ".prn" },
            { ExtType.Djf, ".djf" },
            { ExtType.Dpk , ".dpk" },
            { ExtType.Edpk , ".edpk" },
            { ExtType.Csv, ".csv" },
        };

        public static ExtType GetExtType(string filePath)
        {
            var file = new FileInfo(filePath);
            var fileExt = file.Extension;
            // The comparison ignores case, so Setting.JSON gives ExtType.Json; an unlisted or
            // missing extension yields default(ExtType), the enum's zero value.
            return extensionTable.FirstOrDefault(e => string.Equals(e.Value, fileExt, System.StringComparison.OrdinalIgnoreCase)).Key;
        }

        public static string GetExtensionName(ExtType ext)
        {
            // Throws InvalidOperationException for an ExtType value that is not in the table.
            return extensionTable.First(e => e.Key == ext).Value;
        }
    }
}
