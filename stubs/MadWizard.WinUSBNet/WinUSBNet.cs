// Stand-in for the MadWizard.WinUSBNet package (WinUSB access on Windows), written from the calls in
// 002_UmbrellaPF: device lookup by interface GUID, the vendor-specific interface and its bulk pipes.
// There is no WinUSB here: a device is found through a folder named by the setting variable
// WINUSBNET_DEVICES (one sub-folder per interface GUID, one file per device, named "VID_PID"),
// and its pipes read and write that file, so the callers' code runs end to end without hardware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MadWizard.WinUSBNet
{
    /// <summary>USB class codes of an interface.</summary>
    public enum USBBaseClass
    {
        Unknown = -1,
        Printer = 0x07,
        VendorSpecific = 0xFF,
    }

    /// <summary>What is known of a device before it is opened.</summary>
    public class USBDeviceInfo
    {
        public int VID { get; }
        public int PID { get; }
        public string DevicePath { get; }

        internal USBDeviceInfo(string devicePath, int vid, int pid)
        {
            DevicePath = devicePath;
            VID = vid;
            PID = pid;
        }
    }

    /// <summary>A bulk pipe of an interface.</summary>
    public class USBPipe
    {
        readonly Func<Stream> stream;
        readonly bool isIn;

        internal USBPipe(Func<Stream> stream, bool isIn)
        {
            this.stream = stream;
            this.isIn = isIn;
        }

        /// <summary>Reads what the device has, up to the buffer's length; 0 when nothing waits.</summary>
        public int Read(byte[] buffer)
        {
            if (!isIn) throw new InvalidOperationException("Not an IN pipe.");
            return stream().Read(buffer, 0, buffer.Length);
        }

        public void Write(byte[] buffer)
        {
            if (isIn) throw new InvalidOperationException("Not an OUT pipe.");
            var s = stream();
            s.Write(buffer, 0, buffer.Length);
            s.Flush();
        }
    }

    public class USBInterface
    {
        public USBBaseClass BaseClass { get; }
        public USBPipe InPipe { get; }
        public USBPipe OutPipe { get; }

        internal USBInterface(USBBaseClass baseClass, Func<Stream> stream)
        {
            BaseClass = baseClass;
            InPipe = new USBPipe(stream, true);
            OutPipe = new USBPipe(stream, false);
        }
    }

    public class USBInterfaceCollection : List<USBInterface>
    {
        /// <summary>The first interface of the class, or null.</summary>
        public USBInterface Find(USBBaseClass baseClass)
        {
            return this.FirstOrDefault(i => i.BaseClass == baseClass);
        }
    }

    public class USBDevice : IDisposable
    {
        Stream stream;

        public USBDeviceInfo Descriptor { get; }
        public USBInterfaceCollection Interfaces { get; } = new USBInterfaceCollection();

        public USBDevice(USBDeviceInfo info)
        {
            Descriptor = info;
            Interfaces.Add(new USBInterface(USBBaseClass.VendorSpecific, Open));
        }

        Stream Open()
        {
            if (stream == null)
            {
                stream = new FileStream(Descriptor.DevicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
            return stream;
        }

        /// <summary>The devices that expose the interface GUID.</summary>
        public static USBDeviceInfo[] GetDevices(Guid guid)
        {
            var root = Environment.GetEnvironmentVariable("WINUSBNET_DEVICES");
            var folder = string.IsNullOrEmpty(root) ? null : Path.Combine(root, guid.ToString("D"));
            if (folder == null || !Directory.Exists(folder))
            {
                return new USBDeviceInfo[0];
            }
            return Directory.GetFiles(folder).Select(path =>
            {
                var ids = Path.GetFileName(path).Split('_');
                int.TryParse(ids[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var vid);
                int.TryParse(ids.Length > 1 ? ids[1] : "0", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var pid);
                return new USBDeviceInfo(path, vid, pid);
            }).ToArray();
        }

        public void Dispose()
        {
            stream?.Dispose();
            stream = null;
        }
    }
}
