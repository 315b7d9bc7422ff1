using System.Net;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// Outbound HTTPS of the programs and the service.
    /// </summary>
    public static class ProtocolSetup
    {
        /// <summary>
        /// Allows TLS 1.2 for outbound connections, beside what the system already allows.
        /// </summary>
        public static void SetTlsVersion()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
