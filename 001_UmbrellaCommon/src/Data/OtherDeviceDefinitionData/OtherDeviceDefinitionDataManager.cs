/*
 * Keeps an in-memory catalog of device definitions loaded from JSON files and answers lookups by
 * model name and maker. GetFile clears the catalog and refills it from every file in a required
 * folder, then from an optional second folder, appending in that order. GetData searches the same
 * shared list under the same lock, ranking PreInstall model matches first, then Tool model
 * matches, then PreInstall entries for the maker with no model names, and finally a built-in
 * definition that reads only the standard page count. Files that fail to parse are skipped
 * silently, so the returned count is the only sign of what loaded.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.OtherDeviceDefinitionData
{
	public static class OtherDeviceDefinitionDataManager
	{
		/// <summary>
		/// Shared catalog and lock object; its SchemaVersion ends up holding the value from the
		/// last file that read successfully.
		/// </summary>
		private static readonly RootSettings DataList = new RootSettings();

		/// <summary>
		/// Returns -1 and leaves the catalog untouched when path1 is missing, otherwise the number
		/// of definitions loaded. Entries from path1 come first, and GetData takes the first match,
		/// so they win over path2 entries of equal rank.
		/// </summary>
		public static int GetFile(string path1, string path2)
		{
			if (!Directory.Exists(path1))
			{
				return -1;
			}

			lock (DataList)
			{
				// Clearing first keeps repeated calls from piling up duplicate entries.
				DataList.Devices.Clear();

				ReadFile(path1);
				if (Directory.Exists(path2))
				{
					ReadFile(path2);
				}

				return DataList.Devices.Count;
			}
		}

		public static int GetNum()
		{
			lock (DataList)
			{
				return DataList.Devices.Count;
			}
		}

		private static void ReadFile(string path)
		{
			// Every top-level file in the folder is tried, whatever its extension.
			foreach (var file in Directory.GetFiles(path))
			{
				using (var sr = new StreamReader(file))
				{
					// A file that is not valid JSON, or lacks SchemaVersion or Devices (both
					// Required.Always), makes the deserializer throw; an empty file yields null
					// and fails on the next line. Either way the file is skipped before anything
					// is added.
					try
					{
						var json = new JsonSerializer();
						var device = (RootSettings)json.Deserialize(sr, typeof(RootSettings));
						DataList.SchemaVersion = device.SchemaVersion;
						DataList.Devices.AddRange(device.Devices);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Matches are returned as the catalog's own instances, so changes a caller makes to them
		/// persist in the catalog. Example: a device named "ABC-1234" matches an entry listing
		/// "ABC"; an entry listing an empty string matches every model, since IndexOf of an empty
		/// string returns 0.
		/// </summary>
		public static OtherDeviceDefinitionData GetData(string modelName, DeviceMaker makerName)
		{
			lock (DataList)
			{
				// Built on every call but returned only when all three searches find nothing.
				var data = new OtherDeviceDefinitionData
				{
					DataMake = OtherDeviceDefinitionData.DataMakeBy.PreInstall
				};

				data.TotalPageCounterOidList.Add(MibUtil.ConvertMibId2Oid(MibUtil.MibId.PageCount));

				// First rank: model-prefix match for this maker among PreInstall entries.
				var data1 = DataList.Devices.Where(x => x.ModelNameList.Any(y => modelName.IndexOf(y, StringComparison.Ordinal) == 0) &&
					x.MakerName == ConvertDeviceMakerToMakerNameEnum(makerName) &&
					x.DataMake == OtherDeviceDefinitionData.DataMakeBy.PreInstall).ToArray();

				if (data1.Any())
				{
					return data1[0];
				}

				// Second rank: the same model-prefix and maker match among Tool entries.
				var data2 = DataList.Devices.Where(x => x.ModelNameList.Any(y => modelName.IndexOf(y, StringComparison.Ordinal) == 0) &&
					x.MakerName == ConvertDeviceMakerToMakerNameEnum(makerName) &&
					x.DataMake == OtherDeviceDefinitionData.DataMakeBy.Tool).ToArray();

				if (data2.Any())
				{
					return data2[0];
				}

				// Third rank: maker-wide PreInstall entries with no model names; a Tool entry
				// without model names is never selected.
				var data3 = DataList.Devices.Where(x => x.ModelNameList.Any() == false &&
					x.MakerName == ConvertDeviceMakerToMakerNameEnum(makerName) &&
					x.DataMake == OtherDeviceDefinitionData.DataMakeBy.PreInstall).ToArray();

				if (data3.Any())
				{
					return data3[0];
				}

				return data;
			}
		}

		/// <summary>
		/// Maps each DeviceMaker to the MakerNameEnum of the same name; any value not listed
		/// becomes Other. It runs once per candidate inside the filter lambdas above.
		/// </summary>
		private static OtherDeviceDefinitionData.MakerNameEnum ConvertDeviceMakerToMakerNameEnum(DeviceMaker data)
		{
			switch (data)
			{
				case DeviceMaker.Hp:
					return OtherDeviceDefinitionData.MakerNameEnum.Hp;
				case DeviceMaker.Lexmark:
					return OtherDeviceDefinitionData.MakerNameEnum.Lexmark;
				case DeviceMaker.Sharp:
					return OtherDeviceDefinitionData.MakerNameEnum.Sharp;
				case DeviceMaker.Epson:
					return OtherDeviceDefinitionData.MakerNameEnum.Epson;
				case DeviceMaker.Ralvirix:
					return OtherDeviceDefinitionData.MakerNameEnum.Ralvirix;
				case DeviceMaker.Kyocera:
					return OtherDeviceDefinitionData.MakerNameEnum.Kyocera;
				case DeviceMaker.Oki:
					return OtherDeviceDefinitionData.MakerNameEnum.Oki;
				case DeviceMaker.Samsung:
					return OtherDeviceDefinitionData.MakerNameEnum.Samsung;
				case DeviceMaker.Xerox:
					return OtherDeviceDefinitionData.MakerNameEnum.Xerox;
				case DeviceMaker.Fuji:
					return OtherDeviceDefinitionData.MakerNameEnum.Fuji;
				case DeviceMaker.Toshiba:
					return OtherDeviceDefinitionData.MakerNameEnum.Toshiba;
				case DeviceMaker.Dell:
					return OtherDeviceDefinitionData.MakerNameEnum.Dell;
				case DeviceMaker.Other:
					return OtherDeviceDefinitionData.MakerNameEnum.Other;
				default:
					return OtherDeviceDefinitionData.MakerNameEnum.Other;
			}
		}

		/// <summary>
		/// Inverse of the mapping above; any value not listed becomes DeviceMaker.Other.
		/// </summary>
		private static DeviceMaker ConvertMakerNameEnumToDeviceMaker(OtherDeviceDefinitionData.MakerNameEnum data)
		{
			switch (data)
			{
				case OtherDeviceDefinitionData.MakerNameEnum.Hp:
					return DeviceMaker.Hp;
				case OtherDeviceDefinitionData.MakerNameEnum.Lexmark:
					return DeviceMaker.Lexmark;
				case OtherDeviceDefinitionData.MakerNameEnum.Sharp:
					return DeviceMaker.Sharp;
				case OtherDeviceDefinitionData.MakerNameEnum.Epson:
					return DeviceMaker.Epson;
				case OtherDeviceDefinitionData.MakerNameEnum.Ralvirix:
					return DeviceMaker.Ralvirix;
				case OtherDeviceDefinitionData.MakerNameEnum.Kyocera:
					return DeviceMaker.Kyocera;
				case OtherDeviceDefinitionData.MakerNameEnum.Oki:
					return DeviceMaker.Oki;
				case OtherDeviceDefinitionData.MakerNameEnum.Samsung:
					return DeviceMaker.Samsung;
				case OtherDeviceDefinitionData.MakerNameEnum.Xerox:
					return DeviceMaker.Xerox;
				case OtherDeviceDefinitionData.MakerNameEnum.Fuji:
					return DeviceMaker.Fuji;
				case OtherDeviceDefinitionData.MakerNameEnum.Toshiba:
					return DeviceMaker.Toshiba;
				case OtherDeviceDefinitionData.MakerNameEnum.Dell:
					return DeviceMaker.Dell;
				case OtherDeviceDefinitionData.MakerNameEnum.Other:
					return DeviceMaker.Other;
				default:
					return DeviceMaker.Other;
			}
		}
	}
}
