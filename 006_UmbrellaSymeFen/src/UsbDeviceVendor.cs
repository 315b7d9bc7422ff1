namespace Umbrella.SymeFen
{
    public enum UsbDeviceVendor
    {
        // ReSharper disable InconsistentNaming
        Br = 0x04f9,
        Ef = 0x0550,
        Jl = 0x17ef,
        /// <summary>
        /// A composite (miscellaneous class) device of any vendor, as a multi-function printer
        /// shows itself; the caller checks the vendor id.
        /// </summary>
        Misc = 0x00ef,
        /// <summary>
        /// Largest 16-bit value; matches any vendor rather than one maker.
        /// </summary>
        ALL = 0xffff,
        // ReSharper restore InconsistentNaming
    }
}
