/*
 * Loads a deployment profile CSV, either plain or inside a password-protected zip, checks its
 * header row and hands the rows to a subclass that builds McommonProfile objects. Parsing happens
 * once in the constructor, and the result is kept in Csv. IsValidProfile and GetProfileHeaders
 * read its first row. The public CreateProfiles calls the abstract overload and then rejects
 * repeated IP addresses or node names. Errors come back as a message in a tuple, except a zip
 * failure, which ends the process.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy.Extensions;
using static SettingCommand.ExitCode;

namespace SettingCommand
{
    public abstract class McommonProfileManager
    {
        #region Enum

        /// <summary>
        /// The StringValue texts are the column titles that header cells are compared with through
        /// GetString.
        /// </summary>
        internal enum DeployProfileHeader
        {
            [StringValue("IP Address")]
            IPAddress = 0,
            [StringValue("Node Name")]
            NodeName = 1,
            [StringValue("Node Name/Product ID")]
            NodeNameOrProductID = 2,
            [StringValue("MAC Address/Vendor ID")]
            MacAddressOrVendorID = 3,
            [StringValue("Serial Number")]
            SerialNumber = 4,
            [StringValue("Password")]
            DevicePassword = 5,
            [StringValue("File Path")]
            SettingFilePath = 6,
            [StringValue("Package Password")]
            SettingFilePassword = 7,
            [StringValue("New Password")]
            NewPassword = 8,
            [StringValue("CUI Lock Password")]
            CuiLockPassword = 9,
        }

        #endregion

        #region Fields

        string _delimiter;

        #endregion

        #region Abstract properites

        /// <summary>
        /// Columns each subclass demands. IsValidProfile rejects a profile that lacks any of them,
        /// except the two password columns it waives when a deploy key file is given.
        /// </summary>
        internal abstract List<DeployProfileHeader> RequiredHeaders { get; }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Receives the whole parsed table, header row included, together with the profile path.
        /// </summary>
        protected abstract List<McommonProfile> CreateProfiles(List<string[]> csv, string profilePath);

        #endregion

        #region Properties

        protected string ProfileFilePath { get; }
        protected string ProfilePassword { get; }
        protected List<string[]> Csv { get; }

        #endregion

        /// <summary>
        /// Path and password are assigned before CsvToList runs because it reads both. Since the
        /// file is parsed here and Csv has no setter, later edits to the file are not picked up.
        /// </summary>
        public McommonProfileManager(string profileFilePath, string profilePassword, string delim)
        {
            ProfileFilePath = profileFilePath;
            ProfilePassword = profilePassword;
            _delimiter = delim;
            Csv = CsvToList();
        }

        List<string[]> CsvToList()
        {
            try
            {
                TextReader tr = null;
                // The extension test ignores case, so .zip and .ZIP both take the archive path,
                // and any other extension is read as plain text.
                if ((Path.GetExtension(ProfileFilePath).ToUpperInvariant() == ".ZIP"))
                {
                    using (var zipFile = new ZipInputStream(ProfileFilePath) { Password = ProfilePassword } )
                    {
                        while (true)
                        {
                            // Each file entry is read in turn and replaces tr, so the profile text
                            // comes from the last file entry in the archive.
                            var entry = zipFile.GetNextEntry();
                            if (entry == null) break;
                            if (entry.IsDirectory) continue;
                            var count = entry.UncompressedSize;
                            byte[] buffer = new byte[count];
                            // Read is repeated until the whole entry is filled; a length
                            // above int.MaxValue would overflow this cast.
                            int offset = 0, read;
                            while (offset < (int)count && (read = zipFile.Read(buffer, offset, (int)count - offset)) > 0) offset += read;
                            tr = new StringReader(Encoding.UTF8.GetString(buffer));
                        }
                    }
                }
                else
                {
                    tr = new StreamReader(ProfileFilePath);
                }
                string text = tr.ReadToEnd();
                tr.Dispose();
                // The delimiter comes from the constructor. The checks below treat the first
                // returned row as the header.
                return CsvUtil.CsvTextToList(text, _delimiter, true);
            }
            catch (ZipException)
            {
                // Environment.Exit ends the process, so a zip failure never reaches the return
                // null below; that line only gives the method a return value on every path.
                Console.WriteLine(Resources.FAILED_TO_DECRYPT_THE_PROFILE);
                Environment.Exit(ExitCode.ToExitCode(AppLayerResult.FailedToDecryptProfile));
            }
            return null;
        }

        public (bool, string) IsValidProfile(IDeployKeyOption option)
        {
            if (Csv == null)
                return (false, "The specified profile is not a CSV formatted file.");

            var headers = Csv.FirstOrDefault();
            if (headers == null)
                return (false, "The specified profile does not have header.");

            var usableHeaders = new[] { DeployProfileHeader.IPAddress.GetString(), DeployProfileHeader.NodeName.GetString(), DeployProfileHeader.NodeNameOrProductID.GetString() };
            // At least one identifier column must be present. When none is, the message joins the
            // first two quoted names with a comma, then adds ", or" and the last name, giving:
            // columns of "IP Address", "Node Name", or "Node Name/Product ID".
            if (!usableHeaders.Any(name => headers.Contains(name)))
            {
                var usableHeadersWithQuote = usableHeaders.Select(name => "\"" + name + "\"");
                return (false, "The specified profile does not have any columns of " + string.Join(", ", usableHeadersWithQuote.SkipLast(1)) + ", or " + usableHeadersWithQuote.Last() + ".");
            }

            foreach (var profileHeader in RequiredHeaders)
            {
                var name = profileHeader.GetString();
                if (!headers.Contains(name))
                {
                    // A deploy key file path waives the Password and New Password columns; a null
                    // option waives nothing.
                    if (option?.DkeyFilePath != null)
                    {
                        if (profileHeader == DeployProfileHeader.DevicePassword)
                        {
                            continue;
                        }
                        else if (profileHeader == DeployProfileHeader.NewPassword)
                        {
                            continue;
                        }
                    }

                    return (false, "The specified profile does not have a \"" + name + "\" column.");
                }
            }

            return (true, null);
        }

        public string[] GetProfileHeaders()
        {
            if (Csv == null || Csv.Count == 0)
                return null;

            return Csv.First();
        }

        public (List<McommonProfile>, string) CreateProfiles()
        {
            try
            {
                // A single row is only the header, so at least two rows are needed.
                if (Csv == null || Csv.Count <= 1) return (null, "Profile does not have any values.");
                var profiles = CreateProfiles(Csv, ProfileFilePath);

                if (ContainDuplicatedDeviceIDs(profiles))
                    return (null, "IP address or Node name in profile must be unique.");

                return (profiles, null);
            }
            catch (Exception)
            {
                // Any exception raised while the subclass builds profiles is reported as a format
                // error instead of escaping.
                return (null, "The profile you specified is incorrect format.");
            }
        }
        protected static bool ContainDuplicatedDeviceIDs(List<McommonProfile> profiles)
        {
            // Blank identifiers are left out, so rows without an IP address or node name do not
            // clash. The comparison is ordinal and case-sensitive, so the IPs a, empty, a leave
            // two entries with one distinct value, and the method returns true.
            var ipAddressProfiles = profiles.Where(e => !string.IsNullOrEmpty(e.IpAddress)).ToArray();
            if (ipAddressProfiles.Select(profile => profile.IpAddress).Distinct().Count() != ipAddressProfiles.Length)
                return true;

            var nodeNameProfiles = profiles.Where(e => !string.IsNullOrEmpty(e.NodeName)).ToArray();
            if (nodeNameProfiles.Select(profile => profile.NodeName).Distinct().Count() != nodeNameProfiles.Length)
                return true;

            return false;
        }
    }
}
