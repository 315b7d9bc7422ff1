/*
 * Defines the JSON bodies exchanged with the activation server and the per-session values sent
 * with them. PostItemData and PostDevice are request shapes whose members are dropped from the
 * JSON when null, so a request carries only what a caller fills in. ResponseItemData,
 * ResponseDevice and FunctionReport receive the reply, with nullable status and flags so that
 * absent fields stay null. LightSolutionCommonData gathers the tool version, environment id,
 * server language code and server address, reading app settings where they exist and otherwise
 * falling back to computed or built-in values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.LightSolutionData
{
    [JsonObject]
    public class ResponseItemData
    {
        /// <summary>
        /// Nullable so that a reply without a status field can be told apart from one with status
        /// 0.
        /// </summary>
        [JsonProperty("status")] public int? Status { get; set; }
        [JsonProperty("message")] public string Message { get; set; } = null;
        [JsonProperty("codeErrorFile")] public string CodeErrorFile { get; set; }
        [JsonProperty("deviceErrorFile")] public string DeviceErrorFile { get; set; } = null;
        [JsonProperty("devices")] public List<ResponseDevice> Devices { get; set; } = null;
        [JsonProperty("activateCdsFile")] public string ActivateCdsFile { get; set; } = null;
        [JsonProperty("usedAllActivateCds")] public bool? UsedAllActivateCds { get; set; } = null;
    }

    [JsonObject]
    public class PostItemData
    {
        /// <summary>
        /// DefaultValueHandling.Ignore leaves out a member equal to its default, which for these
        /// reference types is null; an empty list is still written.
        /// </summary>
        [JsonProperty("devices", DefaultValueHandling = DefaultValueHandling.Ignore)] public List<PostDevice> Devices { get; set; }

        [JsonProperty("activateCds", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<string> ActivateCds { get; set; }

        [JsonProperty("activateCdsFile", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ActivateCdsFile { get; set; }
    }

    [JsonObject]
    public class PostDevice
    {
        [JsonProperty("activationId", DefaultValueHandling = DefaultValueHandling.Ignore)] public string ActivationId { get; set; }
        [JsonProperty("modelNameForAS", DefaultValueHandling = DefaultValueHandling.Ignore)] public string ModelNameAs { get; set; }

        [JsonProperty("modelNameForDisplay", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ModelNameDisp { get; set; }

        [JsonProperty("macs", DefaultValueHandling = DefaultValueHandling.Ignore)] public List<string> Macs { get; set; }
        [JsonProperty("tempId", DefaultValueHandling = DefaultValueHandling.Ignore)] public string TempId { get; set; }
        [JsonProperty("status", DefaultValueHandling = DefaultValueHandling.Ignore)] public string Status { get; set; }
        [JsonProperty("funcs", DefaultValueHandling = DefaultValueHandling.Ignore)] public string Funcs { get; set; }

        [JsonProperty("challengeKey", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ChallengeKey { get; set; }

        [JsonProperty("commandId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CommandId { get; set; }
    }

    [JsonObject]
    public class ResponseDevice
    {
        /// <summary>
        /// Reply devices are matched to local devices by TempId in
        /// LsFunctionReport.UpdateFunctionReport.
        /// </summary>
        [JsonProperty("activationId")] public string ActivationId { get; set; }
        [JsonProperty("tempId")] public string TempId { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("commandIds")] public List<string> CommandIds { get; set; } = null;
        /// <summary>
        /// Stays null when the reply has no functionReport field;
        /// LsFunctionReport.UpdateFunctionReport appends this list to a device's report.
        /// </summary>
        [JsonProperty("functionReport")] public List<FunctionReport> FunctionReport { get; set; } = null;
        [JsonProperty("updatePjlFile")] public string UpdatePjlFile { get; set; } = null;
        [JsonProperty("reboot")] public bool? Reboot { get; set; } = null;
        [JsonProperty("activated")] public bool? Activated { get; set; } = null;
    }

    [JsonObject]
    public class FunctionReport // FunctionReport Object
    {
        [JsonProperty("functionName")] public string FunctionName { get; set; }
        [JsonProperty("activateStatus")] public string ActivateStatus { get; set; }
    }

    public class LightSolutionCommonData
    {
        public string ToolVersion;
        public string EnvId;
        public string Language;
        public string SeverAddress;
        private static readonly string _serverAddress = "https://activation.example/activationtool/";

        public LightSolutionCommonData(string toolVer, ConfigurationControl.ConfigurationSectionPreferences.UiLanguage language, bool envIdAddDate = false)
        {
            // A null or empty version falls back to the file version of the assembly this class is
            // compiled into.
            ToolVersion = string.IsNullOrEmpty(toolVer)
                ? System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion
                : toolVer;

            // The environment id is fixed at construction; with envIdAddDate each new instance
            // gets the current local time appended, so two instances made in different seconds
            // differ.
            EnvId = GetEnvId(envIdAddDate);
            Language = ConvertServerLanguage(language);
            SeverAddress = GetServerAddress();
        }

        /// <summary>
        /// Values already in the server's form (as another machine's scenario carries them); only
        /// the server address is read here.
        /// </summary>
        public LightSolutionCommonData(string toolVer, string language, string envId)
        {
            ToolVersion = toolVer;
            EnvId = envId;
            Language = language;
            SeverAddress = GetServerAddress();
        }

        /// <summary>
        /// Maps the UI language enum to the server's language code; any value not listed gives
        /// "en".
        /// </summary>
        private string ConvertServerLanguage(ConfigurationControl.ConfigurationSectionPreferences.UiLanguage language)
        {
            switch (language)
            {
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.French:
                    return "fr";
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.Germany:
                    return "de";
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.Italian:
                    return "it";
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.Spanish:
                    return "es";
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.Dutch:
                    return "nl";
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.Portuguese:
                    return "pt-pt";
                case ConfigurationControl.ConfigurationSectionPreferences.UiLanguage.ChineseSimple:
                    return "zh-cn";
                default:
                    return "en";
            }
        }

        private string GetEnvId(bool envIdAddDate = false)
        {
            NetworkInterface[] networkInterface = NetworkInterface.GetAllNetworkInterfaces();

            try
            {
                // The suffix is local time as 14 digits, year to second, formatted with the
                // invariant culture; without envIdAddDate it is empty.
                string envIdAddDateStr = envIdAddDate ? DateTimeOffset.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
                string envIdStr = System.Configuration.ConfigurationManager.AppSettings["EnvId"];

                // A non-empty EnvId app setting takes precedence over any network address.
                if (!string.IsNullOrEmpty(envIdStr))
                {
                    return envIdStr + envIdAddDateStr;
                }

                // Otherwise the first interface whose physical address has text is used;
                // PhysicalAddress.ToString writes the bytes as hex digits with no separators. If
                // no interface qualifies, First throws and the catch returns an empty id.
                return networkInterface.First(x => !string.IsNullOrEmpty(x.GetPhysicalAddress().ToString())).GetPhysicalAddress()?.ToString() + envIdAddDateStr;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private string GetServerAddress()
        {
            try
            {
                // A non-empty RootPath app setting overrides the built-in address; an unreadable
                // configuration is ignored and the built-in address is returned.
                string serverAddress = System.Configuration.ConfigurationManager.AppSettings["RootPath"];

                if (!string.IsNullOrEmpty(serverAddress))
                {
                    return serverAddress;
                }
            }
            catch (Exception)
            {
                // Continue with default server address value.
            }

            return _serverAddress;
        }
    }
}
