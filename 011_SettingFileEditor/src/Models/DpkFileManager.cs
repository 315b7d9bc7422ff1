/*
 * Holds a dpk package as a list of named SettingFileData entries and exposes one JSON entry as
 * text through SettingJson. The parameterless constructor starts with a single empty Setting.Json
 * entry. The other constructors extract a package from a path or from bytes, decrypting it with
 * AES-CBC when a password is given. The JSON entry is the same object that sits in the list, so
 * text assigned through SettingJson is included when the whole list is archived again by
 * SaveAsPackage or GetArchivedData.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using SettingFileEditor.Properties;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;
using static Umbrella.Common.Util.Deploy.FilePackager;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// 配備プロファイルファイルを管理するクラス
    /// </summary>
    public class DpkFileManager
    {
        /// <summary>
        /// Every entry of the package; _settingJsonData refers to one of these objects rather than
        /// a copy.
        /// </summary>
        private readonly List<SettingFileData> _settingFileDatas;
        private readonly SettingFileData _settingJsonData;

        /// <summary>
        /// ファイルを開いていない状態のDpkFileを生成
        /// </summary>
        public DpkFileManager()
        {
            // The data starts as null, so the entry has no content until SettingJson is set.
            _settingJsonData = new SettingFileData("Setting.Json", null);
            _settingFileDatas = new List<SettingFileData>
            {
                _settingJsonData
            };
        }

        /// <summary>
        /// dpkファイルを開いてこのオブジェクトを作成する
        /// </summary>
        /// <param name="dpkFilePath">設定ファイル(dpk形式)のパス</param>
        /// <param name="password">dpkファイルのパスワード</param>
        public DpkFileManager(string dpkFilePath, string password = null)
        {
            // dpkファイルの解凍
            var encryptInfo = string.IsNullOrEmpty(password) ? null : new EncryptInfo(Model.AESCBCPKCS5) { Password = password };
            // A CryptographicException during extraction is turned into an InvalidDataException
            // with the localised password-error message; other exceptions pass through unchanged.
            try
            {
                _settingFileDatas = ExtractDpkData(File.ReadAllBytes(dpkFilePath), encryptInfo);
            }
            catch (CryptographicException)
            {
                throw new InvalidDataException(Resources.APP_GENERIC_FILE_OPEN_PASSWORD_ERROR_MESSAGE);
            }

            // Packages with no entry ending in .json (ignoring case) are rejected. When several
            // entries match, the first one is edited.
            if (_settingFileDatas.Any(d => d.Name.EndsWith(".json", System.StringComparison.InvariantCultureIgnoreCase)) is false)
            {
                throw new System.Exception(Resources.Common_DeviceResult_Error_InvalidFile);
            }

            _settingJsonData = _settingFileDatas.First(d => d.Name.EndsWith(".json", System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// dpkファイルを開いてこのオブジェクトを作成する
        /// </summary>
        /// <param name="dpkFileData">設定ファイル(dpk形式)のデータ</param>
        /// <param name="password">dpkファイルのパスワード</param>
        public DpkFileManager(byte[] dpkFileData, string password)
        {
            // A null or empty password means the package is extracted without decryption.
            var encryptInfo = string.IsNullOrEmpty(password) ? null : new EncryptInfo(Model.AESCBCPKCS5) { Password = password };

            // dpkファイルの解凍
            try
            {
                _settingFileDatas = ExtractDpkData(dpkFileData, encryptInfo);
            }
            catch (CryptographicException)
            {
                // 鍵 Paddingでの誤りで発生した場合のみパスワードが誤っていると判断
                throw new InvalidDataException("File decryption has failed.");
            }

            // This constructor does not check for a JSON entry first, so a package without one
            // makes First throw InvalidOperationException.
            _settingJsonData = _settingFileDatas.First(d => d.Name.EndsWith(".json", System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Reads and replaces the text content of the selected JSON entry.
        /// </summary>
        public string SettingJson
        {
            get => _settingJsonData.ReadAllText();
            set => _settingJsonData.SetStringData(value);
        }

        public void SaveAsPackage(string filepath, EncryptInfo encInfo)
        {
            // File.WriteAllBytes replaces any existing file at filepath.
            File.WriteAllBytes(filepath, ArchiveToDpkData(_settingFileDatas, encInfo));
        }

        public byte[] GetArchivedData(EncryptInfo encInfo)
        {
            // Builds the same archive bytes as SaveAsPackage without writing them to disk.
            return ArchiveToDpkData(_settingFileDatas, encInfo);
        }
    }
}
