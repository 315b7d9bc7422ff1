/*
 * Loads SMTP message texts once from a comma-separated UTF-8 CSV under the install folder into a
 * static list, then looks them up by message id and language. The static constructor fills
 * MessageList before any GetMessage call, and GetMessage takes the first row whose Id equals the
 * enum member's name, leaving the language choice to that row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using Umbrella.Common.Util;

namespace Umbrella.Common.Message
{
    /// <summary>SMTPメッセージ文字列取得に使用する情報を格納したCSVファイルを参照し、メッセージ文字列を返却するクラス。</summary>
	public static class Smtp2Str
    {
        /* 変数、定数 */
        #region -- 変数 --
        private static readonly List<MessageCsv> MessageList;
        #endregion
        #region -- 定数 --
        /// <summary>
        /// Joined to the folder path by plain string concatenation, so its leading backslash
        /// supplies the separator.
        /// </summary>
        private const string CsvFilePath = @"\str\smtp2str.csv";
        #endregion

        #region コンストラクタ
        /// <summary>静的コンストラクタ。一度のみ実行し、CSVファイルからメッセージ文字列をリストとして格納する。</summary>
        static Smtp2Str()
        {
            // If the install folder is not found, the current directory is used instead.
            // Any read failure leaves MessageList empty, so lookups return empty
            // strings.
            MessageList = ReadCsvFile(Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? Directory.GetCurrentDirectory()) + CsvFilePath, ",");
        }
        #endregion

        #region メソッド
        /// <summary>CSVファイルを読み込み、MessageCsvListを作成し返送する。読み込みに失敗した場合は空のリストを返送する。</summary>
        /// <returns>MessageCsvList</returns>
        private static List<MessageCsv> ReadCsvFile(string filePath, string delimiter)
        {
            try
            {
                List<MessageCsv> messageList;
                using (var csv = new CsvReader(new StreamReader(filePath, Encoding.UTF8), CultureInfo.InvariantCulture))
                {
                    // Every line, including the first, is read as data, and columns are assigned
                    // through the registered class map.
                    csv.Configuration.HasHeaderRecord = false;
                    ((CsvHelper.Configuration.IParserConfiguration)csv.Configuration).Delimiter = delimiter;
                    csv.Configuration.RegisterClassMap<Ntf2StrCsvMap>();
                    // ToList reads all records while the reader is still open, so the returned
                    // list does not depend on the disposed reader.
                    messageList = csv.GetRecords<MessageCsv>().ToList();
                }
                return messageList;
            }
            catch (Exception)
            {
                return new List<MessageCsv>();
            }
        }


        /// <summary>MessageListからLangIdとid双方に対応したメッセージを取得する.
        /// 文字列が設定されていなかった場合は空文字列を返送する.</summary>
        /// <param name="messageId">messageId</param>
        /// <param name="lang">lang</param>
        /// <returns>メッセージ文字列</returns>
        public static string GetMessage(SmtpMessageId messageId, MessageConstants.LanguageId lang)
        {
            if (messageId == SmtpMessageId.None)
            {
                return string.Empty;
            }
            // Ids are matched against the enum member name, so CSV ids must be spelled as those
            // names; with duplicate ids the earliest row wins.
            var message = MessageList.FirstOrDefault(x => x.Id == messageId.ToString());
            if (message != null)
            {
                return message.GetLangMessage(lang);
            }
            return string.Empty;
        }
        #endregion
    }

}
