/*
 * Builds the setting file data to send by replacing placeholder strings with a profile's unique
 * values, then stores it on the profile. Packaged files (dpk or edpk) are unpacked, their JSON
 * entry is edited, and the archive is repacked. Any other file is loaded and edited directly. Each
 * of the three stages catches its own failures and returns false with a message for that stage.
 * Only a null profile throws.
 */
namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Umbrella.Common.Data.Deploy;
    using Umbrella.Common.Util;
    using static Umbrella.Common.Util.Deploy.FilePackager;
    using Umbrella.Common.Util.Deploy;


    /// <summary>
    /// Deploy対象設定ファイルのユニーク情報編集機能を管理する静的クラスです。<br/>
    /// </summary>
    public static class UniqueFileCreator
    {
        /// <summary>
        /// ユニーク情報の編集された設定ファイルデータを生成します。
        /// </summary>
        /// <param name="mapplyProfile"></param>
        public static (bool, string) CreateUniqueFile(MapplyProfile mapplyProfile)
        {
            if (mapplyProfile == null)
            {
                throw new ArgumentNullException(nameof(mapplyProfile));
            }

            var originalFile = new FileInfo(mapplyProfile.OriginalFilePath);
            var ext = originalFile.Extension;

            SettingFileData settingFileData = null;
            List<SettingFileData> settingFileArchive = null;

            // Only the edpk form gets encryption settings with the package password; dpk is
            // handled with null.
            EncryptInfo __encryptInfo = (ext == Umbrella.Common.Data.Deploy.DeployData.EXT_EDPK) ? new EncryptInfo(Model.FileFormat) : null;
            if (__encryptInfo != null) __encryptInfo.Password = mapplyProfile.PackagePassword;
            var encryptInfo = __encryptInfo;

            // 1.dpkファイル（dpk/edpkフォーマットのファイル）を読み込んでファイルデータリストを読み出す
            try
            {
                if (ext == Umbrella.Common.Data.Deploy.DeployData.EXT_EDPK || ext == Umbrella.Common.Data.Deploy.DeployData.EXT_DPK)
                {
                    settingFileArchive = FilePackager.ExtractDpkData(File.ReadAllBytes(originalFile.FullName), encryptInfo);
                    if (settingFileArchive == null)
                    {
                        throw new Exception();
                    }
                    // First throws when the archive has no JSON entry, which is reported as an
                    // unpack failure. The entry is the same object held in the archive list, so
                    // editing it changes what is repacked.
                    settingFileData = settingFileArchive.First(s => Path.GetExtension(s.Name).ToLower() == Umbrella.Common.Data.Deploy.DeployData.EXT_JSON);
                }
                else
                {
                    settingFileData = new SettingFileData(originalFile, null, null);
                }
            }
            catch
            {
                return (false, "Failed to unpack this setting file. Make sure the file and the package password are right.");
            }

            // 2.ファイルデータを編集する
            try
            {
                // With no unique values the file passes through unchanged.
                if (mapplyProfile.UniqueValues != null)
                {
                    var srcText = settingFileData.ReadAllText();
                    mapplyProfile.UniqueValues.ForEach(uniqueValue =>
                    {
                        // Replacements run in list order, each on the previous result, so a value
                        // can be matched again by a later key. With "{A}"→"{B}" then "{B}"→"x",
                        // "{A}" ends as "x".
                        srcText = srcText.Replace(uniqueValue.key, uniqueValue.value);
                    });

                    settingFileData.SetStringData(srcText);
                }
            }
            catch
            {
                return (false, "Failed to replace the replacement strings. Make sure there are no typographical errors.");
            }


            // 3.ファイルデータからDpkファイルを生成する
            try
            {
                if (ext == Umbrella.Common.Data.Deploy.DeployData.EXT_EDPK || ext == Umbrella.Common.Data.Deploy.DeployData.EXT_DPK)
                {
                    // The whole archive is repacked, with the edited JSON entry among the others.
                    var archiveBytes = FilePackager.ArchiveToDpkData(settingFileArchive, encryptInfo);
                    if (archiveBytes == null)
                    {
                        throw new Exception();
                    }
                    settingFileData = new SettingFileData(originalFile.FullName, archiveBytes);
                }
                // The profile gets new data only on success; on failure it keeps what it had.
                mapplyProfile.SettingFileData = settingFileData;
                return (true, string.Empty);
            }
            catch
            {
                return (false, "Internal error occuerd. (During to create the file to transfer.)");
            }
        }
    }
}
