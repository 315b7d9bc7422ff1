/*
 * Builds web proxies: the system default one carrying the current user's network credentials, or
 * one at a "host:port" address, with a username and password when given.
 */
using System.Net;

namespace Umbrella.Common.Data.Proxy
{
	public static class Proxy
	{
		public static IWebProxy GetDefaultWebProxy()
		{
			var proxy = WebRequest.DefaultWebProxy;
			proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

			return proxy;
		}

		public static IWebProxy GetWebProxy(string url, string port)
		{
			// The address is plain concatenation, so "host" and "8080" give "host:8080".
			return new WebProxy(url + @":" + port);
		}

		/// <summary>
		/// If attaching the credentials throws, a proxy for the same address without credentials is
		/// returned.
		/// </summary>
		private static IWebProxy GetWebProxyUser(string url, string port, string user, string password)
		{
			try
			{
				var proxy = GetWebProxy(url, port);
				proxy.Credentials = new NetworkCredential(user, password);

				return proxy;
			}
			catch
			{
				return GetWebProxy(url, port);
			}
		}

		public static IWebProxy GetWebProxy(string url, string port, string user, string password)
		{
			// A null or empty user yields an unauthenticated proxy and the password is ignored.
			return string.IsNullOrEmpty(user) ? GetWebProxy(url, port) : GetWebProxyUser(url, port, user, password);
		}
	}
}
