/*
 * Declares five internal uint-backed enums for trust-data options, and each member has an explicit
 * number, so reordering the members keeps their values.
 */
namespace SettingFileEditor.Models
{
    /// <summary>
    /// 無視
    /// </summary>
    internal enum WinTrustDataUiChoice : uint
    {
        /// <summary>
        /// Numbering starts at 1 here, so default(WinTrustDataUiChoice), which is 0, matches no
        /// member.
        /// </summary>
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4
    }

    /// <summary>
    /// 無視
    /// </summary>
    internal enum WinTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }

    /// <summary>
    /// 無視
    /// </summary>
    internal enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5
    }

    /// <summary>
    /// 無視
    /// </summary>
    internal enum WinTrustDataStateAction : uint
    {
        /// <summary>
        /// Ignore is 0, so a zero-initialised value of this type reads as Ignore.
        /// </summary>
        Ignore = 0x00000000,

        Verify = 0x00000001,

        Close = 0x00000002,

        AutoCache = 0x00000003,

        AutoCacheFlush = 0x00000004
    }

    /// <summary>
    /// 無視
    /// </summary>
    internal enum WinTrustDataUiContext : uint
    {
        Execute = 0,
        Install = 1
    }
}
