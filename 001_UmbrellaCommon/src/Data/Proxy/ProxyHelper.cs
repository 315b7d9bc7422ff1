/*
 * Turns a proxy configuration section into a web proxy: Auto mode uses the system default, while
 * Manual and any other mode use the configured server and port, adding credentials when a username
 * is set.
 */
using System.Globalization;
using System.Net;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Data.Proxy
{
	public static class ProxyHelper
	{
		public static IWebProxy CreateWebProxy(ConfigurationSectionProxy config)
		{
			// Normalizes a null server to empty so the single emptiness check below covers both.
			var server = !string.IsNullOrEmpty(config.Server) ? config.Server : string.Empty;

			switch (config.Mode)
			{
				case ConfigurationSectionProxy.ProxyMode.Auto:
					return Proxy.GetDefaultWebProxy();
				case ConfigurationSectionProxy.ProxyMode.Manual:
				default:
					if (!string.IsNullOrEmpty(server))
					{
						if (!string.IsNullOrEmpty(config.ServerPort.ToString(CultureInfo.InvariantCulture)))
						{
							return !string.IsNullOrEmpty(config.Username) ?
								Proxy.GetWebProxy(server, config.ServerPort.ToString(CultureInfo.InvariantCulture), config.Username, config.Password) :
								Proxy.GetWebProxy(server, config.ServerPort.ToString(CultureInfo.InvariantCulture));
						}

						return Proxy.GetDefaultWebProxy();
					}

					// With no server configured, Manual mode falls back to the system default
					// proxy.
					return Proxy.GetDefaultWebProxy();
			}
		}
	}
}
