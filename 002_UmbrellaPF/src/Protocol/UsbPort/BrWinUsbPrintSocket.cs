using System;
using System.Linq;
using MadWizard.WinUSBNet;

namespace Umbrella.PF.Protocol.UsbPort
{
    /// <summary>
    /// A printer reached through WinUSB (no maker driver installed): the device of the printer
    /// interface class with the given vendor and product id, opened for bulk transfers.
    /// </summary>
    public class BrWinUsbPrintSocket
    {
        /// <summary>The device interface class WinUSB printers are registered under.</summary>
        public static readonly Guid Guid = new Guid("28d78fad-5a12-11d1-ae5b-0000f803a8c2");

        private USBDevice _device;

        public bool Connect(int vendorId, int productId, string serial)
        {
            Close();
            var info = USBDevice.GetDevices(Guid).FirstOrDefault(x => x.VID == vendorId && x.PID == productId);
            if (info == null)
            {
                return false;
            }

            _device = new USBDevice(info);
            return _device.Interfaces.Find(USBBaseClass.VendorSpecific) != null;
        }

        public void Close()
        {
            _device?.Dispose();
            _device = null;
        }
    }
}
