namespace Umbrella.Common.Data.Result
{
    /// <summary>
    /// Other is zero, which is the default when no type is set.
    /// </summary>
    public enum CertificateType
    {
        Other = 0,
        Ca = 1,
        Dev = 2,
        Client,
        RootCertificate,
        RawData,
        DevCert,
        preinstall,

        // used by 002 (task log export of certificate tasks)
        CaCertificate,
        DeviceCertificate,
        AutoConfiguration,
        // used by 014
        Device,
        // The names 007 (SettingCommand) passes; the web API takes the name itself, lower-cased.
        CaSigned,
        SSL,
        Trust,
        MACHINE,
        DEVICE,
    }
}
