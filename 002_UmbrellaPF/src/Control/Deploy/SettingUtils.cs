using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Helpers of the deploy engine: schema paths, the program's folders, setting json parsing
    /// and the device description written to the logs.
    /// </summary>
    public static partial class SettingUtils
    {
        public static readonly string CONFIGDIR_NAME = "Config";

        private const string SchemaDirName = "config";

        /// <summary>
        /// Licence registration of the JSON schema library. This build validates schemas with
        /// NJsonSchema, which takes no licence key, and none is held here: nothing is registered.
        /// </summary>
        public static void RegisterLicense()
        {
        }

        /// <summary>
        /// The folder the program runs from, with a trailing separator.
        /// </summary>
        public static string GetBaseDirectory()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? dir : dir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The program's folder under the user's local application data, made when missing.
        /// </summary>
        public static string GetMyLocalAppDirectory(string appName)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Umbrella", appName);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The schema file of a revision: under folder, or the config folder beside the program
        /// (where updateschema writes them) when folder is null.
        /// </summary>
        public static string GetSchemaPath(string folder, SchemaDefinition.RevisionNumber revision)
        {
            return Path.Combine(folder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SchemaDirName), $"setting_schema_rev{(int)revision}.json");
        }

        public static int GetSchemaRevisionMax()
        {
            return (int)SchemaDefinition.RevisionNumber.MFP_Rev4;
        }

        /// <summary>
        /// The settings of a setting json, each leaf under "settings" by its JSON path
        /// ("$.settings.a.b").
        /// </summary>
        public static Dictionary<string, object> ParseSettings(SettingFileData settingJson)
        {
            var root = JObject.Parse(Encoding.UTF8.GetString(settingJson.Contents).TrimStart('\uFEFF'));
            var settings = new Dictionary<string, object>();
            var node = root["settings"];
            if (node != null)
            {
                foreach (var leaf in node.SelectTokens("$..*"))
                {
                    if (leaf is JValue value)
                    {
                        settings["$." + leaf.Path] = value.Value;
                    }
                }
            }
            return settings;
        }

        public static byte[] FormatJson(SettingFileData settingJson, Formatting formatting)
        {
            var text = Encoding.UTF8.GetString(settingJson.Contents).TrimStart('\uFEFF');
            return Encoding.UTF8.GetBytes(JToken.Parse(text).ToString(formatting));
        }

        /// <summary>
        /// How long to wait for a device to take data of the given size: the base wait and one
        /// second more for each 100 KB.
        /// </summary>
        public static int WaitAlongWithDataSize(long dataLength, int waitMsec)
        {
            return waitMsec + (int)(dataLength / (100 * 1024)) * 1000;
        }

        public static int CalculateWaitTimeForDeviceReady(long dataLength, int waitMsec)
        {
            return WaitAlongWithDataSize(dataLength, waitMsec);
        }

        /// <summary>
        /// The big-endian integer of the bytes.
        /// </summary>
        public static int ByteArrayToInteger(byte[] bytes)
        {
            int value = 0;
            foreach (var b in bytes)
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
