/*
 * Holds the files of a deploy package in memory and exposes its JSON settings file as text. The
 * parameterized constructors load a plain JSON file, a package or an encrypted package, from a
 * path or from bytes. They then pick the first file whose name ends in .json as SettingJsonData.
 * MakeEdpkData archives all the files back into an encrypted package with the given password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Util.Deploy;
using Umbrella.Common.Util;

namespace Umbrella.Common.Data.Deploy
{
    public class DeployPackageData
    {
        public List<SettingFileData> SettingFileData { get; set; }
        public SettingFileData SettingJsonData { get; set; }

        public DeployPackageData()
        {
            // The settings entry is the same object that is placed in the list, so text written
            // through SettingJson is included when the list is archived.
            this.SettingJsonData = new SettingFileData("Setting.Json", (byte[])null);
            this.SettingFileData = new List<SettingFileData>() { this.SettingJsonData };
        }

        public DeployPackageData(string filePath, string password = null)
        {
            // The type comes from DeployData.GetDataType on the path; any type other than the
            // three handled here throws ArgumentOutOfRangeException.
            var type = DeployData.GetDataType(filePath);
            switch (type)
            {
                case DeployData.DataType.PlainJson:
                    SettingFileData = new List<SettingFileData>()
                    {
                        new SettingFileData("Setting.Json", File.ReadAllBytes(filePath))
                    };
                    break;

                case DeployData.DataType.Package:
                    SettingFileData = FilePackager.ExtractDpkData(File.ReadAllBytes(filePath), null);
                    break;

                case DeployData.DataType.EncryptedPackage:
                    // A null or empty password passes no encryption info at all to ExtractDpkData.
                    FilePackager.EncryptInfo encryptInfo = string.IsNullOrEmpty(password) ? null : new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = password };
                    this.SettingFileData = FilePackager.ExtractDpkData(File.ReadAllBytes(filePath), encryptInfo);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // First throws if no file name ends with .json, compared case-insensitively; when
            // several match, the earliest in list order wins, and it stays an element of the list.
            this.SettingJsonData = this.SettingFileData.First(d => d.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase));
        }

        public DeployPackageData(byte[] fileBinary, DeployData.DataType dataType, string password = null)
        {
            switch (dataType)
            {
                case DeployData.DataType.PlainJson:
                    SettingFileData = new List<SettingFileData>()
                    {
                        new SettingFileData("Setting.Json", fileBinary)
                    };
                    break;

                case DeployData.DataType.Package:
                    SettingFileData = FilePackager.ExtractDpkData(fileBinary, null);
                    break;

                case DeployData.DataType.EncryptedPackage:
                    FilePackager.EncryptInfo encryptInfo = string.IsNullOrEmpty(password) ? null : new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = password };
                    this.SettingFileData = FilePackager.ExtractDpkData(fileBinary, encryptInfo);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.SettingJsonData = this.SettingFileData.First(d => d.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase));
        }

        public string SettingJson
        {
            get => SettingJsonData.ReadAllText();
            set => SettingJsonData.SetStringData(value);
        }

        /// <summary>
        /// Always encrypts, whatever type the data was loaded from.
        /// </summary>
        public byte[] MakeEdpkData(string password)
        {
            return FilePackager.ArchiveToDpkData(this.SettingFileData, new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = password });
        }
    }
}
