/*
 * Finds a USB device that exposes the interface GUID in Guid and whose model name and serial
 * number match the caller's, then exchanges PJL commands with it through ConnectAdsUsb. The model
 * name is read as a PML value and the serial number with a PJL query. Get, GetAdsDevice and
 * IsAdsWakeUp each enumerate devices afresh and open each candidate, and they query the serial
 * only after the model matches. Get disposes the device after reading, while GetAdsDevice hands
 * the open device to its caller. PmlRestartCheckAsync polls IsAdsWakeUp once a second to follow
 * the device disconnecting and coming back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Protocol.UsbPort;
using System.Diagnostics;

namespace Umbrella.PF.Control.UsbControl
{
	public static class AdsPjl
	{
		/// <summary>
		/// Returns one PjlData per requested id from the first device whose model and serial both
		/// match. It returns null when no device matches, when pjlIds is empty, or when any
		/// exception is thrown, and such exceptions are not logged.
		/// </summary>
		public static List<PjlData> Get(string modelName, string serialNumber, List<PjlIdContents.PjlId> pjlIds)
		{
			List<USBDeviceInfo> list = USBDevice.GetDevices(AdsPjl.Guid).ToList<USBDeviceInfo>();
			List<PjlData> result;
			try
			{
				foreach (USBDeviceInfo deviceInfo in list)
				{
					// The device is disposed on leaving this block, including after the return
					// below, so all PJL reads finish before disposal.
					using (USBDevice usbDevice = new USBDevice(deviceInfo))
					{
						string adsDeviceModelName = AdsPjl.GetAdsDeviceModelName(usbDevice);
						Logger.Trace(LogCategory.Pml, "[ADSPJLGet] modelName:" + modelName + ",Get modelNameTemp:" + adsDeviceModelName);
						if (!(modelName != adsDeviceModelName))
						{
							string adsDeviceSerialNumber = AdsPjl.GetAdsDeviceSerialNumber(usbDevice);
							Logger.Trace(LogCategory.Pml, "[ADSPJLGet] serialNumber:" + serialNumber + ",Get serialNumberTemp:" + adsDeviceSerialNumber);
							if (!(serialNumber != adsDeviceSerialNumber))
							{
								return AdsPjl.GetAdsDevicePjl(usbDevice, pjlIds);
							}
						}
						else
						{
							result = null;
							continue;
						}
					}
				}
				result = null;
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}
		private static string GetAdsDeviceModelName(USBDevice usbDev)
		{
			string text = MibUtil.ConvertMibId2Oid(MibUtil.MibId.MODELNAME_ID);
			List<string> list = new List<string>();
			list.Add(text);
			return PjlUtil.ConvertAsciiStringData(ConnectAdsUsb.GetPmlDataAdsUsb(usbDev, list), text);
		}
		/// <summary>
		/// Returns an empty string when the device gives no reply; GetAdsDevice and IsAdsWakeUp
		/// retry once on an empty result before comparing.
		/// </summary>
		private static string GetAdsDeviceSerialNumber(USBDevice usbDev)
		{
			byte[] pjlDataFromAds = ConnectAdsUsb.GetPjlDataFromAds(usbDev, PjlSendData.PjlSerialNumPrn);
			if (pjlDataFromAds == null)
			{
				return string.Empty;
			}
			return PjlUtil.AnalysisDinquire(global::System.Text.Encoding.UTF8.GetString(pjlDataFromAds));
		}
		public static string GetAdsDevicePjl(USBDevice usbDev, byte[] data)
		{
			byte[] pjlDataFromAds = ConnectAdsUsb.GetPjlDataFromAds(usbDev, data);
			if (pjlDataFromAds == null)
			{
				return string.Empty;
			}
			return PjlUtil.AnalysisDinquire(global::System.Text.Encoding.UTF8.GetString(pjlDataFromAds));
		}
		public static byte[] GetAdsDevicePjlBytes(USBDevice usbDev, byte[] data)
		{
			return ConnectAdsUsb.GetPjlDataFromAds(usbDev, data);
		}
		public static byte[] GetAdsDeviceBytes(USBDevice usbDev, byte[] data, int readTimeout, Func<byte[], byte[], bool> endCheckFunc = null)
		{
			return ConnectAdsUsb.GetDataFromAds(usbDev, data, readTimeout, endCheckFunc);
		}
		/// <summary>
		/// A null reply is replaced by an empty array, so the UTF-8, ASCII and hex conversions
		/// still succeed. Every id therefore gets one entry, in input order, and null is returned
		/// only when pjlIds is empty.
		/// </summary>
		public static List<PjlData> GetAdsDevicePjl(USBDevice usbDev, List<PjlIdContents.PjlId> pjlIds)
		{
			List<PjlData> list = new List<PjlData>();
			foreach (PjlIdContents.PjlId pjlId in pjlIds)
			{
				byte[] pjlCommandBytes = PjlIdContents.GetPjlCommandBytes(pjlId);
				byte[] pjlDataFromAds = ConnectAdsUsb.GetPjlDataFromAds(usbDev, pjlCommandBytes) ?? new byte[0];
				// ResultHexData is uppercase hex with the dashes removed; for example, bytes 0x41
				// 0x0A give "410A".
				PjlData pjlData = new PjlData(pjlId)
				{
					ResultByteData = pjlDataFromAds,
					ResultData = global::System.Text.Encoding.UTF8.GetString(pjlDataFromAds),
					ResultHexData = BitConverter.ToString(pjlDataFromAds).Replace("-", string.Empty)
				};
				list.Add(pjlData);
				Logger.Trace(LogCategory.Pml, "[ADSPJL] val:" + Logger.ConvForLoggerString(global::System.Text.Encoding.ASCII.GetString(pjlDataFromAds)));
			}
			if (list.Count == 0)
			{
				return null;
			}
			return list;
		}
		/// <summary>
		/// Returns the open matching device, which the caller then owns and must dispose, or null.
		/// result starts as OtherError and becomes NotDeviceError after a model match with a wrong
		/// serial, staying so for later devices. It is Success only when a device is returned.
		/// </summary>
		public static USBDevice GetAdsDevice(string modelName, string serialNumber, out CallbackResult result)
		{
			result = CallbackResult.OtherError;
			USBDevice usbDevice = null;
			try
			{
				List<USBDeviceInfo> list = USBDevice.GetDevices(AdsPjl.Guid).ToList<USBDeviceInfo>();
				foreach (USBDeviceInfo deviceInfo in list)
				{
					// Each candidate that is not returned is disposed before the loop moves on.
					usbDevice = new USBDevice(deviceInfo);
					string adsDeviceModelName = AdsPjl.GetAdsDeviceModelName(usbDevice);
					if (modelName != adsDeviceModelName)
					{
						if (usbDevice != null)
						{
							usbDevice.Dispose();
						}
					}
					else
					{
						string text = AdsPjl.GetAdsDeviceSerialNumber(usbDevice);
						if (string.IsNullOrEmpty(text))
						{
							text = AdsPjl.GetAdsDeviceSerialNumber(usbDevice);
						}
						if (serialNumber == text)
						{
							result = CallbackResult.Success;
							return usbDevice;
						}
						if (usbDevice != null)
						{
							usbDevice.Dispose();
						}
						result = CallbackResult.NotDeviceError;
					}
				}
			}
			catch (Exception)
			{
				if (usbDevice != null)
				{
					usbDevice.Dispose();
				}
			}
			return null;
		}
		public static void EmptyBuffer(USBDevice usbDev)
		{
			ConnectAdsUsb.EmptyBuffer(usbDev);
		}
        /// <summary>
        /// True when some enumerated device matches both model and serial. False when none does or
        /// when any exception occurs, which is logged at debug level.
        /// </summary>
        public static bool IsAdsWakeUp(string modelName, string serial)
        {
            try
            {
                var deviceInfos = USBDevice.GetDevices(AdsPjl.Guid).ToList<USBDeviceInfo>();
                foreach (var child in deviceInfos)
                {
                    using var usbDev = new USBDevice(child);
                    var modemNameTemp = GetAdsDeviceModelName(usbDev);
                    if (modelName != modemNameTemp)
                    {
                        continue;
                    }

                    var child2 = GetAdsDeviceSerialNumber(usbDev);
                    if (String.IsNullOrEmpty(child2))
                    {
                        child2 = GetAdsDeviceSerialNumber(usbDev);
                    }
                    if (serial == child2)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Debug(LogCategory.Ads, string.Format("{0}", e));
                return false;
            }
        }

        /// <summary>
        /// Works in two phases: it first waits until the device is no longer found, then waits
        /// until it is found again. With maxWaitTimeSeconds = 60, if no disconnect is seen within
        /// 6000 ms (60 * 100) it returns true. Otherwise it returns false once 60000 ms have passed
        /// without the device returning.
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
                    var b = IsAdsWakeUp(modelName, serial);

                    if (restart)
                    {
                        if (b)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (!b)
                        {
                            // いったんUSB切断を検知できた場合、これを起動開始と見做す
                            restart = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.Pml, string.Format("{0}", e));
                }

                if (!restart && sw.ElapsedMilliseconds > maxWaitTimeSeconds * 100)
                {
                    Logger.Debug(LogCategory.Pml, "Start of reboot is not detected.It is determined that it has been restarted. (" + modelName + ", " + serial + ")");
                    return true;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            } while (sw.ElapsedMilliseconds < maxWaitTimeSeconds * 1000);

            Logger.Debug(LogCategory.Pml, "GetUsbDeviceReadyStatusAsync : Timeout (" + modelName + ", " + serial + ")");
            return false;
        }

    /// <summary>
    /// Device interface GUID that every enumeration in this class filters on.
    /// </summary>
    public static readonly Guid Guid = new Guid(3364658376U, 42618, 17620, 156, 172, 42, 73, 82, 146, 166, 246);
	}
}
