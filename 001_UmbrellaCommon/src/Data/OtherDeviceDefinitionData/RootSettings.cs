/*
 * Top-level shape of one definition file: a schema version and a device list, both of which must
 * be present or deserialization throws.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.OtherDeviceDefinitionData
{
	public class RootSettings
	{
		[JsonProperty("SchemaVersion", Required = Required.Always)]
		public int SchemaVersion;

		[JsonProperty("Devices", Required = Required.Always)]
		public List<OtherDeviceDefinitionData> Devices = new List<OtherDeviceDefinitionData>();
	}
}
