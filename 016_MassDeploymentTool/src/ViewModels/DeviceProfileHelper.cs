/*
 * Extension methods that turn a DeviceProfile's connection details into display text, returning
 * placeholder values when the connection is not IP.
 */
using System;
using System.Net;
using Umbrella.PF.Control.Deploy;
using UmbrellaUIModules.Models;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// 拡張機能
	/// </summary>
	public static class DeviceProfileHelper
	{
		/// <summary>
		/// デバイスプロファイルからIPアドレスもしくはUSB接続を取得します(ソート処理専用)
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		public static string GetIPAddressOrUSBForSorting(this DeviceProfile self)
		{
			// Only an IP connection whose address parses is converted with ToStringForComparison.
			// A null profile, a non-IP connection or an unparsable address falls back to the plain
			// text, which is empty for a null profile.
			if ((self?.Interface?.Connection != DeviceInterface.ConnectionType.IP) || !IPAddress.TryParse(self.GetIPAddressOrUSB(), out IPAddress ipaddress))
			{
				return self?.GetIPAddressOrUSB() ?? string.Empty;
			}
			else
			{
				return ipaddress.ToStringForComparison();
			}
		}

		/// <summary>
		/// デバイスプロファイルからIPアドレスもしくはUSB接続を取得します
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		public static string GetIPAddressOrUSB(this DeviceProfile self)
		{
			// A missing profile or interface gives an empty string instead of throwing. USB,
			// Netbios and any other connection type also give an empty string, so only IP yields
			// text.
			if (self?.Interface == null)
			{
				return String.Empty;
			}

			switch (self.Interface.Connection)
			{
				case DeviceInterface.ConnectionType.IP:
					return self.Interface.IPAddress;

				case DeviceInterface.ConnectionType.USB:
					return String.Empty;

				case DeviceInterface.ConnectionType.Netbios:
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// デバイスプロファイルからノード名を取得します
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static string GetNodeName(this DeviceProfile self)
		{
			if (self == null)
			{
				throw new ArgumentNullException(nameof(self));
			}

			// Unlike GetIPAddressOrUSB, a null profile throws here; non-IP connections give an
			// empty node name.
			return self.Interface.Connection == DeviceInterface.ConnectionType.IP
				? self.Interface.NodeName
				: String.Empty;
		}

		/// <summary>
		/// デバイスプロファイルからMacアドレスを取得します
		/// </summary>
		/// <param name="self"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static string GetMacAddress(this DeviceProfile self)
		{
			if (self == null)
			{
				throw new ArgumentNullException(nameof(self));
			}

			// Non-IP connections give "-" here, not the empty string used by the other methods.
			return self.Interface.Connection == DeviceInterface.ConnectionType.IP
				? self.Interface.MACAddress
				: "-";
		}
	}
}
