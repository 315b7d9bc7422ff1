/*
 * Wraps one SettingPjlConvertHelper with default options for encoding PML requests and decoding
 * replies, and defines an item type for a PJL conversion table.
 */
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy;

namespace Umbrella.PF.Control.UsbControl
{
	internal class PmlWrapper
	{
		public PmlWrapper()
		{
			this._helper = new SettingPjlConvertHelper(new SettingPjlConvertHelper.PjlConvertOptions());
		}
		public byte[] ConvertOidsForPml(List<string> oids)
		{
			return this._helper.ConvertForGetPml(oids);
		}
		public Dictionary<string, object> AnalyzeDataForPml(byte[] readback)
		{
			return this._helper.AnalyzeAcquiredDataPml(readback);
		}
		private readonly SettingPjlConvertHelper _helper;
	}
	public class PjlConversionTableItem
	{
		public string Target { get; set; }
		public string Type { get; set; }
		/// <summary>
		/// Type value that marks a binary date-time entry.
		/// </summary>
		public const string TypeBinaryDateTime = "BinaryDateTime";
	}
}
