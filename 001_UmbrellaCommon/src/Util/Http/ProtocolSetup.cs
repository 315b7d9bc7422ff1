using System.Net;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// Sets the TLS versions the programs' HTTPS connections offer (called once at start).
    /// </summary>
    public static class ProtocolSetup
    {
        public static void SetTlsVersion()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | (SecurityProtocolType)12288; // 12288: TLS 1.3
        }
    }
}
