using Newtonsoft.Json;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Data.TaskLog
{
    /// <summary>
    /// The JSON names are snake_case and fixed by JsonProperty; renaming fields in C# does not
    /// change stored or exchanged data.
    /// </summary>
    public class DeviceResult
    {
        /// <summary>
        /// Result
        /// </summary>
        [JsonProperty("result")]
        public CallbackResult Result;

        /// <summary>
        /// Machine information
        /// </summary>
        /// <remarks>機器情報</remarks>
        [JsonProperty("machine_info")]
        public MachineInfo MachineInfo;

        /// <summary>
        /// Network settings
        /// </summary>
        /// <remarks>ネットワーク設定情報</remarks>
        [JsonProperty("network_settings")]
        public NetworkSettings NetworkSettings;
    }

    /// <summary>
    /// Machine information
    /// </summary>
    public class MachineInfo
    {
        [JsonProperty("manage_cert_result_info")]
        public ManageCertResultInfo ManageCertResultInfo;

        /// <summary>
        /// Model name
        /// </summary>
        /// <remarks>機器モデル名</remarks>
        [JsonProperty("model_name")]
        public string ModelName;

        /// <summary>
        /// Serial number
        /// </summary>
        /// <remarks>シリアル</remarks>
        [JsonProperty("serial_no")]
        public string SerialNo;

        /// <summary>
        ///  Location for administrative purpose
        /// </summary>
        /// <remarks>設置情報</remarks>
        [JsonProperty("location")]
        public string Location;

        /// <summary>
        /// Contact for administrative purpose
        /// </summary>
        /// <remarks>管理者連絡先</remarks>
        [JsonProperty("contact")]
        public string Contact;

        /// <summary>
        /// Firmware version number
        /// </summary>
        /// <remarks>ファームウェアバージョン情報</remarks>
        [JsonProperty("firm_version")]
        public FirmVersion FirmVersion;

        /// <summary>
        /// Machine ID
        /// </summary>
        /// <remarks>machine_idのラッパー</remarks>
        [JsonProperty("machine_id")]
        public string MachineId;
        
        /// <summary>
        /// Communication type
        /// </summary>
        /// <remarks>通信タイプ</remarks>
        [JsonProperty("communication_type")]
        public CommunicationType CommunicationType;
    }

    /// <summary>
    /// Firmware version number
    /// </summary>
    public class FirmVersion
    {
        /// <summary>
        /// Firmware version (main)
        /// </summary>
        /// <remarks>ファームバージョン（メイン）</remarks>
        [JsonProperty("firm_version_main")]
        public string FirmVersionMain;

        /// <summary>
        /// Firmware version (sub)
        /// </summary>
        /// <remarks>ファームバージョン（サブ）</remarks>
        [JsonProperty("firm_version_sub")]
        public string FirmVersionSub;
    }

    /// <summary>
    /// Network settings
    /// </summary>
    public class NetworkSettings
    {
        /// <summary>
        /// Node name
        /// </summary>
        /// <remarks>ノード名</remarks>
        [JsonProperty("node_name")]
        public string NodeName;

        /// <summary>
        /// MAC Address
        /// </summary>
        /// <remarks>Mac Address</remarks>
        [JsonProperty("mac_address")]
        public string MacAddress;

        /// <summary>
        /// IP Address
        /// </summary>
        /// <remarks>IPアドレス</remarks>
        [JsonProperty("ip_address")]
        public string IpAddress;
    }
}
