namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// The request class.
    /// </summary>
    [JsonObject("request")]
    public class Request
    {
        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        [JsonProperty("request")]
        public List<Mib> Items { get; set; }

        /// <summary>
        /// Converts the response to a json string.
        /// </summary>
        /// <returns>The json style string.</returns>
        public string ToJson()
        {
            // Json.NET writes each item by its runtime type, so an IntMib gives "key" and
            // "int_value", a StringMib "string_value", and a HexMib "hex_value". No type name is
            // written, so reading the JSON back into List<Mib> yields bare Mib objects.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// The mib class.
    /// </summary>
    /// <remarks>
    /// Implements the request/response of the MIB to perform the GET/PUT operation.
    /// </remarks>
    [JsonObject]
    public class Mib
    {
    }

    /// <summary>
    /// The mib class has int type value.
    /// </summary>
    [JsonObject]
    public class IntMib : Mib
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [JsonProperty("int_value")]
        public int Value { get; set; }
    }

    /// <summary>
    /// The mib class has string type value.
    /// </summary>
    [JsonObject]
    public class StringMib : Mib
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [JsonProperty("string_value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// The mib class has hex string type value.
    /// </summary>
    [JsonObject]
    public class HexMib : Mib
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        [JsonProperty("hex_value")]
        public string Value { get; set; }
    }
}
