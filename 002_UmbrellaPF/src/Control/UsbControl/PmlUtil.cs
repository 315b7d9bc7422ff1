/*
 * Reads and writes PML values on a USB printer in two ways: through UsbSwitcher with a driver name
 * and printer handle, or directly over the vendor-specific pipes of an opened WinUSB device. Both
 * encode requests and decode replies with SettingPjlConvertHelper. The direct-pipe methods drain
 * stale input, write the request, then poll for a reply in one-second rounds. PmlRestartCheckAsync
 * uses the printer-handle check and a serial-number read to follow a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using System.Diagnostics;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.UsbControl
{
	public static class PmlUtil
	{
		/// <summary>
		/// True when the model-name read returns code 0 with either an empty reply or one whose
		/// ASCII text starts with "8000". Any other reply, or a nonzero code, gives false.
		/// </summary>
		public static async Task<bool> IsSupportedPmlAsync(string modelName, string serialNumber, string vendorId, string productId, string driverName, IntPtr hPrinter)
		{
			PmlWrapper pmlWrapper = new PmlWrapper();
			List<string> oidList = new List<string> { MibUtil.ConvertMibId2Oid(MibUtil.MibId.MODELNAME_ID) };
			byte[] readOidBytes = pmlWrapper.ConvertOidsForPml(oidList);
			ValueTuple<byte[], int> getDataLength = await new UsbSwitcher(new DeviceData
			{
				ModelName = modelName,
				Serial = serialNumber,
				VendorId = vendorId,
				ProductId = productId,
				CommunicationType = CommunicationType.WIA
			}, CancellationToken.None).GetReadBackFromPml(driverName, hPrinter, readOidBytes, oidList.Count, 5);
			byte[] readback = getDataLength.Item1;
			int result = getDataLength.Item2;
			if (result != 0)
			{
				return false;
			}
			if (readback.Length != 0 && !Encoding.ASCII.GetString(readback).StartsWith("8000", StringComparison.Ordinal))
			{
				return false;
			}
			return true;
		}
		public static async Task<Tuple<List<int>, Dictionary<string, string>>> GetPmlDataUsbAsync(string modelName, string serialNumber, string vendorId, string productId, string driverName, IntPtr hPrinter, IEnumerable<string> oidList)
		{
			List<int> errorCodes = new List<int>();
			Dictionary<string, string> returnDictionary = new Dictionary<string, string>();
			SettingPjlConvertHelper pmlHelper = new SettingPjlConvertHelper(new SettingPjlConvertHelper.PjlConvertOptions());
			foreach (string oid in oidList)
			{
				// Each OID goes in its own request through a new UsbSwitcher, so one failed read
				// does not affect the others.
				byte[] sendOids = pmlHelper.ConvertForGetPml(new List<string> { oid });
				ValueTuple<byte[], int> getPmlData = await new UsbSwitcher(new DeviceData
				{
					ModelName = modelName,
					Serial = serialNumber,
					VendorId = vendorId,
					ProductId = productId,
					CommunicationType = CommunicationType.WIA
				}, CancellationToken.None).GetReadBackFromPml(driverName, hPrinter, sendOids, 1, 30);
				byte[] readback = getPmlData.Item1;
				int result = getPmlData.Item2;
				// errorCodes holds one code per OID in input order, even for a duplicate OID,
				// whose dictionary value is overwritten by the later read.
				errorCodes.Add(result);
				if (result == 0 && readback != null)
				{
					Dictionary<string, object> analyzedResult = pmlHelper.AnalyzeAcquiredDataPml(readback);
					if (analyzedResult != null && analyzedResult.Any<KeyValuePair<string, object>>() && oid == analyzedResult.Keys.First<string>())
					{
						returnDictionary[oid] = analyzedResult.Values.First<object>().ToString();
					}
				}
			}
			return new Tuple<List<int>, Dictionary<string, string>>(errorCodes, returnDictionary);
		}
		/// <summary>
		/// Returns the transport code when it is nonzero or when the reply is null, so code 0 with
		/// a null reply returns 0. It returns -1 when the reply decodes to nothing, -2 when it
		/// names another OID, and 0 otherwise.
		/// </summary>
		public static async Task<int> SetPmlDataAsync(string modelName, string serialNumber, string vendorId, string productId, string driverName, IntPtr hPrinter, string oid, object value)
		{
			SettingPjlConvertHelper pmlHelper = new SettingPjlConvertHelper(new SettingPjlConvertHelper.PjlConvertOptions());
			byte[] sendOids = pmlHelper.ConvertForSetPml(oid, value);
			ValueTuple<byte[], int> setPmlData = await new UsbSwitcher(new DeviceData
			{
				ModelName = modelName,
				Serial = serialNumber,
				VendorId = vendorId,
				ProductId = productId,
				CommunicationType = CommunicationType.WIA
			}, CancellationToken.None).GetReadBackFromPml(driverName, hPrinter, sendOids, 1, 30);
			byte[] readback = setPmlData.Item1;
			int result = setPmlData.Item2;
			if (result != 0 || readback == null)
			{
				return result;
			}
			Dictionary<string, object> analyzedResult = pmlHelper.AnalyzeAcquiredDataPml(readback);
			if (analyzedResult == null || !analyzedResult.Any<KeyValuePair<string, object>>())
			{
				return -1;
			}
			if (oid != analyzedResult.Keys.First<string>())
			{
				return -2;
			}
			return 0;
		}
		public static Dictionary<string, string> GetPmlDataAdsUsb(USBDevice usbDev, List<string> oidList)
		{
			SettingPjlConvertHelper settingPjlConvertHelper = new SettingPjlConvertHelper(new SettingPjlConvertHelper.PjlConvertOptions());
			byte[] array = settingPjlConvertHelper.ConvertForGetPml(oidList);
			USBInterface usbinterface = usbDev.Interfaces.Find(USBBaseClass.VendorSpecific);
			Dictionary<string, string> results = new Dictionary<string, string>();
			// Every requested OID starts as an empty string, so missing values show as empty. This
			// runs outside the try, so a duplicate OID makes Add throw to the caller.
			oidList.ForEach(delegate(string x)
			{
				results.Add(x, string.Empty);
			});
			try
			{
				byte[] array2 = new byte[2048];
				int i = 0;
				// Discards stale input with up to four reads, stopping at the first read that
				// returns no data.
				for (int num = 0; num <= 3; num++)
				{
					i = usbinterface.InPipe.Read(array2);
					if (i == 0)
					{
						break;
					}
				}
				Array.Clear(array2, 0, 2048);
				usbinterface.OutPipe.Write(array);
				// Up to four rounds, each a one-second sleep followed by up to four reads, so
				// waiting for a reply that never comes takes at least four seconds.
				for (int j = 0; j <= 3; j++)
				{
					Thread.Sleep(1000);
					for (int num2 = 0; num2 <= 3; num2++)
					{
						i = usbinterface.InPipe.Read(array2);
						if (i != 0)
						{
							break;
						}
					}
					// Only the first i bytes of the last read are decoded, and later rounds
					// overwrite earlier values for the same key.
					Dictionary<string, object> dictionary = settingPjlConvertHelper.AnalyzeAcquiredDataPml(array2.Take(i).ToArray<byte>());
					foreach (KeyValuePair<string, object> keyValuePair in dictionary)
					{
						results[keyValuePair.Key] = (string)keyValuePair.Value;
					}
					// Stops once the number of non-empty values equals the number of requested
					// OIDs.
					if (results.Values.Count((string x) => x != string.Empty) == oidList.Count)
					{
						break;
					}
				}
			}
			catch (Exception)
			{
			}
			// Any exception, including a failed cast of a decoded value to string, ends the
			// exchange and returns whatever values were filled so far.
			return results;
		}
		/// <summary>
		/// Uses the same drain, write and poll sequence as GetPmlDataAdsUsb with a 1024-byte
		/// buffer. It returns true once a decoded reply contains the OID as a key, and false after
		/// four rounds without one or on any exception.
		/// </summary>
		public static bool SetPmlLDataAdsUsb(USBDevice usbDev, string oid, object value)
		{
			SettingPjlConvertHelper settingPjlConvertHelper = new SettingPjlConvertHelper(new SettingPjlConvertHelper.PjlConvertOptions());
			byte[] array = settingPjlConvertHelper.ConvertForSetPml(oid, value);
			USBInterface usbinterface = usbDev.Interfaces.Find(USBBaseClass.VendorSpecific);
			bool result = false;
			try
			{
				byte[] array2 = new byte[1024];
				int i = 0;
				for (int num = 0; num <= 3; num++)
				{
					i = usbinterface.InPipe.Read(array2);
					if (i == 0)
					{
						break;
					}
				}
				Array.Clear(array2, 0, 1024);
				usbinterface.OutPipe.Write(array);
				for (int j = 0; j <= 3; j++)
				{
					Thread.Sleep(1000);
					for (int num2 = 0; num2 <= 3; num2++)
					{
						i = usbinterface.InPipe.Read(array2);
						if (i != 0)
						{
							break;
						}
					}
					Dictionary<string, object> dictionary = settingPjlConvertHelper.AnalyzeAcquiredDataPml(array2.Take(i).ToArray<byte>());
					if (dictionary.Select((KeyValuePair<string, object> x) => x.Key).ToList<string>().Contains(oid))
					{
						result = true;
						break;
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}
		/// <summary>
		/// Uses the same two-phase check as the AdsPjl version, testing presence with
		/// IsOpenPrinterHandler. After a disconnect, success also needs the handle to open and a
		/// serial-number PML read whose first error code is 0.
		/// </summary>
		public static async Task<bool> PmlRestartCheckAsync(string modelName, string serial, long maxWaitTimeSeconds)
		{
			bool restart = false;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			do
			{
				try
				{
					PjlUsbWrapper pjlUsb = new PjlUsbWrapper(modelName, serial);
					bool isOpenPrinterHandler = pjlUsb.IsOpenPrinterHandler();
					if (restart)
					{
						if (isOpenPrinterHandler && (await Task.Run<Tuple<List<int>, Dictionary<string, string>>>(() => PmlUtil.GetPmlDataUsbAsync(modelName, serial, string.Empty, string.Empty, string.Empty, PjlUsbWrapper.InvalidHandler, new List<string> { MibUtil.ConvertMibId2Oid(MibUtil.MibId.SERIALNUMBER) }))).Item1[0] == 0)
						{
							return true;
						}
					}
					else if (!isOpenPrinterHandler)
					{
						restart = true;
					}
				}
				catch (Exception ex)
				{
					Logger.Error(LogCategory.Pml, string.Format("{0}", ex));
				}
				// The no-disconnect shortcut waits maxWaitTimeSeconds * 100 ms, for example 3000
				// ms for a 30-second limit, while the loop itself runs for up to 30000 ms.
				if (!restart && sw.ElapsedMilliseconds > maxWaitTimeSeconds * 100L)
				{
					Logger.Debug(LogCategory.Pml, "Start of reboot is not detected.It is determined that it has been restarted. (" + modelName + ", " + serial + ")");
					return true;
				}
				await Task.Delay(1000).ConfigureAwait(false);
			}
			while (sw.ElapsedMilliseconds < maxWaitTimeSeconds * 1000L);
			Logger.Debug(LogCategory.Pml, "GetUsbDeviceReadyStatusAsync : Timeout (" + modelName + ", " + serial + ")");
			return false;
		}
		private const int TimeoutPml = 5;
	}
}
