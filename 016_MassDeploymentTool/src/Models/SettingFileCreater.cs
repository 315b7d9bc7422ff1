/*
 * Turns a file path into a setting-file object wrapped in a SettingFileCreaterResult that also
 * carries a status. CreateSettingFileInstance checks that the file exists and then dispatches on
 * extension, trying a JSON or package reader and falling back to a plain SettingFile when that
 * reader returns null or throws. Encrypted packages go through CreateEdpkFileInstance with a
 * password, which reports failures through the result type instead of falling back.
 */
using System;
using System.IO;
using UmbrellaUIModules.Models;

namespace MassDeploymentTool.Models
{

    public static class SettingFileCreater
    {
        public static SettingFileCreaterResult CreateEdpkFileInstance(string filePath, string password)
        {
            try
            {
                // Checked first so that a missing file reports NoFile instead of surfacing as a
                // read exception.
                if (!File.Exists(filePath))
                {
                    return SettingFileCreaterResult.CreateResult(SettingFileCreaterResult.ResultType.NoFile);
                }

                var ret = EdpkFile.Create(filePath, password);
                if (ret == null)
                {
                    return SettingFileCreaterResult.CreateResult(SettingFileCreaterResult.ResultType.EtcError);
                }
                return SettingFileCreaterResult.CreateResult(ret);
            }
            catch (System.IO.InvalidDataException)
            {
                return SettingFileCreaterResult.CreateResult(SettingFileCreaterResult.ResultType.DecryptionFail);
            }
            catch (Exception)
            {
                return SettingFileCreaterResult.CreateResult(SettingFileCreaterResult.ResultType.EtcError);
            }
        }

        public static SettingFileCreaterResult CreateSettingFileInstance(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return SettingFileCreaterResult.CreateResult(SettingFileCreaterResult.ResultType.NoFile);
            }

            // An .edpk path is not matched here and so becomes a plain SettingFile; only .json and
            // .dpk get the richer readers.
            return ExtensionService.GetExtType(filePath) switch
            {
                ExtType.Json => CreateJsonFileInstance(filePath),
                ExtType.Dpk => CreateDpkFileInstance(filePath),
                _ => CreateSettingFile(filePath),
            };
        }

        /// <summary>
        /// Neither outcome here yields an error type: the caller sees Success with either a DpkFile
        /// or a plain SettingFile.
        /// </summary>
        private static SettingFileCreaterResult CreateDpkFileInstance(string filePath)
        {
            try
            {
                // OverwriteData を取得できない場合は SettingFile での生成に切り替える
                var ret = DpkFile.Create(filePath);
                if (ret == null)
                {
                    return CreateSettingFile(filePath);
                }

                return SettingFileCreaterResult.CreateResult(ret);
            }
            catch (Exception)
            {
                // 例外（パスの指定が不正だったときくらい）はSettingFileを直接生成する
                return CreateSettingFile(filePath);
            }
        }

        /// <summary>
        /// This uses the same fallback as the package reader, so a JSON file that fails to parse or
        /// lacks attributes or settings is still accepted as a plain SettingFile.
        /// </summary>
        private static SettingFileCreaterResult CreateJsonFileInstance(string filePath)
        {
            try
            {
                // OverwriteData を取得できない場合は SettingFile での生成に切り替える
                var ovDat = SettingJsonFile.Create(filePath);
                if (ovDat == null)
                {
                    return CreateSettingFile(filePath);
                }

                return SettingFileCreaterResult.CreateResult(ovDat);
            }
            catch (Exception)
            {
                // 例外（パスの指定が不正だったときくらい）はSettingFileを直接生成する
                return CreateSettingFile(filePath);
            }
        }

        private static SettingFileCreaterResult CreateSettingFile(string filePath)
        {
            return SettingFileCreaterResult.CreateResult(SettingFile.Create(filePath));
        }
    }

    /// <summary>
    /// Success is paired with a file, and every other result type is created with a null File, so
    /// check Result before using File.
    /// </summary>
    public class SettingFileCreaterResult
    {
        public enum ResultType
        {
            Success,
            NoFile,
            DecryptionFail,
            EtcError,
        }

        private SettingFileCreaterResult(ResultType result, ISettingFile file)
        {
            Result = result;
            File = file;
        }

        public ResultType Result { get; }
        public ISettingFile File { get; }

        public static SettingFileCreaterResult CreateResult(ISettingFile file)
        {
            return new SettingFileCreaterResult(ResultType.Success, file);
        }
        public static SettingFileCreaterResult CreateResult(ResultType result)
        {
            return new SettingFileCreaterResult(result, null);
        }
    }
}
