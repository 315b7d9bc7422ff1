/*
 * Validates and normalizes user-entered device addresses (IPv4 literals, dash-separated IPv4
 * ranges and host names), expands ranges into single addresses, and resolves host names through
 * DNS. CheckIpv4AddressList is the main entry. It tries each entry first as an address through
 * GetIpv4Address, then as a range through CheckIPv4AddressRange, then as a host name through
 * NodeName_ValidCheck. Ranges are sized by CalcIpRangeToIpNumber, expanded by
 * GetIPv4AddressRangeIPs and capped by SpecifiedDeviceMaxCount. The resolution helpers fall back
 * to the device's stored Ip when a name does not resolve. The class holds no state beyond its
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Device;
using System.Runtime.ConstrainedExecution;
using System.Text.RegularExpressions;

namespace Umbrella.Common.Util
{
    public static class IpUtil
    {
        /// <summary>
        /// Cap on addresses for one list: a range whose size exceeds it is left out, and the whole
        /// list is flagged once its total entry count exceeds it.
        /// </summary>
        public const int SpecifiedDeviceMaxCount = 70000;
        public const int MaxDevice = SpecifiedDeviceMaxCount;

        // IPアドレス正規表現キー
        public const string RegexIpAddressKeys = @"[0-9.]";
        // ホスト名正規表現キー
        public const string RegexNodenameKeys = @"[0-9a-zA-Z_\x2d]";


        // ホスト名正規表現
        public static bool NodeName_ValidCheck(string nodeName) => Regex.IsMatch(nodeName, @"^[A-Za-z0-9][A-Za-z0-9_\x2d]{0,31}$");

        /// <summary>
        /// MACアドレス正規表現
        /// </summary>
        private const string RegexMacAddress = @"^([0-9a-fA-F]{2})(([/\s:][0-9a-fA-F]{2}){5})$";
        /// <summary>
        /// MACアドレスチェック(16進表記のみ対応)
        /// </summary>
        public static bool MacAddress_ValidCheck(string macAddress)
        {
            // Six two-digit hex groups are required, and each of the five separators may be '/',
            // whitespace or ':' independently, so "00:11/22 33:44:55" passes while dashes or a
            // bare 12-digit form fail.
            return Regex.IsMatch(macAddress, RegexMacAddress);
        }

        /// <summary>
        /// シリアル・型番 入力チェック
        /// </summary>
        private const string RegexSerialModel = @"^[\x20-\x7E]{1,255}$";
        /// <summary>
        /// Accepts 1 to 255 printable ASCII characters, space included; empty text, control
        /// characters and any non-ASCII character fail.
        /// </summary>
        public static bool SerialAndModel_ValidCheck(string data) => Regex.IsMatch(data, RegexSerialModel);


        /// <summary>
        /// ローカルIPアドレスを獲得
        /// </summary>
        /// <returns>ローラルIPアドレスリスト</returns>
        public static List<IPAddress> GetLocalIpAddress()
        {
            List<IPAddress> localIpList = new List<IPAddress>();

            // The order follows interface enumeration, and the list is empty when no interface is
            // up with a non-loopback address.
            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces in any state other than Up contribute nothing.
                if (network.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation ip in network.GetIPProperties().UnicastAddresses)
                {
                    // Both IPv4 and IPv6 unicast addresses are collected; other families are
                    // skipped.
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork
                        || ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        // IPAddress.IsLoopback covers ::1 and the whole 127.x.x.x block, not just
                        // 127.0.0.1.
                        if (IPAddress.IsLoopback(ip.Address))
                        {
                            continue;
                        }
                        localIpList.Add(ip.Address);
                    }
                }
            }
            return localIpList;
        }


        /// <summary>
        /// IPアドレスの値チェック
        /// </summary>
        /// <param name="ipaddress">IPアドレス</param>
        /// <returns>IPアドレスの異常な値をtrimした値</returns>
        public static string IPAddress_InvalidDataDelete(string ipaddress)
        {
            // Null and empty input both give an empty string, which later fails the IPv4 check.
            if (string.IsNullOrEmpty(ipaddress))
            {
                return string.Empty;
            }
            string resultIPAddress = string.Empty;
            string[] strIPValues = ipaddress.Split('.');

            var values = strIPValues.Select((v, i) => new { Value = v, Index = i });
            foreach (var s in values)
            {
                int intDigit = -1;
                if (int.TryParse(s.Value, out intDigit))
                {
                    resultIPAddress += intDigit.ToString(CultureInfo.InvariantCulture) +
                     ((s.Index < strIPValues.Length - 1) ? "." : string.Empty);
                }
            }
            return resultIPAddress;
        }

        /// <summary>
        /// IPv4アドレス+値のみ有効かのチェック
        /// </summary>
        /// <param name="ipaddress">IPアドレス</param>
        /// <returns>確認結果</returns>
        public static bool IPv4Address_ValidCheck(string ipaddress)
        {
            return Regex.IsMatch(ipaddress,
                @"^(\d|[01]?\d\d|2[0-4]\d|25[0-5])\." +
                @"(\d|[01]?\d\d|2[0-4]\d|25[0-5])\." +
                @"(\d|[01]?\d\d|2[0-4]\d|25[0-5])\." +
                @"(\d|[01]?\d\d|2[0-4]\d|25[0-5])$"
            );
        }

        /// <summary>
        /// IPアドレス文字列をIPアドレス型に変換
        /// ※1バイト毎にチェックし、IPアドレスとして無効な場合falseを返す。
        ///   また、IPアドレスとして無効な値は無視して値取得する。
        /// </summary>
        /// <param name="ipaddress">IPアドレス</param>
        /// <returns>Tuple(True:正常変換、False:異常、正しく変換したIPアドレス])</returns>
        public static Tuple<bool, string> GetIpv4Address(string ipaddress)
        {
            var trimedIpaddress = IPAddress_InvalidDataDelete(ipaddress);

            var isIp = IPv4Address_ValidCheck(trimedIpaddress);
            // On failure the caller's original text is returned, not the normalized text, so
            // CheckIpv4AddressList can retry that text as a range or host name.
            return new Tuple<bool, string>(isIp, isIp ? trimedIpaddress : ipaddress);
        }

        /// <summary>
        /// IPアドレス確認
        /// </summary>
        /// <param name="ipList">IPアドレスリスト</param>
        /// <param name="expandRangeToIp">IPレンジを展開する</param>
        /// <returns>Tuple(確認結果, 変換したIPアドレスリスト])</returns>
        public static Tuple<CheckIpv4AddressListResult, List<string>> CheckIpv4AddressList(List<string> ipList, bool expandRangeToIp = true)
        {
            // 初期化
            CheckIpv4AddressListResult result = CheckIpv4AddressListResult.Success;
            // A single address, range text or host name is added only when that exact text is not
            // yet present, while members of an expanded range are added without that check.
            List<string> resultIpList = new List<string>();

            // An error does not stop the loop: later entries are still processed, and each failure
            // overwrites result, so the value returned is the last error set.
            foreach (string ip in ipList)
            {
                // IPアドレス確認
                Tuple<bool, string> chekcIp = GetIpv4Address(ip);
                if (chekcIp.Item1)
                {
                    // 重複登録追加
                    if (resultIpList.Contains(chekcIp.Item2) == false)
                    {
                        resultIpList.Add(chekcIp.Item2);
                    }
                    continue;
                }
                // The original entry text goes to the range check, because GetIpv4Address hands
                // back the unmodified text when the address check fails.
                Tuple<bool, string> checkIpRange = CheckIPv4AddressRange(ip);
                if (checkIpRange.Item1)
                {
                    // 重複登録追加
                    if (resultIpList.Contains(checkIpRange.Item2) == false)
                    {
                        // 端末数オーバーチェック
                        if (CalcIpRangeToIpNumber(checkIpRange.Item2) > SpecifiedDeviceMaxCount)
                        {
                            // An oversized range is neither expanded nor stored; the entries
                            // around it are still kept.
                            result = CheckIpv4AddressListResult.OverSpecifiedDeviceMaxCountError;
                        }
                        else
                        {
                            if (expandRangeToIp)
                            {
                                resultIpList.AddRange(GetIPv4AddressRangeIPs(checkIpRange.Item2));
                            }
                            else
                            {
                                resultIpList.Add(checkIpRange.Item2);
                            }
                        }
                    }
                    continue;
                }
                // Text that is neither address nor range is kept as a host name when it fits the
                // pattern (1 to 32 characters, first one alphanumeric); it is stored unchanged and
                // not resolved.
                if (NodeName_ValidCheck(ip))
                {
                    // 重複登録追加
                    if (resultIpList.Contains(ip) == false)
                    {
                        resultIpList.Add(ip);
                    }
                    continue;
                }

                // Anything else, an empty string included, flags the list as failed but is
                // otherwise skipped.
                result = CheckIpv4AddressListResult.OtherError;
                continue;
            }

            // The total, with expanded ranges counted address by address, is checked again, so
            // several ranges each within the cap can still exceed it together.
            if (resultIpList.Count > SpecifiedDeviceMaxCount)
            {
                result = CheckIpv4AddressListResult.OverSpecifiedDeviceMaxCountError;
            }

            // 結果返却
            return new Tuple<CheckIpv4AddressListResult, List<string>>(result, resultIpList);
        }


        /// <summary>
        /// IPアドレスレンジのチェック
        /// </summary>
        /// <param name="iprange">IPアドレスレンジ</param>
        /// <returns>Tuple(True:成功、False:失敗、有効範囲に調整したIPアドレスレンジ)</returns>
        public static Tuple<bool, string> CheckIPv4AddressRange(string iprange)
        {
            string[] ipaddresses = iprange.Split('-');
            // Exactly one dash is required; text with no dash or with two dashes fails.
            if (ipaddresses.Length != 2)
            {
                // 失敗（'-'チェック）
                return new Tuple<bool, string>(false, String.Empty);
            }
            string firstIpRange = IPAddress_InvalidDataDelete(ipaddresses[0]);
            string secondIpRange = IPAddress_InvalidDataDelete(ipaddresses[1]);
            if (IPv4Address_ValidCheck(firstIpRange) == false
                || IPv4Address_ValidCheck(secondIpRange) == false
            )
            {
                // 失敗（前後半値チェック）
                return new Tuple<bool, string>(false, String.Empty);
            }
            // A range whose two ends are the same address is rejected rather than treated as one
            // address.
            if (firstIpRange == secondIpRange)
            {
                // 失敗（半値同一）
                return new Tuple<bool, string>(false, String.Empty);
            }
            var ipf = firstIpRange.Split('.');
            var ips = secondIpRange.Split('.');
            for (int i = 0; i < 4; i++)
            {
                int f = 0;
                int.TryParse(ipf[i], out f);
                int s = 0;
                int.TryParse(ips[i], out s);
                if (f > s)
                {
                    // 失敗（数値関連（"前半の値" < "後半の値"））
                    return new Tuple<bool, string>(false, String.Empty);
                }
                else if (f < s)
                {
                    // OK（数値関連チェック）
                    break;
                }
            }
            // 成功（チェック）
            return new Tuple<bool, string>(true, firstIpRange + "-" + secondIpRange);
        }


        /// <summary>
        /// 入力されたIPアドレス範囲のリストを取得する
        /// </summary>
        /// <param name="iprange">IPアドレスレンジ</param>
        /// <returns>IPアドレスレンジ</returns>
        private static List<string> GetIPv4AddressRangeIPs(string iprange)
        {
            List<string> resultIpList = new List<string>();

            // Expects range text already normalized and validated by CheckIPv4AddressRange, and
            // does no checking of its own.
            string[] ipaddresses = iprange.Split('-');
            string firstIpRange = ipaddresses[0];
            string secondIpRange = ipaddresses[1];

            var ipf = firstIpRange.Split('.').Select(str =>
            {
                var success = int.TryParse(str, out var value);
                return (value, success);
            })
            .Where(pair => pair.success)
            .Select(pair => pair.value)
            .ToArray();
            var ips = secondIpRange.Split('.').Select(str =>
            {
                var success = int.TryParse(str, out var value);
                return (value, success);
            })
            .Where(pair => pair.success)
            .Select(pair => pair.value)
            .ToArray();

            int ipnumber = 0;
            for (int i = 0; i < 4; i++)
            {
                ipnumber += ips[i] - ipf[i];
                ipnumber *= 256;
            }
            ipnumber /= 256;

            for (int i = 0; i <= ipnumber; i++)
            {
                if (ipf[3] == 256)
                {
                    ipf[3] = 0;
                    ipf[2]++;
                }

                if (ipf[2] == 256)
                {
                    ipf[2] = 0;
                    ipf[1]++;
                }

                if (ipf[1] == 256)
                {
                    ipf[1] = 0;
                    ipf[0]++;
                }
                resultIpList.Add(string.Join(".", ipf.ToList()));
                // The increment comes after the emit, so the start address itself is the first
                // entry.
                ipf[3]++;
            }

            return resultIpList;
        }

        /// <summary>
        /// The device's web API address: "https://" + address (IPv6 in brackets) + "/" + path,
        /// with "?" + query when one is given.
        /// </summary>
        public static string GetUrl(string address, string path, string query)
        {
            var host = address.Contains(":") && !address.StartsWith("[", StringComparison.Ordinal) ? "[" + address + "]" : address;
            return "https://" + host + "/" + path + (string.IsNullOrEmpty(query) ? string.Empty : "?" + query);
        }

        /// <summary>
        /// An IPv4 literal, or an IPv6 literal when useIpv6 is set.
        /// </summary>
        public static bool IsValidIpAddress(string ipaddress, bool useIpv6 = false)
        {
            // useIpv6 allows an IPv6 address beside an IPv4 one
            return (useIpv6 && IsValidIpv6Address(ipaddress)) || (!string.IsNullOrEmpty(ipaddress) && IPv4Address_ValidCheck(ipaddress));
        }

        public static bool IsValidIpv6Address(string ipaddress)
        {
            // Null is read as empty and gives false; IPv4 text parses but is rejected by the
            // family test.
            return IPAddress.TryParse(ipaddress ?? string.Empty, out var ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// The first IPv4 (or IPv6 when useIpv6) address the host name resolves to; empty when it does not resolve.
        /// </summary>
        public static string GetIpAddressByHost(string hostName, bool useIpv6)
        {
            try
            {
                var family = useIpv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
                // Only the first address of the wanted family is returned, so a name that resolves
                // only to the other family gives an empty string, just as a failed lookup does.
                return Dns.GetHostAddresses(hostName).FirstOrDefault(x => x.AddressFamily == family)?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception from the lookup is logged at debug level and reported as an empty
                // string.
                Log.Logger.Debug(LogCategory.IpUtil, $"Name resolution failed : {hostName} {ex.Message}");
                return string.Empty;
            }
        }

        public static string GetIpAddressByHost(DeviceData data, bool useIpv6)
        {
            // An empty node name skips DNS altogether.
            return string.IsNullOrEmpty(data.NodeName) ? string.Empty : GetIpAddressByHost(data.NodeName, useIpv6);
        }

        /// <summary>
        /// The address to contact: the node name's address when useNodeName is set and it resolves, else the stored Ip.
        /// </summary>
        public static string ResolveName(DeviceData data, bool useNodeName, bool useIpv6)
        {
            var address = useNodeName ? GetIpAddressByHost(data, useIpv6) : string.Empty;
            // When useNodeName is off, or nothing resolves, the stored Ip is returned as it is,
            // even if it is empty.
            return string.IsNullOrEmpty(address) ? data.Ip : address;
        }

        /// <summary>
        /// リストからホストのIPアドレスのIPv4を取得する
        /// </summary>
        /// <param name="data">情報</param>
        /// <returns>IPアドレス</returns>
        public static string GetHostIpv4Address(DeviceData data)
        {
            // Besides returning an address, this sets data.UseNodeName: true only when the node
            // name resolved to an IPv4 address, and false on every other path, a swallowed
            // exception included.
            try
            {
                // 固定なら何もしない
                if (data.BootMethod == BootMethod.Static
                    || string.IsNullOrEmpty(data.NodeName))
                {
                    // A static boot method or a missing node name means the stored Ip is used and
                    // DNS is not consulted.
                    data.UseNodeName = false;
                    return data.Ip;
                }

                // ホスト名がある場合は名前解決をする
                var resolveIpStr = Dns.GetHostAddresses(data.NodeName)
                    .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;

                // Set before the result is checked, and reset below when nothing resolved.
                data.UseNodeName = true;
                if (!string.IsNullOrEmpty(resolveIpStr))
                {
                    // A resolved address that differs from the stored one is logged with the
                    // device's identifying fields, but data.Ip itself is not updated.
                    if (resolveIpStr != data.Ip)
                    {
                        Log.Logger.Debug(LogCategory.IpUtil, $"Name resolved address : {resolveIpStr} (DeviceData Infos => {data.Ip}, {data.NodeName}, {data.ModelName}, {data.Serial})");
                    }
                    return resolveIpStr;
                }
                else
                {
                    data.UseNodeName = false;
                    return data.Ip;
                }
            }
            catch (Exception ex)
            {
            }

            // Reached only after a lookup exception; the device falls back to its stored Ip.
            data.UseNodeName = false;
            return data.Ip;
        }

        /// <summary>
        /// 指定ホスト名のホストのIPアドレスのIPv4を取得する
        /// </summary>
        /// <param name="nodeName">ホスト名</param>
        /// <returns>IPアドレス</returns>
        public static string GetHostIpv4Address(string nodeName)
        {
            try
            {
                // ホスト名がある場合は名前解決をする
                var resolveIpStr = Dns.GetHostAddresses(nodeName)
                    .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;

                // Unlike GetIpAddressByHost, this returns null instead of an empty string when
                // nothing resolves or the lookup throws.
                return string.IsNullOrEmpty(resolveIpStr)
                    ? null
                    : resolveIpStr;
            }
            catch (Exception ex)
            {
            }

            return null;
        }


        /// <summary>
        /// IPアドレスレンジから（IPの個数-1）を算出する
        /// </summary>
        /// <param name="ipRange">IPアドレスレンジ</param>
        /// <returns>IPの個数-1</returns>
        private static long CalcIpRangeToIpNumber(string ipRange)
        {
            string[] ipaddresses = ipRange.Split('-');
            string firstIpRange = ipaddresses[0];
            string secondIpRange = ipaddresses[1];
            var ipf = firstIpRange.Split('.').Select(str =>
            {
                var success = int.TryParse(str, out var value);
                return (value, success);
            })
            .Where(pair => pair.success)
            .Select(pair => pair.value)
            .ToArray();
            var ips = secondIpRange.Split('.').Select(str =>
            {
                var success = int.TryParse(str, out var value);
                return (value, success);
            })
            .Where(pair => pair.success)
            .Select(pair => pair.value)
            .ToArray();

            long ipnumber = 0;
            for (int i = 0; i < 4; i++)
            {
                ipnumber += ips[i] - ipf[i];
                ipnumber *= 256;
            }
            ipnumber /= 256;
            return ipnumber;
        }

        /// <summary>
        /// IPアドレスが指定した範囲内にあるか判定をする
        /// </summary>
        /// <param name="startIpStr">始点IPアドレス</param>
        /// <param name="endIpStr">終点IPアドレス</param>
        /// <param name="ipStr">対象IPアドレス</param>
        /// <returns>判定結果[true = 内, false = 内以外]</returns>
        private static bool IsAddrInRange(string startIpStr, string endIpStr, string ipStr)
        {
            try
            {
                IPAddress startIp;
                IPAddress endIp;
                IPAddress ip;

                // 文字列をIPAddressに変換
                if (IPAddress.TryParse(startIpStr, out startIp) == false
                        || IPAddress.TryParse(endIpStr, out endIp) == false
                        || IPAddress.TryParse(ipStr, out ip) == false)
                {
                    // Any argument that does not parse, null included, counts as out of range.
                    return false;
                }

                var addrF = (UInt32)BitConverter.ToInt32(startIp.GetAddressBytes().AsEnumerable().Reverse().ToArray(), 0);
                var addrS = (UInt32)BitConverter.ToInt32(endIp.GetAddressBytes().AsEnumerable().Reverse().ToArray(), 0);
                var addrT = (UInt32)BitConverter.ToInt32(ip.GetAddressBytes().AsEnumerable().Reverse().ToArray(), 0);

                // Both ends of the range are inclusive.
                return addrT >= addrF && addrT <= addrS;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// プライベートIPかどうか
        /// </summary>
        /// <param name="ipAddr">IPアドレス</param>
        /// <returns>結果</returns>
        public static bool IsPrivateIp(string ipAddr)
        {
            var ret = false;

            // Checks the three RFC 1918 private IPv4 blocks, each inclusively; a match in any one
            // makes the result true, and text that does not parse gives false.
            ret |= IsAddrInRange("10.0.0.0", "10.255.255.255", ipAddr);
            ret |= IsAddrInRange("172.16.0.0", "172.31.255.255", ipAddr);
            ret |= IsAddrInRange("192.168.0.0", "192.168.255.255", ipAddr);

            return ret;
        }
    }
}
