using System.Linq;
using System.IO;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// Stream writing based on the assumption that the input value always should be escaped (e.g. Product Codes should not give "" as output)
    /// For maximum writing speed -  pre join the inputValues outside the loop
    ///     foreach (DeviceInformation device in devices)
    ///     {
    ///         string[] outputValues = new string[] { device.Ip, device.ProductCode, device.MacAddress };
    ///         EasyCsv.WriteRow(stream, outputValues);
    ///     }
    /// </summary>
    public static class EasyCsv
    {
        public static StreamWriter Open(string filePath)
        {
            // The writer appends to an existing file, and the caller owns it and must dispose it.
            return new StreamWriter(filePath, true);
        }

        public static void WriteRow(StreamWriter sw, string[] items)
        {
            // Backslashes are doubled and quotes doubled, and every field is quoted. Aggregate
            // throws on an empty array, and a null item throws.
            string csvLine = items
                .Select(item => item.Replace("\\", @"\\"))
                .Select(item => "\"" + item.Replace("\"", "\"\"") + "\"")
                .Aggregate((a, b) => a + "," + b);
            sw.WriteLine(csvLine);
        }
    }
}
