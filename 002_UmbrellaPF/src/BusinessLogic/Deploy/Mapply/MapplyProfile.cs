/*
 * Holds one row of a deployment profile, extended with the setting-file path, the device and
 * package passwords, the unique replacement values and the SettingFileData that MapplyManager
 * builds from them. When output is requested, it adds an Output column to the result file. IsMatch
 * ties a device to a row.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public class MapplyProfile : McommonProfile
    {
        public SettingFileData SettingFileData { get; set; }

        public string DevicePassword { get; set; } = "";

        public string OriginalFilePath { get; set; } = "";

        public string PackagePassword { get; set; } = "";

        /// <summary>
        /// The list allows repeated keys, but MapplyManager turns these pairs into a dictionary,
        /// where a repeated key throws.
        /// </summary>
        public List<(string key, string value)> UniqueValues { get; } = new List<(string key, string value)>();

        public override McommonResultObject ResultObject { get; set; } = new McommonResultObject();

        public MapplyProfile(string[] values = null) : base(values)
        {
        }

        public string ResultOutputFilePath { get; set; }

        public override IEnumerable<string> GetResultFileHeader(bool withOutput)
        {
            var columns = base.GetResultFileHeader(withOutput);
            if (withOutput)
            {
                columns = columns.Concat(new[] { "Output" });
            }
            return columns;
        }

        public override IEnumerable<string> GetResultFileData(bool withOutput)
        {
            var columns = base.GetResultFileData(withOutput);
            if (withOutput)
            {
                // The Output value comes from the result object's ResultOutputFilePath, not from
                // this profile's own property with the same name.
                columns = columns.Concat(new[] { (ResultObject as MapplyResultObject).ResultOutputFilePath });
            }
            return columns;
        }

        public bool IsMatch(Common.Data.Device.DeviceData device)
        {
            var ipAndNodeNameOk = device.Ip == IpAddress || device.NodeName == NodeName;
            if (string.IsNullOrEmpty(SerialNumber))
            {
                return ipAndNodeNameOk;
            }
            else
            {
                return ipAndNodeNameOk && device.Serial == SerialNumber;
            }
        }
    }
}
