/*
 * Gives typed uint names to the fields and result codes of Windows signature trust verification.
 * uint matches the native 32-bit values, so they can be cast without loss. Only
 * WinVerifyTrustResult is public; the others are internal.
 */
using System;

namespace Umbrella.BackgroundService.Signature
{
    /// <summary>
    /// WinTrustDataChoice
    /// </summary>
    internal enum WinTrustDataChoice : uint
    {
        File = 0x00000001,
        Catalog = 0x00000002,
        Blob = 0x00000003,
        Signer = 0x00000004,
        Certificate = 0x00000005
    }

    internal enum WinTrustDataStateAction : uint
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    internal enum WinTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }

    internal enum WinTrustDataUiChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4
    }

    internal enum WinTrustDataUiContext : uint
    {
        Execute = 0,
        Install = 1
    }

    /// <summary>
    /// Success is 0; every other member has its high bit set, in HRESULT error form, so any nonzero
    /// result is a failure.
    /// </summary>
    public enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800B0001,
        ActionUnknown = 0x800B0002,
        SubjectFormUnknown = 0x800B0003,
        SubjectNotTrusted = 0x800B0004,
        FileNotSigned = 0x800B0100,
        SubjectExplicitlyDistrusted = 0x800B0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800B0101,
        SubjectCertificateRevoked = 0x800B010C,
        UntrustedRoot = 0x800B0109,
        HashMismatch = 0x80091007,
        NotSignedError = 0x80096002,
        ExecutionFailed = 0x80096001,
        TimestampVerificationFailed = 0x80096005,
        UntrustedTestRoot = 0x800B010D,
        /// <summary>
        /// This alias shares SubjectCertExpired's value, so an equality test against either name
        /// matches, and converting that value to a name can return either one.
        /// </summary>
        SubjectCertificateExpired = SubjectCertExpired,
        UntrustedSubPublisher = 0x800B0112,
    }

    /// <summary>
    /// Because this is a Flags enum, members are meant to be combined with | and tested bit by bit.
    /// </summary>
    [Flags]
    internal enum WinTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 0x00000001,
        NoIe4ChainFlag = 0x00000002,
        NoPolicyUsageFlag = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RevocationCheckChainExcludeRoot = 0x00000080,
        SaferFlag = 0x00000100,
        HashOnlyFlag = 0x00000200,
        UseDefaultOsverCheck = 0x00000400,
        LifetimeSigningFlag = 0x00000800,
        CacheOnlyUrlRetrieval = 0x00001000,
        DisableMd2AndMd4 = 0x00002000
    }
}
