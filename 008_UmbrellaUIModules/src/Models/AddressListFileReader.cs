/*
 * Reads a text file with one entry per line and turns each entry into an ISettingInformation. An
 * entry is tried first as an IPv4 range, then as a single IPv4 address, then as a node name. Lines
 * that match none of these, or whose parsing throws, are dropped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Umbrella.Common.Util;
using UmbrellaUIModules.ViewModels;

namespace UmbrellaUIModules.Models;

internal class AddressListFileReader
{
    // ファイルを読んで代入する
    public IEnumerable<ISettingInformation> Read(string file)
    {
        // Only spaces and line-break characters are trimmed from each line. Errors from
        // File.ReadAllLines, such as a missing file, are not caught here and reach the caller.
        return File.ReadAllLines(file)
            .Select(line => line.Trim(' ', '\r', '\n'))
            .Select(ConvertISettingInformation)
            .Where(address => address != null)
            .ToList();
    }

    private ISettingInformation ConvertISettingInformation(string text)
    {
        // Any exception during parsing turns the line into null, which Read then filters out.
        try
        {
            var result = IpUtil.CheckIPv4AddressRange(text);
            if (result.Item1)
            {
                // The text passed on is the range text returned by CheckIPv4AddressRange, not the
                // raw line.
                return ConvertIPAddressRangeInformation(result.Item2);
            }

            var result2 = IpUtil.GetIpv4Address(text);
            if (result2.Item1)
            {
                return ConvertIPAddressInformation(result2.Item2);
            }


            if (IpUtil.NodeName_ValidCheck(text))
            {
                return new NodeNameInformation(text);
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    private IPAddressInformation ConvertIPAddressInformation(string text)
    {
        return new IPAddressInformation(IPAddress.Parse(text.Trim()));
    }

    private IPAddressRangeInformation ConvertIPAddressRangeInformation(string text)
    {
        // Exactly one dash is required; "a-b-c" yields null and is filtered out in Read.
        var range = text.Split('-');
        if (range.Length != 2)
        {
            return null;
        }

        // Parse throws on a malformed end, and the catch in ConvertISettingInformation turns that
        // into a skipped line.
        var startAddress = IPAddress.Parse(range[0].Trim());
        var endAddrss = IPAddress.Parse(range[1].Trim());

        return new IPAddressRangeInformation(new UnicastAddressRange(startAddress, endAddrss));
    }
}
