using System.Net;

namespace Umbrella.BackgroundService
{
    /// <summary>
    /// The TLS versions the service's HTTPS calls (printers' web API, cloud, mail) may use,
    /// set once at start.
    /// </summary>
    internal static class ProtocolSetup
    {
        public static void SetTlsVersion()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
        }
    }
}
