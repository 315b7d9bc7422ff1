/*
 * Loads and saves lists of SettingProfile as text, optionally inside a password-protected zip.
 * Import reads the file and unzips it when a password is given. It then hands the text to the
 * first converter that reports it can read it, trying Ver2, Ver1 and then BrAdmin formats. Export
 * always writes the Ver2 format. Both do their file and zip work on a thread-pool thread through
 * Task.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Deploy;

using Umbrella.PF.Control.Deploy.SettingProfilesConverter;

namespace Umbrella.PF.Control.Deploy
{
    public static class SettingProfilesManager
    {
        /// <summary>
        /// ファイルから設定プロファイルをインポートする
        /// </summary>
        public static async Task<List<SettingProfile>> ImportSettingProfiles(string filePath, string password = null)
        {
            return await Task.Run(() => {
                var settingProfilesFile = new SettingFileData(new FileInfo(filePath));
                if (settingProfilesFile.Exists == false)
                {
                    // A missing file throws ArgumentException with no message. It is thrown inside
                    // the task, so it surfaces when the returned task is awaited.
                    throw new ArgumentException();
                }

                if (!string.IsNullOrEmpty(password))
                {
                    var filesInFile = new List<SettingFileData>();
                    using (var zip = new Ionic.Zip.ZipInputStream(new MemoryStream(settingProfilesFile.Contents)) { Password = password })
                    {
                        while (true)
                        {
                            var zipEntry = zip.GetNextEntry();
                            if (zipEntry == null) break;
                            if (zipEntry.IsDirectory == false)
                            {
                                byte[] buffer;
                                using (var entryContents = new MemoryStream())
                                {
                                    zip.CopyTo(entryContents);
                                    buffer = entryContents.ToArray();
                                }

                                // Directory entries are skipped. Each file entry's name is joined
                                // to the folder of the zip file, and its bytes are kept in memory.
                                filesInFile.Add(new SettingFileData(Path.Combine(Path.GetDirectoryName(filePath), zipEntry.FileName), buffer));
                            }
                        }
                    }
                    // Only a single-file archive is unpacked. With zero or several files, the
                    // original zip bytes are read as text, which throws ArgumentException unless
                    // some converter accepts them.
                    if (filesInFile.Count == 1)
                    {
                        // アーカイブが1つ、かつ、設定プロファイル
                        settingProfilesFile = filesInFile.First();
                    }
                }
                return ReadProfiles(settingProfilesFile);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 設定プロファイルをファイルにエクスポートする
        /// </summary>
        public static async Task ExportSettingProfiles(List<SettingProfile> settingProfiles, string filePath, string password = null)
        {
            await Task.Run(() => {
                // Passwordがある場合にはファイル名をCSVとして加工し、zipで暗号化して保存する。
                string edpkTempPath = filePath;
                if (!string.IsNullOrEmpty(password))
                {
                    // With a password, the entry path swaps the extension for .csv, so
                    // "out/list.edpk" gives "out/list.csv". The zip itself is still written to
                    // filePath.
                    edpkTempPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".csv");
                }
                var text = new SettingProfilesVer2Converter().ConvertToText(settingProfiles, edpkTempPath);
                var content = System.Text.Encoding.UTF8.GetBytes(text);
                if (!string.IsNullOrEmpty(password))
                {
                    // csv情報をzip化
                    var csv = new SettingFileData(edpkTempPath, content);
                    using (var mem = new MemoryStream())
                    {
                        using (var zip = new Ionic.Zip.ZipOutputStream(mem) { Password = password })
                        {
                            zip.PutNextEntry(csv.Name);
                            csv.CopyContentsTo(zip);
                        }
                        // Read after the zip stream is disposed, so the archive's closing records
                        // are already in mem.
                        content = mem.ToArray();
                    }
                }
                File.WriteAllBytes(filePath, content);
            }).ConfigureAwait(false);
        }

        internal static readonly string[] SCsvLabels = new string[] { "Model Name", "Serial Number", "Interface (USB/NETWORK_IPV4)", "MAC Address/Vendor ID", "Node Name/Product ID", "File Path", "Password", "Json Schema", "Package Password" };
        internal static readonly Dictionary<DeviceInterface.ConnectionType, string> sInterfaceTypeDictionary = new Dictionary<DeviceInterface.ConnectionType, string>()
        {
            { DeviceInterface.ConnectionType.USB, "USB" },
            { DeviceInterface.ConnectionType.Network_IPv4, "NETWORK_IPV4" },
            { DeviceInterface.ConnectionType.Network_IPv6, "NETWORK_IPV6" },
            { DeviceInterface.ConnectionType.Bluetooth, "BLUETOOTH" }
        };

        private static List<SettingProfile> ReadProfiles(SettingFileData settingProfilesFile)
        {
            var settingsText = settingProfilesFile.ReadAllText();

            // The first converter whose IsAbleToConvert accepts the text is used. Text that
            // several converters accept is therefore read as Ver2 before Ver1 and BrAdmin.
            var converter = new List<ISettingProfilesConverter> { new SettingProfilesVer2Converter(), new SettingProfilesVer1Converter(), new BrAdminProfilesConverter() }.FirstOrDefault(c => c.IsAbleToConvert(settingsText));
            if (converter == null) throw new ArgumentException(settingProfilesFile.Name + " is not able to read.");

            // A null result from the converter is returned as null, not as an empty list.
            return converter.ConvertToObject(settingsText, settingProfilesFile.FullName)?.ToList<SettingProfile>();
        }

    }    // End of class SettingProfilesManager
}
