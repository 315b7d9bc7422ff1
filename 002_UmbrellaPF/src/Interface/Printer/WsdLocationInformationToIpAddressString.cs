/*
 * Pulls the first run of four dot-separated groups of one to three digits from WSD location text;
 * no match, or a thrown error such as null input, gives an empty string.
 */
using System.Text.RegularExpressions;

namespace Umbrella.PF.Interface.Printer
{
    public static class WsdLocationInformationToIpAddressString
    {
        public static string ToIpAddressString(string locationInformation)
        {
            try
            {
                return Regex.Match(locationInformation, @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}").Value;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
