/*
 * Reads a twelve-column comma-separated device list into SettingProfile objects, one per data row,
 * each with the network IPv4 connection type; converting back to text is not supported.
 * IsAbleToConvert recognises the format from the header width and from an IPv4 address in the
 * fourth cell of the first data row. ConvertToObject calls it first, then parses the text again
 * and hands each row after the header to Parse. Only the first data row is checked, and later rows
 * are read by fixed column positions whatever they hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Umbrella.Common.Util;

namespace Umbrella.PF.Control.Deploy.SettingProfilesConverter
{
    internal class BrAdminProfilesConverter : ISettingProfilesConverter
    {
        /// <summary>
        /// Exact width the header row must have; data rows are never checked against it.
        /// </summary>
        private const int BrAdminColumnsCount = 12;

        public bool IsAbleToConvert(string settingFileText)
        {
            try
            {
                List<string[]> parsedCSV = CsvUtil.CsvTextToList(settingFileText, ",");
                if (parsedCSV == null)
                {
                    return false;
                }

                if (parsedCSV.Count < 2)
                {
                    return false;
                }

                if (parsedCSV[0].Length != BrAdminColumnsCount)
                {
                    return false;
                }

                // Index 3 holds the address, which Parse reads as IPAddress; a first data row with
                // fewer than four cells throws here, and the catch turns that into false.
                string firstDeviceIpAddress = parsedCSV[1][3];

                return this.IsIPv4(firstDeviceIpAddress);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public IEnumerable<SettingProfile> ConvertToObject(string settingFileText, string filePath)
        {
            if (!this.IsAbleToConvert(settingFileText))
            {
                return null;
            }

            return CsvUtil.CsvTextToList(settingFileText, ",").Skip(1).Select(d => this.Parse(d)).ToList();
        }

        private bool IsIPv4(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }

            if (ipAddress.Length < 7 || ipAddress.Length > 15)
            {
                return false;
            }

            Match mc = Regex.Match(ipAddress, @"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");

            if (mc.Success)
            {
                for (int i = 1; i < 5; i++)
                {
                    if (!this.IsInByteRange(mc.Groups[i].Value))
                    {
                        return false;
                    }
                }
            }

            return mc.Success;
        }

        private bool IsInByteRange(string block)
        {
            return byte.TryParse(block, out _);
        }

        /// <summary>
        /// Fixed positions: 0 node name, 1 model, 3 IP address, 7 serial number, 9 MAC address; the
        /// password fields are set to empty strings and the setting file data to null.
        /// </summary>
        private SettingProfile Parse(string[] d)
        {
            var profile = new SettingProfile()
            { DeviceInformation = new DeviceProfile { Interface = new DeviceInterface() }};
            try
            {
                profile.DeviceInformation.ModelName = d[1]; // ModelName
                profile.DeviceInformation.SerialNumber = d[7]; // SerialNumber

                profile.DeviceInformation.Interface = new DeviceInterface
                {
                    Connection = DeviceInterface.ConnectionType.Network_IPv4,
                    MACAddress = d[9], // MACAddress
                    NodeName = d[0], // NodeName
                    IPAddress = d[3], // IPAddress
                };
                profile.SettingFileData = null;
                profile.DeviceInformation.DevicePassword = string.Empty;
                profile.DeviceInformation.JsonSchemaVersion = DeviceProfile.JsonSchemaVersionNotChecked;
                profile.SettingPassword = string.Empty;
            }
            catch (Exception)
            {
                // A row too short for one of the indexes lands here before the assignment of the
                // new interface, so the Interface created with the profile is still present; the
                // profile is returned with Unknown connection and only the fields set before the
                // throw.
                profile.DeviceInformation.Interface.Connection = DeviceInterface.ConnectionType.Unknown;
            }

            return profile;
        }

        public string ConvertToText(IEnumerable<SettingProfile> settingProfiles, string settingFilePath)
        {
            throw new NotSupportedException();
        }
    }
}
