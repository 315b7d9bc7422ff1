/*
 * Converts IPv4 addresses between text, IPAddress and a number. Text is accepted only when it
 * contains a dotted four-number pattern, has its leading zeros removed, and then parses. ToLong
 * and the long overload of ToIPAddress treat the four bytes as base-256 digits, so addresses can
 * be stepped through numerically. ToStringForComparison pads each byte to three digits so ordinal
 * string order follows numeric order.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace UmbrellaUIModules.Models;

public static class IPAddressHelper
{
    public static IPAddress ToIPAddress(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        // The pattern is not anchored, so text only has to contain four dotted numbers somewhere;
        // TryParse below does the final check.
        const string ipV4Regex = @"[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}";
        if (!Regex.IsMatch(text, ipV4Regex))
        {
            return null;
        }

        var noSpecialIpText = text.RemoveZero();
        if (!IPAddress.TryParse(noSpecialIpText, out var ipAddress))
        {
            return null;
        }

        return ipAddress;
    }

    public static bool IsIpAddress(this string text)
    {
        return text.ToIPAddress() != null;
    }

    private static string RemoveZero(this string text)
    {
        return text.Split('.')
            .Select(numString => numString.TrimStart('0'))
            .Select(numString => string.IsNullOrEmpty(numString) ? "0" : numString)
            .Aggregate((p, q) => $"{p}.{q}");
    }

    /// <summary>
    ///     IPアドレスの大小比較用に加工します。
    ///     足りない桁数は0で埋め合わせます。
    /// </summary>
    /// <param name="ip"></param>
    /// <returns></returns>
    public static string ToStringForComparison(this IPAddress ip)
    {
        var bytes = ip.GetAddressBytes();
        return $"{bytes[0]:d3}.{bytes[1]:d3}.{bytes[2]:d3}.{ip.GetAddressBytes()[3]:d3}";
    }


    public static long ToLong(this IPAddress ip)
    {
        var bytes = ip.GetAddressBytes();
        var ipLong =
            (long)((bytes[0] * Math.Pow(256, 3)) + (bytes[1] * Math.Pow(256, 2)) +
                   (bytes[2] * Math.Pow(256, 1)) + bytes[3]);
        return ipLong;
    }

    public static IPAddress ToIPAddress(this long data)
    {
        // Reverses ToLong by taking base-256 digits from the most significant down, so 3232235786
        // gives back 192.168.1.10.
        var value1 = (byte)(data / Math.Pow(256, 3));
        var value2 = (byte)((data % Math.Pow(256, 3)) / Math.Pow(256, 2));
        var value3 = (byte)((data % Math.Pow(256, 2)) / Math.Pow(256, 1));
        var value4 = (byte)(data % Math.Pow(256, 1));

        return new IPAddress(new[] { value1, value2, value3, value4 });
    }
}
