namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// The list is defined as RFC3808.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public enum CharsetRfc3808
    {
        /// <summary>
        /// These numbers are the registered charset values, not sequential indexes. Unknown = 0 is
        /// a local value for anything not listed.
        /// </summary>
        IsoLatin1 = 4,
        // used by 002 (USB discovery): US-ASCII
        US = 3,
        IsoLatin2 = 5,
        IsoLatinCyrillic = 8,
        IsoLatin5 = 12,
        Shiftjis = 17,
        Utf8 = 106,
        Roman8 = 2004,
        Unknown = 0,
        None = -1
    }
}
