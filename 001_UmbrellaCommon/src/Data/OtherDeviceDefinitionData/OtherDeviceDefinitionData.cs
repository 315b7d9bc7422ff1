/*
 * Describes one device definition as read from JSON: the maker, the model-name prefixes it applies
 * to, how the entry was produced, and the OID strings for the MAC address, serial number, status
 * and the total, color and mono page counters. No key is required, so a key missing from a file
 * leaves the field's initializer in place, such as Unknown for DataMake and Other for MakerName.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.OtherDeviceDefinitionData
{
	public class OtherDeviceDefinitionData
	{
		/// <summary>
		/// The manager's lookup prefers PreInstall entries over Tool entries and never returns an
		/// Unknown one, so an entry whose file omits MakeData is never selected.
		/// </summary>
		public enum DataMakeBy
		{
			Tool = 0x00,
			PreInstall = 0x01,
			Unknown = 0x02
		}

		/// <summary>
		/// Mapped one-to-one to DeviceMaker by the manager's conversion switches; Json.NET reads
		/// and writes these enums as numbers by default, so renumbering a member changes what
		/// stored files mean.
		/// </summary>
		public enum MakerNameEnum
		{
			Hp = 0x00,
			Lexmark = 0x01,
			Sharp = 0x02,
			Epson = 0x03,
			Ralvirix = 0x04,
			Kyocera = 0x05,
			Oki = 0x06,
			Samsung = 0x07,
			Xerox = 0x08,
			Toshiba = 0x09,
			Dell = 0x0A,
			Fuji = 0x0B,
			Other = 0x0C
		}

		[JsonProperty("MakeData", Required = Required.Default)]
		public DataMakeBy DataMake = DataMakeBy.Unknown;

		/// <summary>
		/// An entry matches a device whose model name starts with any of these strings, compared
		/// ordinally; an entry with an empty list serves only as the maker-wide fallback.
		/// </summary>
		[JsonProperty("ModelName", Required = Required.Default)]
		public readonly List<string> ModelNameList = new List<string>();

		[JsonProperty("MakerName", Required = Required.Default)]
		public MakerNameEnum MakerName = MakerNameEnum.Other;

		public OtherDeviceDefinitionData()
		{
		}

		[JsonProperty("MACAddressOID", Required = Required.Default)]
		public string MacAddressOid;

		[JsonProperty("SerialNumberOID", Required = Required.Default)]
		public string SerialNumberOid;

		[JsonProperty("StatusOID", Required = Required.Default)]
		public string StatusOid;

		/// <summary>
		/// When no definition matches, the manager's built-in fallback fills only this list, with
		/// the standard page count OID, and leaves every other counter list empty.
		/// </summary>
		[JsonProperty("TotalPageCounterOID", Required = Required.Default)]
		public List<string> TotalPageCounterOidList = new List<string>();

		[JsonProperty("TotalPageCounterIndexOID", Required = Required.Default)]
		public List<string> TotalPageCounterIndexOidList = new List<string>();

		[JsonProperty("TotalPageCounterValueOID", Required = Required.Default)]
		public List<string> TotalPageCounterValueOidList = new List<string>();

		[JsonProperty("TotalPageCounterIndexKey", Required = Required.Default)]
		public List<string> TotalPageCounterIndexKeyList = new List<string>();

		[JsonProperty("TotalColorPageCounterOID", Required = Required.Default)]
		public List<string> TotalColorPageCounterOidList = new List<string>();

		[JsonProperty("TotalColorPageCounterIndexOID", Required = Required.Default)]
		public List<string> TotalColorPageCounterIndexOidList = new List<string>();

		[JsonProperty("TotalColorPageCounterValueOID", Required = Required.Default)]
		public List<string> TotalColorPageCounterValueOidList = new List<string>();

		[JsonProperty("TotalColorPageCounterIndexKey", Required = Required.Default)]
		public List<string> TotalColorPageCounterIndexKeyList = new List<string>();

		[JsonProperty("TotalMonoPageCounterOID", Required = Required.Default)]
		public List<string> TotalMonoPageCounterOidList = new List<string>();

		[JsonProperty("TotalMonoPageCounterIndexOID", Required = Required.Default)]
		public List<string> TotalMonoPageCounterIndexOidList = new List<string>();

		[JsonProperty("TotalMonoPageCounterValueOID", Required = Required.Default)]
		public List<string> TotalMonoPageCounterValueOidList = new List<string>();

		[JsonProperty("TotalMonoPageCounterIndexKey", Required = Required.Default)]
		public List<string> TotalMonoPageCounterIndexKeyList = new List<string>();
	}
}
