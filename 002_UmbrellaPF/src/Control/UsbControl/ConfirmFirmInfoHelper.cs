/*
 * Parses a PJL firmware reply of KEY=value tokens into a DeviceInformation, setting model and spec
 * and appending one Firmware per FIRMID/FIRMVER pair.
 */
using System;
using System.Collections.Generic;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.UsbControl
{
	public static class ConfirmFirmInfoHelper
	{
		public static (bool Result, DeviceInformation DeviceInfo) AnalyzeFirmwareInfo(DeviceInformation deviceInformation, string resultData)
		{
			string[] array = resultData.Split(PjlUtil.DelimiterChars, StringSplitOptions.RemoveEmptyEntries);
			List<string> list = new List<string>();
			List<string> list2 = new List<string>();
			foreach (string text in array)
			{
				if (text.Contains("="))
				{
					// Splits at the first '=' only, so a value may itself contain '='; surrounding
					// double quotes are trimmed.
					string[] array3 = text.Split(new char[] { '=' }, 2);
					string text2 = array3[1].Trim(new char[] { '"' });
					string text3 = array3[0];
					if (text3 != null)
					{
						if (text3 == "MODEL")
						{
							deviceInformation.ModelNameForServerRequest = text2;
							continue;
						}
						if (text3 == "SPEC")
						{
							deviceInformation.Spec = text2;
							continue;
						}
						if (text3 == "FIRMID")
						{
							list.Add(text2);
							continue;
						}
						if (text3 != "FIRMVER")
						{
							continue;
						}
						list2.Add(text2);
					}
				}
			}
			// Ids and versions are paired by position, so their counts must match. For example,
			// two FIRMID tokens and one FIRMVER token return false with no firmware added, though
			// MODEL and SPEC may already have been set.
			if (list.Count != list2.Count)
			{
				Logger.Debug(LogCategory.Pjl, string.Concat(new string[]
				{
					"The number of FirmID and Firm Version are different : Model Name = ",
					deviceInformation.ModelName,
					" Serial Number = ",
					deviceInformation.SerialNumber
				}));
				return new ValueTuple<bool, DeviceInformation>(false, deviceInformation);
			}
			for (int j = 0; j < list.Count; j++)
			{
				// Firmwares are appended to the existing list rather than replacing it.
				deviceInformation.Firmwares.Add(new Firmware(list[j], list2[j]));
			}
			return new ValueTuple<bool, DeviceInformation>(true, deviceInformation);
		}
	}
}
