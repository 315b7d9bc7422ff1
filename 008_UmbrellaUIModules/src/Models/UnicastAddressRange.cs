/*
 * Holds an inclusive IPv4 range, swapping the two ends on construction if needed so StartAddress
 * never sorts after EndAddress. It can list every address in the range.
 */
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

namespace UmbrellaUIModules.Models;

[DataContract]
public class UnicastAddressRange
{
    [DataMember]
    public IPAddress StartAddress { get; private set; }

    [DataMember]
    public IPAddress EndAddress { get; private set; }

    public UnicastAddressRange(IPAddress startAddress, IPAddress endAddress)
    {
        if (string.CompareOrdinal(startAddress.ToStringForComparison(), endAddress.ToStringForComparison()) <= 0)
        {
            StartAddress = startAddress;
            EndAddress = endAddress;
        }
        else
        {
            StartAddress = endAddress;
            EndAddress = startAddress;
        }
    }

    // ユニキャストアドレスリストに追加するときに、追加される範囲のIPアドレス
    public IEnumerable<IPAddress> GetAllIPAddresses()
    {
        var startAddressLong = StartAddress.ToLong();
        var endAddressLong = EndAddress.ToLong();

        for (var addressLong = startAddressLong; addressLong <= endAddressLong; addressLong++)
        {
            yield return addressLong.ToIPAddress();
        }
    }

    public override string ToString()
    {
        return $"{StartAddress}-{EndAddress}";
    }
}
