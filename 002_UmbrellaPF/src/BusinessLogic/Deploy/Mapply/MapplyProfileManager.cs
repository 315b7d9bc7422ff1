/*
 * Turns the rows of a deploy profile into MapplyProfile objects that carry a setting file path and
 * passwords. The base constructor loads the CSV. This class then tightens header validation and
 * maps each data row through column positions found once from the header row. Passwords from a
 * deploy key opened from the options replace the per-row Password and Package Password columns.
 * The File Path value is resolved against the profile file's own location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
#pragma warning disable CS8618
    public class MapplyProfileManager : McommonProfileManager
    {
        /// <summary>
        /// Kept for the deploy key lookups in IsValidProfile and CreateMapplyProfiles. It may be
        /// null, because the base call passes null path and password when option is null.
        /// </summary>
        private MapplyCommandOptions _option;
        public MapplyProfileManager(MapplyCommandOptions option, string delim) : base(option?.ProfileFilePath, option?.ProfilePassword, delim) { _option = option; }

        /// <summary>
        /// Builds a new list on each access. The base IsValidProfile(IDeployKeyOption) checks these
        /// columns and skips the Password column when a deploy key file path is given.
        /// </summary>
        protected override List<DeployProfileHeader> RequiredHeaders => new List<DeployProfileHeader>
        {
            DeployProfileHeader.DevicePassword,
            DeployProfileHeader.SettingFilePath,
        };

        /// <summary>
        /// Adds to the base rule that the File Path column is always required. The Password column
        /// is required only when the options give no deploy key file path. For example, a header of
        /// "Node Name,File Path" passes only with a deploy key.
        /// </summary>
        public override bool IsValidProfile()
        {
            if (!base.IsValidProfile()) { return false; }

            // Not null here, because the base check already returned false for a missing Csv or
            // header row.
            var headers = Csv.FirstOrDefault();
            if (!headers.Contains(DeployProfileHeader.SettingFilePath.GetString())) { return false; }

            if (_option?.DkeyFilePath != null) { return true; }
            return headers.Contains(DeployProfileHeader.DevicePassword.GetString());
        }

        protected override List<McommonProfile> CreateProfiles(List<string[]> csv, string profilePath)
            => CreateMapplyProfiles(csv, profilePath).Select(p => (McommonProfile)p).ToList();

        private List<MapplyProfile> CreateMapplyProfiles(List<string[]> csv, string profilePath)
        {
            // Uses the full path of the profile as a base URI. A relative "pkg\a.edp" next to
            // "C:\p\profile.csv" becomes "C:\p\pkg\a.edp", and an absolute path comes back as
            // given. Empty input, or input the Uri constructor rejects, gives "".
            string ConvertToRelativePathFromProfile(string filePath, string profile)
            {
                if (string.IsNullOrEmpty(filePath)) { return ""; }
                try
                {
                    var t = new Uri(new Uri(Path.GetFullPath(profile)), filePath);
                    return t.LocalPath;
                }
                catch { return ""; }
            }

            var profiles = new List<MapplyProfile>();
            // The public base CreateProfiles only reaches this point after checking that Csv has a
            // header and at least one data row.
            var header = csv.First();
            var data = csv.Skip(1);
            var indexObject = CreateMapplyProfileIndexObject(header);
            var dataArray = data.ToArray();
            // Opened once for all rows. When it is not null, its passwords win over the row
            // values, and an unset key password falls back to the row column.
            var dKey = DeployKey.Open(_option);

            for (var i = 0; i < dataArray.Length; i++)
            {
                var row = dataArray[i];
                // A column missing from the header (index -1) yields "". A row shorter than the
                // header throws, and the base CreateProfiles reports that as a format error.
                var profile = new MapplyProfile(row)
                {
                    IpAddress = indexObject.IpAddressIndex != -1 ? row[indexObject.IpAddressIndex] : "",
                    NodeName = indexObject.NodeNameIndex != -1 ? row[indexObject.NodeNameIndex] : "",
                    SerialNumber = indexObject.SerialNumberIndex != -1 ? row[indexObject.SerialNumberIndex] : "",
                    DevicePassword = dKey?.DevicePassword ?? (indexObject.DevicePasswordIndex != -1 ? row[indexObject.DevicePasswordIndex] : ""),
                    PackagePassword = dKey?.EdpkPassword ?? (indexObject.SettingFilePassword != -1 ? row[indexObject.SettingFilePassword] : ""),
                    OriginalFilePath = ConvertToRelativePathFromProfile(indexObject.SettingFilePath != -1 ? row[indexObject.SettingFilePath] : "", profilePath),
                    ResultObject = new MapplyResultObject(),
                };

                // UniqueValues is a lazy query, so it is evaluated again for each row. Columns
                // whose names start and end with "#", such as "#Site#", are copied as (name, cell)
                // pairs.
                if (indexObject.UniqueValues != null)
                {
                    foreach (var up in indexObject.UniqueValues)
                    {
                        profile.UniqueValues.Add((up.Key, row[up.Index]));
                    }
                }
                profiles.Add(profile);
            }

            return profiles;
        }

        /// <summary>
        /// Array.IndexOf gives -1 for a header that is absent. Duplicate header names are rejected
        /// before this runs, so each index is unambiguous.
        /// </summary>
        private static MapplyProfileIndexObject CreateMapplyProfileIndexObject(string[] headers)
        {
            var indexObject = new MapplyProfileIndexObject
            {
                IpAddressIndex = Array.IndexOf(headers, DeployProfileHeader.IPAddress.GetString()),
                NodeNameIndex = Array.IndexOf(headers, DeployProfileHeader.NodeName.GetString()),
                SerialNumberIndex = Array.IndexOf(headers, DeployProfileHeader.SerialNumber.GetString()),
                DevicePasswordIndex = Array.IndexOf(headers, DeployProfileHeader.DevicePassword.GetString()),
                SettingFilePath = Array.IndexOf(headers, DeployProfileHeader.SettingFilePath.GetString()),
                SettingFilePassword = Array.IndexOf(headers, DeployProfileHeader.SettingFilePassword.GetString()),
                UniqueValues = headers.Select((k, i) => (Key: k, Index: i)).Where(val => val.Key.StartsWith("#", StringComparison.CurrentCulture) && val.Key.EndsWith("#", StringComparison.CurrentCulture)),
            };

            // Falls back to the "Node Name/Product ID" column, so either header fills NodeName.
            // "Node Name" wins when both are present.
            if (indexObject.NodeNameIndex == -1)
            {
                indexObject.NodeNameIndex = Array.IndexOf(headers, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            return indexObject;
        }
    }

    /// <summary>
    /// Column positions in the profile header, where -1 means the column is absent.
    /// </summary>
    public class MapplyProfileIndexObject
    {
        public int IpAddressIndex { get; set; } = -1;
        public int NodeNameIndex { get; set; } = -1;
        public int SerialNumberIndex { get; set; } = -1;
        public int DevicePasswordIndex { get; set; } = -1;
        public int SettingFilePath { get; set; } = -1;
        public int SettingFilePassword { get; set; } = -1;
        public IEnumerable<(string Key, int Index)> UniqueValues { get; set; }
    }

    /// <summary>
    /// Adds an output file path to the common result fields; it starts as "".
    /// </summary>
    public class MapplyResultObject : McommonResultObject
    {
        public string ResultOutputFilePath { get; set; } = "";
    }
}
