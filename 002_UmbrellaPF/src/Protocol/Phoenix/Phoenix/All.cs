namespace Umbrella.PF.Protocol.Phoenix.Phoenix
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// The response class.
    /// </summary>
    [JsonObject("response")]
    public class Response
    {
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        [JsonProperty("response")]
        public List<Result> Items { get; set; }

        /// <summary>
        /// Converts the response to a json string.
        /// </summary>
        /// <returns>The json style string.</returns>
        public string ToJson()
        {
            // Uses default Json.NET settings, so a null Items list is written as "response": null
            // rather than being left out or written as an empty array.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// The commom response class.
    /// </summary>
    [JsonObject]
    public class Result
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
