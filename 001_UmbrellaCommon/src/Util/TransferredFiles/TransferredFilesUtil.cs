/*
 * Moves transferred-file records between raw bytes, hex text and TransferredFileData objects, and
 * writes the CSV export. ConvertToHexString cuts the type and five fields out of one raw record
 * into a 92-character hex string, and ConvertToHexStringList splits a batch into template and
 * database lists. ConvertToTransferFilesList goes the other way: it checks a two-character type
 * prefix and the length, then splits the rest into 92-character records. DoTransferredFilesExport
 * builds the CSV through CsvUtil and writes it through FileUtil when a path is given.
 */
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.TransferredFiles;
using Umbrella.Common.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.Common.Util.TransferredFiles
{
    public static class TransferredFilesUtil
    {
        /// <summary>
        /// 얻어오는 1개의 데이터 길이
        /// </summary>
        public const int DataLength = 92;

        /// <summary>
        /// Byte[]를 Hex형태의 문자열로 변환
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static (FileType type, string hexStr) ConvertToHexString(byte[] data)
        {
            try
            {
                // The last field read ends at byte 64, so shorter records are reported as Other
                // with no hex.
                if (data.Length < 64)
                {
                    return (FileType.Other, string.Empty);
                }

                // FileType: 0001 = Template, 0002 = Database
                var type = string.Format("{0:X2}", data[6]) + string.Format("{0:X2}", data[7]);
                // Bytes 6 and 7 as uppercase hex; e.g. 0x00 and 0x02 give "0002", which is
                // Database.
                FileType fileType = type switch
                {
                    "0001" => FileType.Template,
                    "0002" => FileType.Database,
                    _ => FileType.Other,
                };

                List<byte> hexList = new List<byte>();
                // Bytes 8 to 11, 14 to 15 and 28 to 31 are not copied.
                hexList.AddRange(data.Skip(12).Take(2).ToList()); //key
                hexList.AddRange(data.Skip(16).Take(4).ToList()); //timestamp
                hexList.AddRange(data.Skip(20).Take(8).ToList()); //length
                hexList.AddRange(data.Skip(32).Take(16).ToList()); //filename
                hexList.AddRange(data.Skip(48).Take(16).ToList()); //databaseKey
                // Dashes are removed so that each byte is exactly two uppercase hex characters,
                // which DataLength and the fixed-width split in ConvertToTransferFilesList rely
                // on.
                string hexStr = BitConverter.ToString(hexList.ToArray());
                hexStr = hexStr.Replace("-", string.Empty);

                return (fileType, hexStr);
            }
            catch (Exception ex)
            {
                // Failures such as a null array are only logged at Debug level and reported as
                // Other, so ConvertToHexStringList drops them.
                Logger.Debug(LogCategory.TransferredFilesExport, "[ConvertToHexString] " + ex.Message);
                return (FileType.Other, string.Empty);
            }
        }

        /// <summary>
        /// Byte[]에서 가져온 Hex형태의 List생성(ConvertToHexString 메서드와 동일한 포멧)
        /// </summary>
        /// <param name="transferFiles"></param>
        /// <returns></returns>
        public static (List<string> templateHexStrList, List<string> databseHexStrList) ConvertToHexStringList(List<byte[]> transferFiles)
        {
            // Input order is kept within each list; records typed Other, including failed
            // conversions, appear in neither list.
            var resultList = transferFiles.Select(ConvertToHexString).ToList();

            List<string> templateList = resultList.Where(x => x.type == FileType.Template).Select(x => x.hexStr).ToList();
            List<string> databaseList = resultList.Where(x => x.type == FileType.Database).Select(x => x.hexStr).ToList();

            return (templateList, databaseList);
        }

        /// <summary>
        /// Hex형태의 문자열로 부터 Template 또는 Database 사용에 필요한 TransferredFileData의 List생성
        /// </summary>
        /// <param name="transferFilesHexStr">TransferFiles 데이터를 16진수로 변환한 문자열</param>
        /// <param name="count">저장(down)된 TransferFiles 개수</param>
        /// <param name="fileType">Hex 형태의 문자열 List의 타입(Template 또는 Database)</param>
        /// <returns></returns>
        public static (bool result, List<TransferredFileData> fileDataList) ConvertToTransferFilesList(string transferFilesHexStr, int count, FileType fileType)
        {
            try
            {
                if (string.IsNullOrEmpty(transferFilesHexStr) || count < 1)
                {
                    Logger.Error(LogCategory.TransferredFilesExport, string.Format("[ConvertToTransferFilesList] HexString is NullOrEmpty, or Count is invalid. HexString: {0}, Count: {1}, FileType: {2}", transferFilesHexStr, count, fileType));
                    return (false, new List<TransferredFileData>());
                }

                if (fileType == FileType.Other)
                {
                    Logger.Error(LogCategory.TransferredFilesExport, string.Format("[ConvertToTransferFilesList] FileType is invalid. HexString: {0}, Count: {1}, FileType: {2}", transferFilesHexStr, count, fileType));
                    return (false, new List<TransferredFileData>());
                }

                // The prefix is not part of the per-record format and must be prepended by the
                // caller. A string shorter than two characters makes Substring throw, which the
                // catch below turns into a failure result.
                var fileListType = transferFilesHexStr.Substring(0, 2) switch
                {
                    "01" => FileType.Template,
                    "02" => FileType.Database,
                    _ => FileType.Other,
                };

                if (fileListType != fileType)
                {
                    Logger.Error(LogCategory.TransferredFilesExport, string.Format("[ConvertToTransferFilesList] FileType mismatch. HexString: {0}, Count: {1}, FileType: {2}", transferFilesHexStr, count, fileType));
                    return (false, new List<TransferredFileData>());
                }

                // '01' or '02' 포멧을 삭제하고 실제 데이터 포멧 길이만 적용
                if (transferFilesHexStr.Length != 2 + (DataLength * count))
                {
                    Logger.Error(LogCategory.TransferredFilesExport, string.Format("[ConvertToTransferFilesList] Invalid HexString length. HexString: {0}, Count: {1}", transferFilesHexStr, count));
                    return (false, new List<TransferredFileData>());
                }

                // The length check above guarantees exactly count records here; e.g. count 3 needs
                // 2 + 276 = 278 characters.
                string hexStr = transferFilesHexStr.Remove(0, 2);

                // Records are ordered by Key rather than by their position in the string.
                var fileDataList = Enumerable.Range(0, hexStr.Length / DataLength)
                    .Select(i => hexStr.Substring(i * DataLength, DataLength))
                    .Select(str => new TransferredFileData(str, fileType))
                    .OrderBy(fileData => fileData.Key)
                    .ToList();

                return (true, fileDataList);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.TransferredFilesExport, string.Format("[ConvertToTransferFilesList] Unexpected error. HexString: {0}, Count: {1}, ErrorMsg: {2}", transferFilesHexStr, count, ex.Message));
                return (false, new List<TransferredFileData>());
            }
        }

        /// <summary>
        /// SetConfig, RunConfig, ExportXml 시에 동일하게 사용되기 때문에 이 부분을 Util로 분리
        /// </summary>
        /// <param name="transferredFilesExportConfig"></param>
        /// <param name="preferences"></param>
        /// <param name="deviceDataList"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static (bool result, string message) DoTransferredFilesExport(
            ConfigurationSectionTransferredFilesExport transferredFilesExportConfig,
            ConfigurationSectionPreferences preferences,
            List<DeviceData> deviceDataList,
            string savePath)
        {
            var outputCount = transferredFilesExportConfig.OutputCount;

            string csvDelimiter = CsvUtil.DelimiterToString(preferences.CsvDelimiter);
            // The delimiter and date format come from the preferences; on failure the CsvUtil
            // message is passed back unchanged.
            var (makeResult, errorMessage, transferredFilesCsv) = CsvUtil.MakeTransferredFilesCsv(deviceDataList, outputCount, csvDelimiter, preferences.DateFormat);

            if (!makeResult)
            {
                Logger.Error(LogCategory.TransferredFilesExport, "[DoTransferredFilesExport] Failed to create csv data. : " + errorMessage);
                return (false, errorMessage);
            }

            /* save to file */
            try
            {
                // A null path still builds and validates the CSV but writes nothing, and the
                // method reports success.
                if (savePath != null)
                {
                    // UTF8Encoding(true) asks for a byte order mark at the start of the file.
                    FileUtil.WriteAllText(savePath, transferredFilesCsv, new System.Text.UTF8Encoding(true));
                }
            }
            catch (System.IO.PathTooLongException ex)
            {
                // Path-too-long errors get a prefixed log entry, while any other exception is
                // logged with its bare message; both return the message as the failure text.
                Logger.Error(LogCategory.TransferredFilesExport, "[DoTransferredFilesExport] TransferredFiles write error. : " + ex.Message);
                return (false, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.TransferredFilesExport, ex.Message);
                return (false, ex.Message);
            }

            Logger.Debug(LogCategory.TransferredFilesExport, "[DoTransferredFilesExport] Finished exporting User-transferred Files (CSV format).");

            return (true, string.Empty);
        }
    }
}
