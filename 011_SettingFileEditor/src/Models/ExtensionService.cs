/*
 * Converts between file paths, extension enum values and extension strings through one shared
 * static table, matching extensions case-insensitively.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UmbrellaUIModules.Models;

namespace SettingFileEditor.Models
{
    public static class ExtensionService
    {
        public static ExtType GetExtType(string filePath)
        {
            var info = new FileInfo(filePath);
            var ext = info.Extension;

            // For "data.JSON", Extension gives ".JSON", which matches ".json"; an unlisted or
            // missing extension yields default(ExtType), the enum's zero value.
            return extensionTable.FirstOrDefault(e => string.Equals(e.Value, ext, System.StringComparison.OrdinalIgnoreCase)).Key;
        }

        public static string GetExtensionName(ExtType ext)
        {
            // First throws InvalidOperationException for any ExtType absent from the table.
            return extensionTable.First(e => e.Key == ext).Value;
        }

        // 拡張子を格納した辞書
        private static readonly Dictionary<ExtType, string> extensionTable = new Dictionary<ExtType, string>()
        {
            { ExtType.Json, ".json" },
            { ExtType.Pjl,     ".pjl"  },
            { ExtType.Prn,     ".prn"  },
            { ExtType.Djf,     ".djf"  },
            { ExtType.Dpk,     ".dpk"  },
            { ExtType.Edpk,    ".edpk" },
            { ExtType.Csv,     ".csv"  }
        };
    }
}
