using Newtonsoft.Json;
using Umbrella.Common.Util;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// Brings a setting file's JSON into the form the editor opens: parsed without turning date
    /// strings into dates (so they are written back as they were) and indented.
    /// </summary>
    public static class MapplyJsonConverter
    {
        public static string ConvertToOpen(string json)
        {
            return JsonUtil.ParseToJObjectWoTimeZoneConversion(json.TrimStart('\uFEFF')).ToString(Formatting.Indented);
        }
    }
}
