namespace Umbrella.SymeFen
{
    public enum UsbDeviceVendor
    {
        // ReSharper disable InconsistentNaming
        Br = 0x04f9,
        Ef = 0x0550,
        Jl = 0x17ef,
        /// <summary>
        /// Largest 16-bit value; matches any vendor rather than one maker.
        /// </summary>
        ALL = 0xffff,
        // ReSharper restore InconsistentNaming
    }
}
