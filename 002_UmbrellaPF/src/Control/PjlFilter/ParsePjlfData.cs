/*
 * Turns a device's reply to a filter send into a CallbackResult.
 * ConvertPjlFilterStatusToCallbackResult decodes the bytes as UTF-8 and uses ValidatePjlFormat to
 * split the envelope into a header and an optional body. It then uses ValidatePjlHeaderFormat to
 * pull the status field out of the header and maps that status text to a result. A non-success
 * input result is passed through unchanged. A null buffer, a failed match or an exception ends the
 * chain early with FileUnknownFormat. The regexes are static and read-only, so the methods keep no
 * state of their own.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.PjlFilter
{
    /// <summary>
    /// 機器が返してきたPJLFilterのデータを解析するクラス
    /// </summary>
    public class ParsePjlfData
    {
        /// <summary>
        /// Name of the PjlfRegex group holding the text between begin_header{ and }end_header; only
        /// this group is read, and the body group is never used.
        /// </summary>
        private const string PjlfHeader = "header";

        /// <summary>
        /// Group name for the status value in both header regexes; when a header matches without
        /// the optional status clause, this group is empty and the switch below falls to its
        /// default.
        /// </summary>
        private const string PjlfStatus = "status";

        /// <summary>
        /// Singleline lets .* cross line breaks, so the greedy header group can span lines. The
        /// trailing alternation with an empty branch makes the data block optional, so
        /// "begin_header{x}end_header" alone still matches. Only the start of the text is anchored.
        /// </summary>
        private static readonly Regex PjlfRegex = new Regex("^begin_header{(?<header>.*)}end_header(\\r\\nbegin_data{(?<body>.*)}end_data|)", RegexOptions.Singleline);

        /// <summary>
        /// Matches a write reply header such as
        /// data=PJL,ver=1,name="f",command=write,length=20,status=0x00000003, which yields the
        /// status "0x00000003". The status digits are limited to 0-9, so a status with a hex letter
        /// cannot fill the optional clause and the trailing $ then fails the whole match.
        /// </summary>
        private static readonly Regex PjlfWriteHeaderRegex = new Regex("^data=(?<data>PJL|PCL),ver=(?<ver>[0-9]+),name=\"(?<name>.*)\",command=write,length=(?<ver>[0-9]+)(,status=(?<status>0x([0-9]{8}))|)$");

        /// <summary>
        /// Matches read and delete reply headers, which have no ver or length fields; the name and
        /// optional status follow the same rules as the write form.
        /// </summary>
        private static readonly Regex PjlfReadDeleteHeaderRegex = new Regex("^data=(?<data>PJL|PCL),name=\"(?<name>.*)\",command=(read|delete)(,status=(?<status>0x([0-9]{8}))|)$");

        /// <summary>
        /// PJL Filter(PJLF, PCLF)適用のレスポンスをコールバックリザルトに変換する.
        /// </summary>
        /// <param name="callbackResult">機器に対する処理結果</param>
        /// <param name="data">機器から取得したPJLFフィルタ</param>
        /// <returns>PJLフィルタの適用結果（成功/失敗）</returns>
        public static CallbackResult ConvertPjlFilterStatusToCallbackResult(CallbackResult callbackResult, byte[]? data)
        {
            // A failure from the send step is returned as is, so a transport error is not replaced
            // by a parsing result.
            if (callbackResult != CallbackResult.Success)
            {
                return callbackResult;
            }

            if (data == null)
            {
                Logger.Debug(LogCategory.Debug, "Received filter is null.");
                // A success with no reply bytes is treated as an unrecognised reply rather than as
                // success.
                return CallbackResult.FileUnknownFormat;
            }

            try
            {
                // PJLFフィルタファイルのステータスコードからコールバックに変換する
                Match matchedData;
                // Encoding.UTF8 replaces invalid byte sequences instead of throwing, so malformed
                // bytes usually surface as a failed match below.
                var filterData = Encoding.UTF8.GetString(data);
                matchedData = ValidatePjlFormat(filterData);
                if (!matchedData.Success)
                {
                    Logger.Debug(LogCategory.Debug, "Failed to parse received filter. filterData: " + filterData);
                    return CallbackResult.FileUnknownFormat;
                }

                // The header is tried against the write form first, then against the read/delete
                // form.
                Match status = ValidatePjlHeaderFormat(matchedData.Groups[PjlfHeader].Value);
                if (!status.Success)
                {
                    Logger.Debug(LogCategory.Debug, "Failed to parse received filter headers. header: " + matchedData.Groups[PjlfHeader].Value);
                    return CallbackResult.FileUnknownFormat;
                }

                // Only the nine exact strings listed map to specific results. An absent status (an
                // empty group) or any other code, such as "0x00000009", yields FileUnknownFormat.
                // Success therefore requires the device to report "0x00000000" explicitly.
                callbackResult = status.Groups[PjlfStatus].Value switch
                {
                    "0x00000000" => CallbackResult.Success,
                    "0x00000001" => CallbackResult.DataFileInvalidHeader,
                    "0x00000002" => CallbackResult.DataFileInvalidLength,
                    "0x00000003" => CallbackResult.DataFileFull,
                    "0x00000004" => CallbackResult.InvalidFlashMemory,
                    "0x00000005" => CallbackResult.PjlfNotFound,
                    "0x00000006" => CallbackResult.StorageSpaceFull,
                    "0x00000007" => CallbackResult.DataFileTooManyFiles,
                    "0x00000008" => CallbackResult.FlashMemoryCapacityNotEnough,
                    _ => CallbackResult.FileUnknownFormat,
                };

                if (callbackResult != CallbackResult.Success)
                {
                    // Only non-success statuses are logged, with the raw status text.
                    Logger.Error(LogCategory.Debug, "Failed to apply filter. status: " + status.Groups[PjlfStatus].Value);
                }

                return callbackResult;
            }
            catch (Exception ex)
            {
                // Any exception is logged by its message only and reported as an unknown format,
                // so callers never see it thrown.
                Logger.Error(LogCategory.Debug, ex.Message);
                return CallbackResult.FileUnknownFormat;
            }
        }

        /// <summary>
        /// Validate the data format
        /// </summary>
        /// <param name="data">checking string</param>
        /// <returns>regex matched</returns>
        public static Match ValidatePjlFormat(string data)
        {
            // The Match is returned even when it failed; callers must check Success before reading
            // its groups.
            return PjlfRegex.Match(data);
        }

        /// <summary>
        /// Validate the header format
        /// </summary>
        /// <param name="header">checking string</param>
        /// <returns>regex matched</returns>
        public static Match ValidatePjlHeaderFormat(string header)
        {
            // The read/delete pattern is tried only when the write pattern fails. A failed result
            // is therefore always the read/delete attempt.
            Match writeHeader = PjlfWriteHeaderRegex.Match(header);
            return writeHeader.Success ? writeHeader : PjlfReadDeleteHeaderRegex.Match(header);
        }
    }
}
