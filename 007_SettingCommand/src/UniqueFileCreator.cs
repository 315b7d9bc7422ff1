/*
 * Prepares the per-device settings payload for a multi-device apply. It loads the profile's
 * original settings file, applies the profile's string replacements to its JSON text, and stores
 * the result in mapplyProfile.SettingFileData. DPK and EDPK packages are unpacked to find their
 * JSON entry, then repacked with the same encryption info after replacement. Any other file is
 * treated as one JSON file. Failures inside each stage come back as false plus a user-facing
 * message instead of an exception.
 */
namespace SettingCommand
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Umbrella.Common.Data.Deploy;
    using Umbrella.Common.Util.Deploy;
    using static Umbrella.Common.Util.Deploy.FilePackager;

    /// <summary>
    /// Generates an original utility created file containing only the settings of the device.
    /// </summary>
    public static class UniqueFileCreator
    {
        /// <summary>
        /// Generates a device setting file that a utility can send.
        /// </summary>
        /// <param name="mapplyProfile">Device information, settings, packaging information, etc.</param>
        /// <returns>Device setting file.</returns>
        public static (bool firstElement, string secondElement) CreateUniqueFile(MapplyProfile mapplyProfile)
        {
            // check arguments
            if (mapplyProfile == null)
            {
                throw new ArgumentNullException(nameof(mapplyProfile));
            }

            // The extension keeps its leading dot and is compared with ordinal string equality. A
            // file whose extension differs in case from the DeployData constants therefore takes
            // the plain JSON path.
            var originalFileInfo = new FileInfo(mapplyProfile.OriginalFilePath);
            var originalFileExt = originalFileInfo.Extension;
            SettingFileData originalJsonFileData = null;
            List<SettingFileData> originalFileData = null;
            // Encryption info carrying the package password is built only for EDPK, while DPK gets
            // null. The same object is reused when repacking, so the output keeps the input's
            // encryption.
            EncryptInfo originalEncryptInfo = originalFileExt == DeployData.EXT_EDPK ? new EncryptInfo(Model.A1002) { Password = mapplyProfile.PackagePassword } : null;

            try
            {
                if (originalFileExt == DeployData.EXT_EDPK || originalFileExt == DeployData.EXT_DPK)
                {
                    // A null result is turned into an exception so the catch below reports it like
                    // any other unpack failure.
                    originalFileData = FilePackager.ExtractDpkData(File.ReadAllBytes(originalFileInfo.FullName), originalEncryptInfo);
                    if (originalFileData == null)
                    {
                        throw new Exception();
                    }

                    // First throws when no entry has a JSON extension, which also ends in the
                    // unpack message. The chosen entry is the list's own object, so edits to it
                    // are included when the list is repacked.
                    originalJsonFileData = originalFileData.First(s => Path.GetExtension(s.Name) == DeployData.EXT_JSON);
                }
                else
                {
                    // Non-package files are wrapped directly, so the whole file is the JSON that
                    // gets edited.
                    originalJsonFileData = new SettingFileData(originalFileInfo, null, null);
                }
            }
            catch
            {
                return (false, "Failed to unpack this setting file. Make sure the file and the package password are right.");
            }

            // When the replacement list is null, editing is skipped and the file is used
            // unchanged.
            if (mapplyProfile.UniqueValues != null)
            {
                try
                {
                    var json = originalJsonFileData.ReadAllText();
                    // Replacements run in list order on the running text, so A→B followed by B→C
                    // turns A into C. A null or empty Before makes Replace throw, which is
                    // reported below.
                    mapplyProfile.UniqueValues.ForEach(uniqueValue => json = json.Replace(uniqueValue.Before, uniqueValue.After));
                    originalJsonFileData.SetStringData(json);
                }
                catch
                {
                    return (false, "Failed to replace the replacement strings. Make sure there are no typographical errors.");
                }
            }

            try
            {
                if (originalFileExt == DeployData.EXT_EDPK || originalFileExt == DeployData.EXT_DPK)
                {
                    // Repacks the whole entry list, including the edited JSON entry, with the
                    // original encryption info.
                    var binary = FilePackager.ArchiveToDpkData(originalFileData, originalEncryptInfo);
                    if (binary == null)
                    {
                        throw new Exception();
                    }

                    // For packages, the payload becomes the repacked binary under the original
                    // path, not the bare JSON entry.
                    originalJsonFileData = new SettingFileData(originalFileInfo.FullName, binary);
                }

                // The result is handed back through the profile, and the tuple only signals
                // success with an empty message.
                mapplyProfile.SettingFileData = originalJsonFileData;
                return (true, string.Empty);
            }
            catch
            {
                return (false, "Internal error occuerd. (During to create the file to transfer.)");
            }
        }
    }
}
