using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// App setting manage class.
    /// </summary>
    public class AppSettingsManager
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AppSettingsManager()
        {
            // AppSettings is never null before Load. A Load that fails leaves the current values
            // unchanged.
            this.AppSettings = new AppSettingsData();
        }

        /// <summary>
        /// App setting data.
        /// </summary>
        /// <remarks>
        /// Created on 2020/02/21.
        /// </remarks>
        [JsonProperty("app_settings")]
        public AppSettingsData AppSettings { get; set; }

        /// <summary>
        /// Load app setting file.
        /// </summary>
        /// <param name="jsonFilePath">app setting pull path.</param>
        /// <returns>Load result.</returns>
        public async Task<bool> Load(string jsonFilePath)
        {
            // Returns false when the file is missing or cannot be read or parsed. Errors are
            // logged, not thrown, and AppSettings is replaced only on success.
            var result = await Task.Run(() => {

                try
                {
                    FileInfo fileInfo = new FileInfo(jsonFilePath);
                    if (fileInfo.Exists)
                    {
                        using (FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (TextReader txtReader = new StreamReader(fileStream))
                            {
                                string jsonString = txtReader.ReadToEnd();
                                // The file is read as a whole manager, so settings must sit under
                                // "app_settings". If that key is missing, the constructor's
                                // defaults remain. Within the section, a missing "search_timeout"
                                // keeps 30000, while missing "debug" or "apply_empty_string" are
                                // null.
                                JObject obj = JObject.Parse(jsonString);
                                AppSettingsManager appSettingManager = obj.ToObject<AppSettingsManager>();
                                this.AppSettings = appSettingManager.AppSettings;
                                return true;
                            }
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    Logger.Error(LogCategory.System, exception.Message);
                }

                return false;

            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Save app setting file.
        /// </summary>
        /// <param name="jsonFilePath">app setting save path.</param>
        /// <returns>Save result.</returns>
        public async Task<bool> Save(string jsonFilePath)
        {
            var result = await Task.Run(() => {
                try
                {
                    FileInfo fileInfo = new FileInfo(jsonFilePath);
                    // FileMode.Create truncates an existing file. The whole manager is serialized,
                    // so the top-level key is "app_settings", matching what Load expects.
                    using (FileStream fileStream = fileInfo.Open(FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(fileStream))
                        {
                            using (JsonTextWriter jtw = new JsonTextWriter(streamWriter))
                            {
                                var jsonString = JObject.FromObject(this);
                                jsonString.WriteTo(jtw);
                                // Returning inside the using blocks still disposes the writers,
                                // which flushes the text before true is returned.
                                return true;
                            }
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    Logger.Error(LogCategory.System, exception.Message);
                }

                return false;
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        ///  App setting data class.
        /// </summary>
        public class AppSettingsData
        {
            /// <summary>
            /// Debug option class.
            /// </summary>
            [JsonProperty("debug")]
            public DebugOption Debug { get; set; }

            /// <summary>
            /// Value of Skip verify.
            /// </summary>
            [JsonProperty("skip_verify")]
            public bool SkipVerify { get; set; }

            /// <summary>
            /// Value of search timeout.
            /// </summary>
            [JsonProperty("search_timeout")]
            public int SearchTimeout { get; set; } = 30000;

            /// <summary>
            /// Settings for sending empty strings to the device.
            /// </summary>
            [JsonProperty("apply_empty_string")]
            public SendingEmptyStringToDeviceSettings SendStringEmptySettings { get; set; }

            /// <summary>
            /// Value of use legacy connection.
            /// </summary>
            [JsonProperty("use_legacy_connection")]

            public bool UseLegacyConnection { get; set; }
        }
    }

    /// <summary>
    /// Debug option class.
    /// </summary> 
    public class DebugOption
    {
        /// <summary>
        /// Log level.
        /// </summary>
        [JsonProperty("log_level")]
        public int LogLevel { get; set; }

        /// <summary>
        /// Value of Dump raw data.
        /// </summary>
        [JsonProperty("dump_raw_data")]
        public bool DumpRawData { get; set; }

        /// <summary>
        /// Path of Dump data output.
        /// </summary>
        [JsonProperty("output_path")]
        public string Output { get; set; }
    }
}
