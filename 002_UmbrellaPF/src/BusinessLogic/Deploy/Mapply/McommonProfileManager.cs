/*
 * Reads a deploy profile CSV in its constructor, either plain or from a password-protected ZIP. It
 * checks the header row against the columns that deploys need and turns data rows into profiles
 * through the abstract CreateProfiles that subclasses supply. Header names come from the
 * StringValue attributes of DeployProfileHeader. The public CreateProfiles wraps the subclass with
 * checks for empty data, duplicate headers and duplicate device ids, and turns any exception into
 * a message.
 */
extern alias Ix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Ix::System.Linq.EnumerableEx;
using System.Net;
using System.Reflection;
using System.Text;
using Ionic.Zip;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public abstract class McommonProfileManager
    {
        /// <summary>
        /// GetString yields the StringValue text, which must match a header cell exactly.
        /// </summary>
        protected enum DeployProfileHeader : int
        {
            [StringValue("IP Address")] IPAddress,
            [StringValue("Node Name")] NodeName,
            [StringValue("Node Name/Product ID")] NodeNameOrProductID,
            [StringValue("MAC Address/Vendor ID")] MacAddressOrVendorID,
            [StringValue("Serial Number")] SerialNumber,
            [StringValue("Password")] DevicePassword,
            [StringValue("File Path")] SettingFilePath,
            [StringValue("Package Password")] SettingFilePassword,
            [StringValue("New Password")] NewPassword,
            [StringValue("CUI Lock Password")] CuiLockPassword,
        }
        protected string ProfileFilePath { get; }
        protected string ProfilePassword { get; }
        /// <summary>
        /// Read once at construction, so later changes to the file are not seen. The first element
        /// is the header row, and it is null when a ZIP entry cannot be read in full.
        /// </summary>
        protected List<string[]> Csv { get; }
        private string _delimiter;
        protected abstract List<DeployProfileHeader> RequiredHeaders { get; }
        protected abstract List<McommonProfile> CreateProfiles(List<string[]> csv, string profilePath);

        protected McommonProfileManager(string profileFilePath, string profilePassword, string delim)
        {
            ProfileFilePath = profileFilePath;
            ProfilePassword = profilePassword;
            _delimiter = delim;
            // Runs in the constructor, so file errors escape from construction. Only ZipException
            // is caught, and it is rethrown.
            Csv = CsvToList();
        }

        private List<string[]> CsvToList()
        {
            try
            {
                using (var fs = new FileStream(ProfileFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    TextReader reader = null;
                    // The extension check ignores case, so ".zip" and ".Zip" both take the ZIP
                    // path.
                    if (Path.GetExtension(ProfileFilePath).ToUpperInvariant() == ".ZIP")
                    {
                        // The password decrypts the entries; a wrong password raises ZipException,
                        // which is handled below.
                        using (var zis = new ZipInputStream(fs) { Password = ProfilePassword })
                        {
                            ZipEntry entry;
                            // Every file entry is read, and the reader is replaced each time, so
                            // with several entries the last one's text is parsed.
                            while ((entry = zis.GetNextEntry()) != null)
                            {
                                if (!entry.IsDirectory)
                                {
                                    var fileSize = entry.UncompressedSize;
                                    var buf = new byte[fileSize];

                                    // A single Read may return fewer bytes than requested, so
                                    // reads repeat until the entry is complete; a stream that
                                    // ends early yields a null Csv.
                                    // The size cast to int limits an entry to 2 GB.
                                    int total = 0, n;
                                    while (total < (int)fileSize && (n = zis.Read(buf, total, (int)fileSize - total)) > 0)
                                    {
                                        total += n;
                                    }
                                    if (total != (int)fileSize)
                                    {
                                        Logger.Error(LogCategory.Test, "Failed to read the entire file.");
                                        return null;
                                    }
                                    // ZIP content is decoded as UTF-8, while plain files use
                                    // Encoding.Default.
                                    reader = new StringReader(Encoding.UTF8.GetString(buf));
                                }
                            }
                        }
                    }
                    else
                    {
                        reader = new StreamReader(fs, Encoding.Default);
                    }
                    var val = reader.ReadToEnd();
                    reader.Dispose();

                    // Splits the text on the delimiter passed to the constructor.
                    return CsvUtil.CsvTextToList(val, _delimiter, true);
                }
            }
            catch (ZipException ex)
            {
                // Prints a hint for the command-line tool and then throws the exception again to
                // the caller.
                if (Assembly.GetEntryAssembly()?.GetName().Name == "settingcmd")
                {
                    Console.WriteLine("Failed to decrypt the profile. Make sure you specified the correct profile and profile's password.");
                }
                throw ex;
            }
        }

        /// <summary>
        /// True when the header has at least one of "IP Address", "Node Name" or "Node Name/Product
        /// ID".
        /// </summary>
        public virtual bool IsValidProfile()
        {
            if (Csv is null) { return false; }
            var headers = Csv.FirstOrDefault();
            if (headers is null) { return false; }
            return headers.Contains(DeployProfileHeader.IPAddress.GetString()) ||
                   headers.Contains(DeployProfileHeader.NodeName.GetString()) ||
                   headers.Contains(DeployProfileHeader.NodeNameOrProductID.GetString()) ;
        }

        /// <summary>
        /// Gives the reason as well as the result. When a deploy key file path is set, missing
        /// Password or New Password columns are allowed.
        /// </summary>
        public (bool IsValid, string ErrorMessage) IsValidProfile(IDeployKeyOption option)
        {
            if (Csv is null) { return (false, $"The specified profile is not a CSV formatted file."); }
            var headers = Csv.FirstOrDefault();
            if (headers is null) { return (false, $"The specified profile does not have header."); }
            var addressOrNodeOrProductIDHeaders = new string[]
            {
                DeployProfileHeader.IPAddress.GetString(),
                DeployProfileHeader.NodeName.GetString(),
                DeployProfileHeader.NodeNameOrProductID.GetString()
            };
            if (!addressOrNodeOrProductIDHeaders.Any(name => headers.Contains(name)))
            {
                // Quotes each name, so the message reads: does not have any columns of "IP
                // Address", "Node Name", or "Node Name/Product ID".
                var list = addressOrNodeOrProductIDHeaders.Select(name => "\"" + name + "\"");
                return (
                    false,
                    $"The specified profile does not have any columns of " +
                    string.Join(", ", list.SkipLast(1)) +
                    $", or " + list.Last() + "."
                );
            }

            foreach (var header in RequiredHeaders)
            {
                var name = header.GetString();
                if (!headers.Contains(name))
                {
                    if(option != null && option.DkeyFilePath != null)
                    {
                        switch (header)
                        {
                            // continue inside the switch moves on to the next required header, so
                            // the return below is skipped.
                            case DeployProfileHeader.DevicePassword: continue;
                            case DeployProfileHeader.NewPassword: continue;
                        }
                    }
                    return (false, $"The specified profile does not have a \"{name}\" column.");
                }
            }
            return (true, null);
        }

        /// <summary>
        /// Returns the header row, or null when nothing was loaded.
        /// </summary>
        public string[] GetProfileHeaders()
        {
            if (Csv is null || Csv.Count == 0) { return null; }
            return Csv.First();
        }

        /// <summary>
        /// Needs a header and at least one data row. Any exception, such as a row shorter than the
        /// header, becomes the generic format message.
        /// </summary>
        public (List<McommonProfile> profiles, string errorMessage) CreateProfiles(bool allowAddressDuplication = false)
        {
            try
            {
                if (Csv is null || Csv.Count() <= 1) { return (null, "Profile does not have any values."); }

                var header = Csv.First();
                // Rejects repeated header names, such as two "IP Address" columns, so column
                // lookups stay unambiguous.
                if (header.Distinct().ToArray().Length != header.Length) { return (null, "There are duplicate values in profile header."); }

                var profile = CreateProfiles(Csv, ProfileFilePath);
                if (!allowAddressDuplication && ContainDuplicatedDeviceIDs(profile)) { return (null, "IP address or Node name in profile must be unique."); }
                return (profile, null);
            }
            catch (Exception)
            {
                return (null, "The profile you specified is incorrect format.");
            }
        }

        protected static bool ContainDuplicatedDeviceIDs(List<McommonProfile> profiles)
        {
            var targetProfiles = profiles.Where(e => !string.IsNullOrEmpty(e.IpAddress)).ToArray();
            if (targetProfiles.Select(profile => profile.IpAddress).Distinct().Count() != targetProfiles.Length) { return true; }

            targetProfiles = profiles.Where(e => !string.IsNullOrEmpty(e.NodeName)).ToArray();
            if (targetProfiles.Select(profile => profile.NodeName).Distinct().Count() != targetProfiles.Length) { return true; }
            return false;
        }
    }
}
