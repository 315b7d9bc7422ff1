namespace Umbrella.Common.Data.Result
{
    /// <summary>
    /// The kind of certificate operation requested from a device.
    /// </summary>
    public enum CertJobType
    {
        CreateCsr = 0,
        InstallCsrCert = 1,
        CreateSelfSignedCert = 2,

        // used by 002 (web API, certificates, send)
        InstallCert,
        // The names 007 (SettingCommand) passes.
        Csr = CreateCsr,
        SelfSignedCert = CreateSelfSignedCert,
        IssueSignedCertificate = CreateCsr,
    }
}
