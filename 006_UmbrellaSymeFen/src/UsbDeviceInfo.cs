namespace Umbrella.SymeFen
{
    /// <summary>
    /// A USB printer found by BrUsb: its ids, the device path it is opened by, and what its IEEE
    /// 1284 device id tells (maker, model, command sets).
    /// </summary>
    public class UsbDeviceInfo
    {
        public int VendorID { get; set; }

        public int ProductID { get; set; }

        public string SerialNumber { get; set; }

        public string VendorName { get; set; }

        public string ModelName { get; set; }

        /// <summary>The device path (Windows device interface path).</summary>
        public string Location { get; set; }

        public bool PrintSupport { get; set; }

        public bool ScanSupport { get; set; }
    }
}
