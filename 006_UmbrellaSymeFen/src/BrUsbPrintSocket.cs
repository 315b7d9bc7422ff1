using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Umbrella.SymeFen
{
    /// <summary>
    /// The print channel of a USB printer (Windows printer class, found by BrUsb): reads and
    /// writes its device path. Read returns 0 when the printer has nothing to give, -1 on error.
    /// </summary>
    public class BrUsbPrintSocket
    {
        private SafeFileHandle _handle;

        /// <summary>Opens the printer with these ids (and this serial number, when one is given).</summary>
        public bool Connect(int vendorId, int productId, string serial)
        {
            Close();
            var device = new BrUsb().EnumerateDevices(UsbDeviceVendor.ALL).FirstOrDefault(d => d.VendorID == vendorId && d.ProductID == productId
                && (string.IsNullOrEmpty(serial) || string.Equals(d.SerialNumber, serial, StringComparison.OrdinalIgnoreCase)));
            if (device == null)
            {
                return false;
            }
            _handle = Open(device.Location);
            return !_handle.IsInvalid;
        }

        public int Read(byte[] buffer, int offset, int length)
        {
            var chunk = new byte[length];
            if (_handle == null || _handle.IsInvalid || !ReadFile(_handle, chunk, length, out var read, IntPtr.Zero))
            {
                return -1;
            }
            Array.Copy(chunk, 0, buffer, offset, read);
            return read;
        }

        public int Write(byte[] buffer, int offset, int length)
        {
            var chunk = new byte[length];
            Array.Copy(buffer, offset, chunk, 0, length);
            return _handle == null || _handle.IsInvalid || !WriteFile(_handle, chunk, length, out var written, IntPtr.Zero) ? -1 : written;
        }

        public void Close()
        {
            _handle?.Dispose();
            _handle = null;
        }

        internal static SafeFileHandle Open(string path)
        {
            const uint genericReadWrite = 0xC0000000;
            const uint shareReadWrite = 3;
            const uint openExisting = 3;
            return CreateFile(path, genericReadWrite, shareReadWrite, IntPtr.Zero, openExisting, 0, IntPtr.Zero);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(SafeFileHandle handle, byte[] buffer, int length, out int read, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(SafeFileHandle handle, byte[] buffer, int length, out int written, IntPtr overlapped);
    }
}
