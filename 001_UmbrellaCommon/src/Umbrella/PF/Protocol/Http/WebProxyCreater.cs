/*
 * Returns the system default web proxy after setting its credentials to the current user's default
 * network credentials.
 */
using System.Net;

namespace Umbrella.PF.Protocol.Http
{
    internal class WebProxyCreater
    {
        public static IWebProxy CreateDefault()
        {
            var proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            return proxy;
        }
    }
}
