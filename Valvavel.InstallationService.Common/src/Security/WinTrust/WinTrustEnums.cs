using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.WinTrust
{
    /// <summary>
    /// Bits for the dwProvFlags field of WINTRUST_DATA; they may be combined.
    /// </summary>
    [Flags]
    enum WinTrustDataProvFlags : uint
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
        DisableMD2andMD4 = 0x00002000
    }

    /// <summary>
    /// Values for dwUIChoice; None suppresses all trust dialogs.
    /// </summary>
    enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4,
    }

    enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1
    }

    /// <summary>
    /// Values for fdwRevocationChecks.
    /// </summary>
    enum WinTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001,
    }

    /// <summary>
    /// Values for dwStateAction: a Verify call leaves state open that a later call with Close must
    /// release.
    /// </summary>
    enum WinTrustDataStateAction : uint
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    /// <summary>
    /// Values for dwUnionChoice; File means the union points to a WINTRUST_FILE_INFO.
    /// </summary>
    enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5,
    }

    /// <summary>
    /// WinVerifyTrust returns these HRESULTs cast to uint; only Success (0) means the signature was
    /// accepted.
    /// </summary>
    enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800B0001,           // Trust provider is not recognized on this system
        ActionUnknown = 0x800B0002,             // Trust provider does not support the specified action
        SubjectFormUnknown = 0x800B0003,        // Trust provider does not support the form specified for the subject
        SubjectNotTrusted = 0x800B0004,         // Subject failed the specified verification action
        FileNotSigned = 0x800B0100,             // TRUST_E_NOSIGNATURE - File was not signed
        SubjectExplicitlyDistrusted = 0x800B0111,  // Signer's certificate is in the Untrusted Publishers store
        SignatureOrFileCorrupt = 0x80096010,    // TRUST_E_BAD_DIGEST - file was probably corrupt
        SubjectCertExpired = 0x800B0101,        // CERT_E_EXPIRED - Signer's certificate was expired
        SubjectCertificateRevoked = 0x0800B010, // Subject's certificate was revoked
        IOError = 0x80092003,                   // Error is due to I/O problem, for example, bad file path
    }
}
