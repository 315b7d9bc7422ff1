/*
 * Performs the same three queries over a direct USB path. PjlUsbWrapper carries the PJL firmware
 * read, and PmlUtil.GetPmlDataUsbAsync carries the PML reads, returning status codes in Item1 and
 * OID values in Item2. Unlike the AdsPjl path, the PML methods check those status codes, treating
 * 0 as success. vendorId and productId default to empty strings and are passed straight through to
 * each PML call. The PML awaits do not call ConfigureAwait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using static Umbrella.PF.Control.Contents.PjlIdContents;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.UsbControl
{
	public static class ConfirmFirmInfoWithUsbDevice
	{
		/// <summary>
		/// An unopened wrapper returns DeviceInformationGetNGNoDevice. A non-success PJL status
		/// also returns it, with the input unchanged. On success the first reply is analysed,
		/// WriteStatus is sent, and the analysis result chooses the returned code.
		/// </summary>
		public static async Task<(CallbackResult, DeviceInformation)> GetFirmwareInfoFromDevice(DeviceInformation deviceInformation)
		{
			var modelName = deviceInformation.ModelName;
			var serialNumber = deviceInformation.SerialNumber;
			var pjlHandler = new PjlUsbWrapper(modelName, serialNumber);

			if (!pjlHandler.IsOpenPrinterHandler())
			{
				Logger.Debug(LogCategory.FirmwareUpdate, "Cannot open the device (brOpenLMP Error) : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
				return (CallbackResult.DeviceInformationGetNGNoDevice, deviceInformation);
			}
			// This tuple is replaced inside the Task.Run lambda, so only the assigned result of
			// PjlUtil.Get is examined.
			var result = new Tuple<int, List<PjlData>>(Brlm03aCaller.Success, new List<PjlData>());
			await Task.Run(() =>
			{
				result = PjlUtil.Get(new List<PjlId> { PjlId.FirmWare }, pjlHandler);
			}).ConfigureAwait(false);
			if (result.Item1 == Brlm03aCaller.Success)
			{
				var analyzeResult = ConfirmFirmInfoHelper.AnalyzeFirmwareInfo(deviceInformation, result.Item2[0].ResultData);
				// WriteStatus runs after the analysis, and its failure is only logged; it never
				// changes the returned result.
				if (!PjlUtil.WriteStatus(pjlHandler))
				{
					Logger.Debug(LogCategory.FirmwareUpdate, "WriteStatus error:(ModelName:" + deviceInformation.ModelName
						+ ", Serial Number:" + deviceInformation.SerialNumber + ")");
				}
				return analyzeResult.Result ? (CallbackResult.Succeeded, analyzeResult.DeviceInfo) : (CallbackResult.DeviceInformationGetNGNoDevice, analyzeResult.DeviceInfo);
			}
			return (CallbackResult.DeviceInformationGetNGNoDevice, deviceInformation);
		}

		/// <summary>
		/// Same decision table as the AdsPjl version, gated on status codes. Item1[0] must be 0 for
		/// any success. The both-1 and neither-present cases also need Item1[1] == 0, but the
		/// first-reads-0 case ignores Item1[1].
		/// </summary>
		public static async Task<CallbackResult> IsFirmwareUpdateEnable(string modelName, string serialNumber, string vendorId = "", string productId = "")
		{
			try
			{
				var callbackResult = await Task.Run(() =>
				{
					return PmlUtil.GetPmlDataUsbAsync(modelName, serialNumber, vendorId, productId, string.Empty, PjlUsbWrapper.InvalidHandler,
						new List<string>
							{
								"1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0",
								"1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"
							});
				});
				// A nonzero first status skips all three success branches, so the method always
				// ends with FailedToJudgeFirmwareUpdateDisabled.
				if (callbackResult.Item1[0] == 0)
				{
					if (callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
						&& int.Parse(StringUtil.ConvCharCodeToChar(callbackResult.Item2["1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0"]), System.Globalization.CultureInfo.InvariantCulture) == 1
						&& callbackResult.Item1[1] == 0
						&& callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0")
						&& int.Parse(StringUtil.ConvCharCodeToChar(callbackResult.Item2["1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"]), System.Globalization.CultureInfo.InvariantCulture) == 1)
					{
						return CallbackResult.Succeeded;
					}
					else if (!callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
						&& callbackResult.Item1[1] == 0
						&& !callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"))
					{
						return CallbackResult.Succeeded;
					}
					else if (callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
						&& int.Parse(StringUtil.ConvCharCodeToChar(callbackResult.Item2["1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0"]), System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						return CallbackResult.Succeeded;
					}
				}
				// When both values are present they are logged even if a status code was nonzero.
				// Otherwise the two status codes are logged instead.
				if (callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
					&& callbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"))
				{
					Logger.Debug(LogCategory.UsbPortFirm, string.Format("Firmware Update is Disabled (BrFirmUpdateSupported = {0}, brFirmUpdateEnable = {1})",
						int.Parse(StringUtil.ConvCharCodeToChar(callbackResult.Item2["1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0"]), System.Globalization.CultureInfo.InvariantCulture),
						int.Parse(StringUtil.ConvCharCodeToChar(callbackResult.Item2["1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0"]), System.Globalization.CultureInfo.InvariantCulture)));
				}
				else
				{
					Logger.Debug(LogCategory.UsbPortFirm, string.Format("Error is occured (StatusCode => BrFirmUpdateSupported : {0}, brFirmUpdateEnable : {1}))", callbackResult.Item1[0], callbackResult.Item1[1]));
				}
				return CallbackResult.FailedToJudgeFirmwareUpdateDisabled;
			}
			catch (Exception e)
			{
				Logger.Error(LogCategory.UsbPortFirm, e.Message ?? "");
				// Exceptions, including parse failures, become FirmwareUpdateUsbPortAccessError.
				return CallbackResult.FirmwareUpdateUsbPortAccessError;
			}
		}
		/// <summary>
		/// Returns false only when keywords were read and none matches. A failed count read, a
		/// missing count OID, any nonzero keyword status, no keywords, or an exception all return
		/// true.
		/// </summary>
		public static async Task<bool> CompareFirmwareKey(string modelName, string serialNumber, string fFirmwareKeyword, string vendorId = "", string productId = "")
		{
			try
			{
				// キーワードの個数を確認
				var countCallbackResult = await Task.Run(() =>
				{
					return PmlUtil.GetPmlDataUsbAsync(modelName, serialNumber, vendorId, productId, string.Empty, PjlUsbWrapper.InvalidHandler,
						new List<string> { "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0" });
				});
				// Only the first status code is checked, because one OID was requested.
				if (countCallbackResult.Item1[0] != 0)
				{
					Logger.Debug(LogCategory.UsbPortFirm, "PML (1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0) Error (" + modelName + ", " + serialNumber + ")");
					return true;
				}
				if (!countCallbackResult.Item2.ContainsKey("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0"))
				{
					return true;
				}
				//  Getリクエストの準備
				var countKeywords = Convert.ToInt32(StringUtil.ConvHexString2AsciiString(countCallbackResult.Item2["1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0"]));
				// oidList is a lazy query, not a list. It is enumerated by the PML call and again
				// by each Contains in the filter below. A count of 2 yields OIDs ending .1 and .2.
				var oidList = Enumerable.Range(1, countKeywords).Select(i => string.Concat("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.2.1.2", string.Format(".{0}", i)));

				// キーワードの取得
				var pmlResult = await Task.Run(() =>
				{
					return PmlUtil.GetPmlDataUsbAsync(modelName, serialNumber, vendorId, productId, string.Empty, PjlUsbWrapper.InvalidHandler, oidList);
				});
				// A single nonzero status among the keyword reads makes the method return true,
				// even if other keywords were read.
				if (pmlResult.Item1.Any(x => x != 0))
				{
					return true;
				}

				// 有効なファームウェアキーワードを取得
				var firmwareKeywords = pmlResult.Item2.Where(x => oidList.Contains(x.Key)).Select(x => x.Value);
				//  Getしたファームウェアキーワード数 = 0 の場合 ファームウェアアップデートを続行する
				if (!firmwareKeywords.Any())
				{
					return true;
				}

				// ファームウェアキーワードの検証
				var isMatch = firmwareKeywords.Count(x => StringUtil.ConvHexString2AsciiString(x) == fFirmwareKeyword) >= 1;
				// True when at least one keyword, after hex-to-ASCII conversion, equals
				// fFirmwareKeyword exactly.
				return isMatch;
			}
			catch (Exception e)
			{
				// Unlike the other catch blocks, this one logs at Debug level, and it returns true
				// so the update continues.
				Logger.Debug(LogCategory.UsbPortFirm, e.Message);
				return true;
			}
		}
	}
}
