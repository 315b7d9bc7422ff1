using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MadWizard.WinUSBNet;
using Umbrella.PF.Control.UsbControl;

namespace Umbrella.PF.Protocol.UsbPort
{
    /// <summary>
    /// PJL and PML exchanges with a scanner (ADS) over the bulk pipes of its vendor-specific
    /// WinUSB interface.
    /// </summary>
    public static class ConnectAdsUsb
    {
        private const int PjlTimeoutSec = 5;

        public static Dictionary<string, string> GetPmlDataAdsUsb(USBDevice usbDev, List<string> oidList)
        {
            return PmlUtil.GetPmlDataAdsUsb(usbDev, oidList);
        }

        /// <summary>Sends a PJL request and reads the answer up to the form feed that ends it.</summary>
        public static byte[] GetPjlDataFromAds(USBDevice usbDev, byte[] data)
        {
            return GetDataFromAds(usbDev, data, PjlTimeoutSec, (received, sent) => received.Contains((byte)'\f'));
        }

        /// <summary>
        /// Sends data and reads until endCheckFunc(received, sent) holds, or, without one, until a
        /// read gives nothing after some data; null when nothing came within readTimeout seconds.
        /// </summary>
        public static byte[] GetDataFromAds(USBDevice usbDev, byte[] data, int readTimeout, Func<byte[], byte[], bool> endCheckFunc = null)
        {
            var usbInterface = usbDev.Interfaces.Find(USBBaseClass.VendorSpecific);
            if (usbInterface == null)
            {
                return null;
            }

            EmptyBuffer(usbDev);
            usbInterface.OutPipe.Write(data);
            var received = new List<byte>();
            var buffer = new byte[4096];
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < readTimeout)
            {
                var read = usbInterface.InPipe.Read(buffer);
                received.AddRange(buffer.Take(read));
                if (endCheckFunc != null ? endCheckFunc(received.ToArray(), data) : read == 0 && received.Count > 0)
                {
                    break;
                }

                if (read == 0)
                {
                    Thread.Sleep(100);
                }
            }

            return received.Count == 0 ? null : received.ToArray();
        }

        /// <summary>Writes data to the device's vendor-specific interface; false when it has none or the write fails.</summary>
        public static bool SendOperationForUsb(USBDevice usbDev, byte[] data)
        {
            var usbInterface = usbDev.Interfaces.Find(USBBaseClass.VendorSpecific);
            try
            {
                usbInterface?.OutPipe.Write(data);
                return usbInterface != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Reads and drops what the device still has to send (at most four reads).</summary>
        public static void EmptyBuffer(USBDevice usbDev)
        {
            var usbInterface = usbDev.Interfaces.Find(USBBaseClass.VendorSpecific);
            var buffer = new byte[4096];
            for (var i = 0; usbInterface != null && i < 4 && usbInterface.InPipe.Read(buffer) > 0; i++)
            {
            }
        }
    }
}
