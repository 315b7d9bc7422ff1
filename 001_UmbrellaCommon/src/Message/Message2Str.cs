using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Util;

namespace Umbrella.Common.Message
{
    /// <summary>
    /// Message2Str
    /// </summary>
    public static class Message2Str
    {
        /// <summary>
        /// Associated CSV File
        /// </summary>
        private const string CsvFilePath = "\\str\\message2str.csv";

        /// <summary>
        /// Message List
        /// </summary>
        private static readonly List<MessageCsv> MessageList;

        /// <summary>
        /// Initializes static members of the Message2Str class
        /// </summary>
        static Message2Str()
        {
            MessageList = Err2Str.ReadCsvFile(Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? string.Empty) + CsvFilePath, ",");
        }

        /// <summary>
        /// Get Online Status String (Message to String)
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="lang">Language</param>
        /// <returns>Online Status String</returns>
        public static string GetBrotherOnlineStatusString(string message, MessageConstants.LanguageId lang)
        {
            MessageCsv mess = MessageList.FirstOrDefault(x => x.Id == message);
            if (mess != null)
            {
                return mess.GetLangMessage(lang);
            }

            return string.Empty;
        }

        /// <summary>
        /// The text telling that a chosen output path cannot be written (message id FilePathPermissionsCheck)
        /// </summary>
        public static string GeFilePathPermissionsCheckString(MessageConstants.LanguageId lang)
            => GetBrotherOnlineStatusString("FilePathPermissionsCheck", lang);
    }
}
