using System;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Bralenix.Models
{
    /// <summary>
    /// WinTrustDataChoice structure with parameter names.
    /// </summary>
    internal enum WinTrustDataChoice : uint
    {
        /// <summary>
        /// Use pFile (WINTRUST_FILE_INFO).
        /// </summary>
        File = 1,

        /// <summary>
        /// Use pCatalog (WINTRUST_CATALOG_INFO).
        /// </summary>
        Catalog,

        /// <summary>
        /// Use pBlob (WINTRUST_BLOB_INFO).
        /// </summary>
        Blob,

        /// <summary>
        /// Use pSgnr (WINTRUST_SGNR_INFO).
        /// </summary>
        Signer,

        /// <summary>
        /// Use pCert (WINTRUST_CERT_INFO).
        /// </summary>
        Certificate
    }

    // dwUIChoise Suport flags
    internal enum WinTrustDataUiChoice : uint
    {
        /// <summary>
        /// Display all UI.
        /// </summary>
        All = 1,

        /// <summary>
        /// Display no UI.
        /// </summary>
        None,

        /// <summary>
        /// Do not display any negative UI.
        /// </summary>
        NoBad,

        /// <summary>
        /// Do not display any positive UI.
        /// </summary>
        NoGood
    }

    /// <summary>
    /// Only Execute and Install are defined; the underlying type is uint so the value can be passed
    /// straight through to native code.
    /// </summary>
    internal enum WinTrustDataUiContext : uint
    {
        /// <summary>
        /// A trust decision is required for executing file.
        /// </summary>
        Execute = 0,

        /// <summary>
        /// A trust decision is required for installing file.
        /// </summary>
        Install = 1
    }

    /// <summary>
    /// WinTrustDataRevocationChecks structure with parameter names.
    /// </summary>
    internal enum WinTrustDataRevocationChecks : uint
    {
        /// <summary>
        /// Disable revocation checks.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Default revocation checks.
        /// </summary>
        WholeChain = 0x00000001
    }

    /// <summary>
    /// WinTrustDataProvFlags flags enumeration with parameter names.
    /// </summary>
    [Flags]
    internal enum WinTrustDataProvFlags : uint
    {
        /// <summary>
        /// Use IE 4.0 trust assuming Trust Provider requires callback.
        /// Disable revocation checking if a flag is not defined.
        /// </summary>
        UseIe4TrustFlag = 0x00000001,

        /// <summary>
        /// Do not use Internet Explorer cached certificates and CTLs. Only recently use
        /// cached certificates and CTLs should be used.
        /// </summary>
        NoIe4ChainFlag = 0x000000002,

        /// <summary>
        /// Ignore policy usage verification.
        /// </summary>
        NoPolicyUsageFlag = 0x00000004,

        /// <summary>
        /// Do not check expired certificates.
        /// </summary>
        RevocationCheckNone = 0x00000010,

        /// <summary>
        /// Check the end certificate only.
        /// </summary>
        RevocationCheckEndCert = 0x00000020,

        /// <summary>
        /// Check certificate revocation lists before certificate expiration.
        /// </summary>
        RevocationCheckChain = 0x00000040,

        /// <summary>
        /// Check revocation for all certificates in the certificate chain except the root certificate.
        /// </summary>
        RevocationCheckChainExcludeRoot = 0x00000080,

        /// <summary>
        /// Ignore Safer restrictions.
        /// </summary>
        SaferFlag = 0x00000100,

        /// <summary>
        /// Only verify hash of the pszImagePath member of WINTRUST_FILE_INFO structure
        /// referenced by the pFile parameter of the WINTRUST_DATA structure.
        /// </summary>
        HashOnlyFlag = 0x00000200,

        /// <summary>
        /// Use default OSVersionCheck behavior when the wMajorVersion,
        /// wMinorVersion, wBuildNumber, and wSuiteMask members of the
        /// WINTRUST_DATA.OSVersionInfo structure are zero.
        /// </summary>
        UseDefaultOsverCheck = 0x00000400,

        /// <summary>
        /// Verify certificates expiration using the "current" time.
        /// </summary>
        LifetimeSigningFlag = 0x00000800,

        /// <summary>
        /// Use only the local cache for revocation checks.
        /// </summary>
        CacheOnlyUrlRetrieval = 0x00001000,

        /// <summary>
        /// Ignore MD2 and MD4 encryption algorithms.
        /// </summary>
        DisableMd2AndMd4 = 0x00002000,
    }

    /// <summary>
    /// WinTrustDataStateAction structure with parameter names.
    /// </summary>
    internal enum WinTrustDataStateAction : uint
    {
        /// <summary>
        /// Ignore WinTrustData.StateData value.
        /// </summary>
        Ignore = 0,

        /// <summary>
        /// A trust provider can use this value to allocate and initialize state data.
        /// </summary>
        Verify = 1,

        /// <summary>
        /// Release state data after the call has completed.
        /// </summary>
        Close = 2,

        /// <summary>
        /// Cache state data.
        /// </summary>
        AutoCache = 3,

        /// <summary>
        /// Flush cached state data.
        /// </summary>
        AutoCacheFlush = 4,
    }

    /// <summary>
    /// A value that receives the result of the trust provider actions performed.
    /// </summary>
    public enum WinVerifyTrustResult : uint
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0x00000000,

        /// <summary>
            /// The trust provider is not specified in the Trust Provider Database (TPD) or no Plug-in or other registered
            /// functions can provide the functionality required by the action parameter.For example, this return value
            /// occurs if the action parameter specifies WINTRUST_ACTION_GENERIC_VERIFY_V2 and no trust provider is registered
    /// for the specified form.
    /// </summary>
    ProviderUnknown = 0x800B0001,

        /// <summary>
        /// The trust provider does not support the specified action. For example, this return value occurs if the action
        /// parameter specifies WINTRUST_ACTION_GENERIC_VERIFY_V2 or DRIVER_ACTION_VERIFY, but the corresponding trust
        /// provider does not support that action.
        /// </summary>
        ActionUnknown = 0x800B0002,

        /// <summary>
        /// The trust provider does not support the form specified for the subject. For example, this return value occurs if
        /// the action parameter specifies WINTRUST_ACTION_GENERIC_VERIFY_V2 and hWnd is set to INVALID_HANDLE_VALUE but the
        /// trust provider does not support file-based signatures.
        /// </summary>
        SubjectFormUnknown = 0x800B0003,

        /// <summary>
        /// The subject failed the specified verification action. This value would be returned by signature checks after it is
        /// determined that a file has been altered or corrupted. Do not use this element to return certificate store failures
        /// or certificate validity failures such as an expired certificate, which is returned as CERT_E_EXPIRED.
        /// </summary>
        SubjectNotTrusted = 0x800B0004,

        /// <summary>
        /// The file is not signed.
        /// </summary>
        FileNotSigned = 0x800B0100,

        /// <summary>
            /// The hash that represents the subject or the publisher was not explicitly trusted by the admin and admin policy
    /// has disabled user trust.No signature, publisher or time stamp errors are returned.
    /// </summary>
    SubjectExplicitlyDistrusted = 0x800B0111,

        /// <summary>
        /// The signature is present, but invalid.
        /// </summary>
        SignatureOrFileCorrupt = 0x80096010,

        /// <summary>
        /// The signing certificate is expired.
        /// </summary>
        SubjectCertExpired = 0x800B0101,

        /// <summary>
        /// The signing certificate has been revoked.
        /// </summary>
        SubjectCertificateRevoked = 0x800B010C,

        /// <summary>
        /// A certification chain processed correctly, but one of the CA certificates is not trusted by the policy provider.
        /// </summary>
        UntrustedRoot = 0x800B0009
    }
}
