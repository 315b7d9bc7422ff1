/*
 * Looks up localized notification texts by MessageId from a CSV table that is loaded once. The
 * static constructor reads ntf2str.csv from the installation folder with Ntf2StrCsvMap into a
 * readonly list that is never replaced. The public GetMessage converts a DeviceStatusLanguage to a
 * LanguageId, finds the row whose id equals the enum member's name, and returns that language's
 * text, or an empty string when no row matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Umbrella.Common.Util;

namespace Umbrella.Common.Message
{
    public static class Ntf2Str
    {
        /// <summary>
        /// Readonly and set once; if the file cannot be read it stays empty and every lookup
        /// returns an empty string.
        /// </summary>
        private static readonly List<MessageCsv> MessageList;

        private const string CsvFilePath = @"\str\ntf2str.csv";

        static Ntf2Str()
        {
            // A null installation folder falls back to ".", which GetFullPath resolves against the
            // current directory.
            MessageList = ReadCsvFile(Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? ".") + CsvFilePath, ",");
        }

        /// <summary>
        /// Reads headerless rows by column index with the Ntf2Str layout; any exception, such as a
        /// missing file or a malformed row, gives an empty list.
        /// </summary>
        private static List<MessageCsv> ReadCsvFile(string filePath, string delimiter)
        {
            try
            {
                List<MessageCsv> results;
                using (var reader = new CsvReader(new StreamReader(filePath, Encoding.UTF8), CultureInfo.InvariantCulture))
                {
                    reader.Configuration.HasHeaderRecord = false;
                    reader.Configuration.Delimiter = delimiter;
                    reader.Configuration.RegisterClassMap<Ntf2StrCsvMap>();
                    // The rows are materialized before the reader is disposed, since GetRecords
                    // reads lazily.
                    results = reader.GetRecords<MessageCsv>().ToList();
                }

                return results;
            }
            catch (Exception)
            {
                return new List<MessageCsv>();
            }
        }

        private static string GetMessage(MessageId messageId, MessageConstants.LanguageId lang)
        {
            // None returns at once without scanning the list.
            if (messageId == MessageId.None)
            {
                return string.Empty;
            }

            // Matches on the enum member's name, so CSV ids must spell the names exactly, case
            // included; a value with no named member turns into its number as text.
            var ret = MessageList.FirstOrDefault(x => x.Id == messageId.ToString());
            if (ret != null)
            {
                return ret.GetLangMessage(lang);
            }

            return string.Empty;
        }
       
        /// <summary>
        /// Public entry point taking the device language setting and returning an empty string for
        /// None or an unknown id.
        /// </summary>
        public static string GetMessage(MessageId messageId, Data.ConfigurationControl.DeviceStatusLanguage lang)
        {
            return GetMessage(messageId, ConvertLangId(lang));
        }

        #region Private methods

        /// <summary>
        /// Maps each same-named member one to one; any other value falls back to English.
        /// </summary>
        private static MessageConstants.LanguageId ConvertLangId(Data.ConfigurationControl.DeviceStatusLanguage lang)
        {
            switch (lang)
            {
                case Data.ConfigurationControl.DeviceStatusLanguage.Danish: return MessageConstants.LanguageId.Danish;
                case Data.ConfigurationControl.DeviceStatusLanguage.Dutch: return MessageConstants.LanguageId.Dutch;
                case Data.ConfigurationControl.DeviceStatusLanguage.English: return MessageConstants.LanguageId.English;
                case Data.ConfigurationControl.DeviceStatusLanguage.Finnish: return MessageConstants.LanguageId.Finnish;
                case Data.ConfigurationControl.DeviceStatusLanguage.French: return MessageConstants.LanguageId.French;
                case Data.ConfigurationControl.DeviceStatusLanguage.Germany: return MessageConstants.LanguageId.Germany;
                case Data.ConfigurationControl.DeviceStatusLanguage.Italian: return MessageConstants.LanguageId.Italian;
                case Data.ConfigurationControl.DeviceStatusLanguage.Japanese: return MessageConstants.LanguageId.Japanese;
                case Data.ConfigurationControl.DeviceStatusLanguage.Norwegian: return MessageConstants.LanguageId.Norwegian;
                case Data.ConfigurationControl.DeviceStatusLanguage.Polish: return MessageConstants.LanguageId.Polish;
                case Data.ConfigurationControl.DeviceStatusLanguage.Portuguese: return MessageConstants.LanguageId.Portuguese;
                case Data.ConfigurationControl.DeviceStatusLanguage.Brazilian: return MessageConstants.LanguageId.Brazilian;
                case Data.ConfigurationControl.DeviceStatusLanguage.Russian: return MessageConstants.LanguageId.Russian;
                case Data.ConfigurationControl.DeviceStatusLanguage.ChineseSimple: return MessageConstants.LanguageId.ChineseSimple;
                case Data.ConfigurationControl.DeviceStatusLanguage.Spanish: return MessageConstants.LanguageId.Spanish;
                case Data.ConfigurationControl.DeviceStatusLanguage.Swedish: return MessageConstants.LanguageId.Swedish;
            }

            return MessageConstants.LanguageId.English;
        }

        #endregion
    }
}
