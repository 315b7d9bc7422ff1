using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// One record of the OEM list (vendor.bin) that VendorInfoManager reads: the maker's name as
    /// it shows in model names, its schema, USB vendor ID and the web API namespaces it uses.
    /// </summary>
    public class VendorInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("schema")]
        public string Schema { get; set; }

        [JsonProperty("vendor_id")]
        public int? VendorId { get; set; }

        [JsonProperty("phoenix_bdi")]
        public string PhoenixBdi { get; set; }

        [JsonProperty("phoenix_ba")]
        public string PhoenixBa { get; set; }

        [JsonProperty("phoenix_fax")]
        public string PhoenixFax { get; set; }
    }
}
