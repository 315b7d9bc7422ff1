/*
 * Turns device status codes into localized message text read from a CSV table, and can append
 * colour marks for consumables. Rows are loaded once in the static constructor, or again through
 * ChangeCsvFilePath, into a shared list keyed by ids of the form ERRSTR_<model>_<code> or
 * ERRSTR_<model>_<min>-<max>. GetStatusString looks a code up and picks the language column
 * through MessageCsv. When a maintenance hex string is given, it hands the text to the UStatusCymk
 * entry for that code, which appends (BK)/(C)/(M)/(Y) for each colour whose reported status equals
 * the entry's level. Err2StrCsvMap and Ntf2StrCsvMap fix which CSV column holds each language for
 * two file layouts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;

namespace Umbrella.Common.Message
{
    /// <summary>
    /// All state is static and is set up by the static constructor on first use of any member, so a
    /// missing or unreadable CSV shows up only as empty lookup results.
    /// </summary>
    public static class Err2Str
    {
        #region Private Fields

        /// <summary>
        /// Rows of the error-string CSV; not readonly because ChangeCsvFilePath swaps in a freshly
        /// read list, and empty when the file could not be read.
        /// </summary>
        private static List<MessageCsv> _messageList;

        /// <summary>
        /// Appended directly to the installation folder path, so the leading backslash supplies the
        /// separator.
        /// </summary>
        private const string CsvFilePath = @"\str\err2str.csv";

        #endregion

        #region Consumable color marks

        /// <summary>
        /// Chooses which maintenance-info ids UStatusCymk checks: four ink/toner ids or four drum
        /// ids.
        /// </summary>
        public enum ConsumableTypeEnum
        {
            Drum = 0,
            InkToner = 1
        };
        /// <summary>
        /// Ties one status code to a consumable kind and to the status level whose colours should
        /// be marked.
        /// </summary>
        public class UStatusCymk
        {
            public int Ustatus;
            public Err2Str.ConsumableTypeEnum ConsumableType;
            /// <summary>
            /// The level cast to int, compared against the keys of LogMibParser.StatusInt2String in
            /// IsEqualStatusValue.
            /// </summary>
            public int StatusValue;

            public UStatusCymk(int ustatus, Err2Str.ConsumableTypeEnum consumableType, MaintenanceConstants.StatusLevel statusValue)
            {
                Ustatus = ustatus;
                ConsumableType = consumableType;
                StatusValue = (int)statusValue;
            }

            /// <summary>
            /// Returns uStatusStr unchanged when the hex string cannot be parsed or the type is
            /// neither ink nor drum; otherwise it appends a space and the marks, so with no
            /// matching colour the result is uStatusStr plus a trailing space.
            /// </summary>
            public string MakeCymkString(string uStatusStr, string brMaintenanceInfoHexString)
            {
                Dictionary<int, string> maintenanceInfo = LogMibParser.ConvLikeMaintenanceInfo(brMaintenanceInfoHexString);
                if (maintenanceInfo == null)
                    return uStatusStr;

                if (ConsumableType == ConsumableTypeEnum.InkToner)
                {
                    // Ids and labels pair by position, 49 with BK, 50 with C, 51 with M and 52
                    // with Y, and the marks come out in that order.
                    List<int> ids = new List<int> { 49, 50, 51, 52 };
                    List<string> cmyks = new List<string> { "BK", "C", "M", "Y" };
                    return uStatusStr + " " + MakeCymkStringCore(maintenanceInfo, ids, cmyks);
                }
                else if (ConsumableType == ConsumableTypeEnum.Drum)
                {
                    // The presence of key 99, whatever its value, suppresses all drum marks.
                    if (maintenanceInfo.ContainsKey(99))
                        return uStatusStr;

                    // 127 pairs with BK, 118 with C, 119 with M and 120 with Y; list order, not id
                    // order, sets the mark order.
                    List<int> ids = new List<int> { 127, 118, 119, 120 };
                    List<string> cmyks = new List<string> { "BK", "C", "M", "Y" };
                    return uStatusStr + " " + MakeCymkStringCore(maintenanceInfo, ids, cmyks);
                }

                return uStatusStr;
            }

            private string MakeCymkStringCore(Dictionary<int, string> brMainteanceInfoDic, List<int> ids, List<string> cymks)
            {
                // Zip stops at the shorter list, so the ids and labels lists must have equal
                // length.
                var zipData = ids.Zip(cymks, (id, cymk) => new { id = id, cymk = cymk });
                var filteredData = zipData.Where(item => IsEqualStatusValue(brMainteanceInfoDic, item.id));
                // Example: if only ids 50 and 52 match, this yields "(C)" and "(Y)", which are
                // joined to "(C)(Y)".
                var cmykList = filteredData.Select(item => "(" + item.cymk + ")").ToList();
                return string.Join(string.Empty, cmykList);
            }

            /// <summary>
            /// A missing id counts as not equal rather than throwing.
            /// </summary>
            public bool IsEqualStatusValue(Dictionary<int, string> brMaintenanceInfoDic, int id)
            {
                if (!brMaintenanceInfoDic.ContainsKey(id))
                    return false;

                // Reverse lookup from the reported status text to its numeric key. FirstOrDefault
                // gives a default pair with key 0 when no text matches, so unknown text equals
                // only a StatusValue of 0, and if several keys share one text the first wins.
                uint key = LogMibParser.StatusInt2String.FirstOrDefault(pair => pair.Value == brMaintenanceInfoDic[id]).Key;
                if (StatusValue != key)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Code table: each entry gives one status code, its consumable kind and the level that
        /// marks a colour.
        /// </summary>
        private static readonly List<UStatusCymk> UstatusCymkList = new List<UStatusCymk>
        {
            // ink consumable
            new UStatusCymk( 10006, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10209, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10210, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10211, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10212, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 40038, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 62121, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 40309, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 40310, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 40311, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 40312, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 70064, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 70065, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 70066, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 70067, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 40010, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 40409, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 40410, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 40411, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 40412, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72001, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72002, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72003, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72004, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72037, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72038, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72039, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72040, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NoUnit ),
            new UStatusCymk( 72041, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 72042, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 72043, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 72044, ConsumableTypeEnum.InkToner,  MaintenanceConstants.StatusLevel.NearEnded ),

            // drum consumable
            new UStatusCymk( 62003, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10205, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10206, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10207, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 10208, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.NearEnded ),
            new UStatusCymk( 62119, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 60160, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 10305, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 10306, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 10307, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 10308, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Ended ),
            new UStatusCymk( 40305, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Stopped ),
            new UStatusCymk( 40306, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Stopped ),
            new UStatusCymk( 40307, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Stopped ),
            new UStatusCymk( 40308, ConsumableTypeEnum.Drum,  MaintenanceConstants.StatusLevel.Stopped ),
        };
        /// <summary>
        /// Filled from UstatusCymkList in the static constructor. Static field initializers run in
        /// textual order before the constructor body, so the list is complete when the loop reads
        /// it.
        /// </summary>
        private static readonly Dictionary<int, UStatusCymk> UstatusCymkDb = new Dictionary<int, UStatusCymk>();
        #endregion

        static Err2Str()
        {
            // If the installation folder is null, "." is used and GetFullPath resolves it against
            // the current directory.
            _messageList = ReadCsvFile(Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? ".")
                + CsvFilePath, ",");

            foreach (var item in UstatusCymkList)
            {
                // Indexer assignment instead of Add, so a repeated code would overwrite rather
                // than throw, leaving the last entry.
                UstatusCymkDb[item.Ustatus] = item;
            }
        }

        /// <summary>
        /// Reloads only the message list; the code table is unaffected. No separator is inserted:
        /// "C:\app\" gives "C:\app\.\str\err2str.csv", and null gives ".\str\err2str.csv" relative
        /// to the current directory; GetFullPath is not applied here.
        /// </summary>
        public static void ChangeCsvFilePath(string path = null)
        {
            _messageList = ReadCsvFile((path ?? string.Empty) + @".\str\err2str.csv", ",");
        }

        /// <summary>
        /// Any exception, such as a missing file or a malformed row, is swallowed and yields an
        /// empty list, so every lookup then returns an empty string.
        /// </summary>
        public static List<MessageCsv> ReadCsvFile(string filePath, string delimiter)
        {
            try
            {
                List<MessageCsv> results;
                using (var reader = new CsvReader(new StreamReader(filePath, Encoding.UTF8), CultureInfo.InvariantCulture))
                {
                    // Rows carry no header; columns are found by index through Err2StrCsvMap.
                    reader.Configuration.HasHeaderRecord = false;
                    reader.Configuration.Delimiter = delimiter;
                    reader.Configuration.RegisterClassMap<Err2StrCsvMap>();
                    // ToList materializes the rows inside the using block because GetRecords reads
                    // lazily from the reader that is disposed at the block's end.
                    results = reader.GetRecords<MessageCsv>().ToList();
                }

                return results;
            }
            catch (Exception)
            {
                return new List<MessageCsv>();
            }
        }

        /// <summary>
        /// Tries an exact id match first and then a range search, and returns an empty string when
        /// neither finds a row.
        /// </summary>
        private static string GetStatusMessage(string strCode, MessageConstants.LanguageId lang = MessageConstants.LanguageId.English, ModelType type = ModelType.Laser)
        {
            // Example: code "40038" for an ink model searches for "ERRSTR_INK_40038".
            var searchMessage = "ERRSTR_" + GetModelString(type) + "_" + strCode;
            var ret = _messageList.FirstOrDefault(x => x.Id == searchMessage);

            //Err2Strで検索できない場合は、xxx-yyyが登録されていないか確認を行う。
            if (ret == null)
            {
                //半角ハイフンを含むvalue値を取得する
                var containList = _messageList.FindAll(x => x.Id.Contains("-")).Select(x => x.Id);

                foreach (var temp in containList)
                {
                    //残りの文字列を取得してハイフンで分割
                    var splitNumber = temp.Replace("ERRSTR_" + GetModelString(type) + "_", string.Empty).Split('-');

                    //数値に変換できるかどうか確認する
                    if (splitNumber.Length != 2 || !int.TryParse(splitNumber[0], out int min) || !int.TryParse(splitNumber[1], out int max) || !int.TryParse(strCode, out int searchNumber))
                    {
                        continue;
                    }

                    //且つ、数値が分割結果の範囲内であるか確認し、値を返却
                    if (searchNumber >= min && searchNumber <= max)
                    {
                        // Looks the row up again by id and takes the first row with that id.
                        return _messageList.First(x => x.Id == temp).GetLangMessage(lang);
                    }
                }
            }
            else
            {
                return ret.GetLangMessage(lang);
            }

            return string.Empty;
        }

        /// <summary>
        /// Laser and any value not listed fall through to "LASER".
        /// </summary>
        private static string GetModelString(ModelType type)
        {
            var modelStr = "LASER";
            switch (type)
            {
                case ModelType.Ink:
                    modelStr = "INK";
                    break;
                case ModelType.Cobra:
                    modelStr = "COBRA";
                    break;
                case ModelType.Ads:
                    modelStr = "ADS";
                    break;
                case ModelType.Cds:
                    modelStr = "CDS";
                    break;
                case ModelType.Label:
                    modelStr = "LM";
                    break;
                default:
                    break;
            }

            return modelStr;
        }

        /// <summary>
        /// Returns an empty string when no message exists, the plain message when no hex string is
        /// given, and otherwise the message with colour marks.
        /// </summary>
        public static string GetStatusString(string strCode, MessageConstants.LanguageId lang, ModelType type, string brMaintenanceInfoHexString = null)
        {
            var ret = GetStatusMessage(strCode, lang, type);
            if (string.IsNullOrEmpty(ret))
            {
                return string.Empty;
            }

            // add BK C M Y mark
            if (string.IsNullOrEmpty(brMaintenanceInfoHexString))
            {
                return ret;
            }
            else
            {
                return MakeCymkString(strCode, ret, brMaintenanceInfoHexString);
            }
        }

        #region Consumable color marks

        /// <summary>
        /// A non-numeric code, or a code absent from the table, returns uStatusStr unchanged.
        /// </summary>
        public static string MakeCymkString(string uStatusCode, string uStatusStr, string brMaintenanceInfoHexString)
        {
            int ustatus;
            if (!int.TryParse(uStatusCode, out ustatus))
                return uStatusStr;

            var target = RetriveUStatusCymk(ustatus);
            if (target == null)
                return uStatusStr;

            return target.MakeCymkString(uStatusStr, brMaintenanceInfoHexString);
        }

        /// <summary>
        /// Returns null for codes not in the table.
        /// </summary>
        public static UStatusCymk RetriveUStatusCymk(int ustatus)
        {
            if (!UstatusCymkDb.ContainsKey(ustatus))
                return null;

            return UstatusCymkDb[ustatus];
        }

        #endregion
    }

    /// <summary>
    /// One CSV row holding the id plus one text per language; which columns fill it depends on the
    /// class map used to read it.
    /// </summary>
    public class MessageCsv
    {
        public string Id;
        public string Danish;
        public string Dutch;
        public string English;
        public string Finnish;
        public string French;
        public string Germany;
        public string Italian;
        public string Japanese;
        public string Norwegian;
        public string Polish;
        public string Portuguese;
        public string Brazilian;
        public string Russian;
        public string ChineseSimple;
        public string Spanish;
        public string Swedish;

        /// <summary>
        /// Any language without its own case falls back to the English text.
        /// </summary>
        public string GetLangMessage(MessageConstants.LanguageId lang)
        {
            switch (lang)
            {
                case MessageConstants.LanguageId.Danish: return Danish;
                case MessageConstants.LanguageId.Dutch: return Dutch;
                case MessageConstants.LanguageId.English: return English;
                case MessageConstants.LanguageId.Finnish: return Finnish;
                case MessageConstants.LanguageId.French: return French;
                case MessageConstants.LanguageId.Germany: return Germany;
                case MessageConstants.LanguageId.Italian: return Italian;
                case MessageConstants.LanguageId.Japanese: return Japanese;
                case MessageConstants.LanguageId.Norwegian: return Norwegian;
                case MessageConstants.LanguageId.Polish: return Polish;
                case MessageConstants.LanguageId.Portuguese: return Portuguese;
                case MessageConstants.LanguageId.Brazilian: return Brazilian;
                case MessageConstants.LanguageId.Russian: return Russian;
                case MessageConstants.LanguageId.ChineseSimple: return ChineseSimple;
                case MessageConstants.LanguageId.Spanish: return Spanish;
                case MessageConstants.LanguageId.Swedish: return Swedish;
            }

            return English;
        }
    }

    /// <summary>
    /// Column positions for the error-string file: id in column 0, English in 1, and other
    /// languages scattered up to column 34; unlisted columns are ignored.
    /// </summary>
    public sealed class Err2StrCsvMap : ClassMap<MessageCsv>
    {
        public Err2StrCsvMap()
        {
            Map(m => m.Id, true).Index(0);
            Map(m => m.Danish, true).Index(13);
            Map(m => m.Dutch, true).Index(10);
            Map(m => m.English, true).Index(1);
            Map(m => m.Finnish, true).Index(14);
            Map(m => m.French, true).Index(4);
            Map(m => m.Germany, true).Index(5);
            Map(m => m.Italian, true).Index(6);
            Map(m => m.Japanese, true).Index(34);
            Map(m => m.Norwegian, true).Index(11);
            Map(m => m.Polish, true).Index(21);
            Map(m => m.Portuguese, true).Index(8);
            Map(m => m.Brazilian, true).Index(9);
            Map(m => m.Russian, true).Index(16);
            Map(m => m.ChineseSimple, true).Index(31);
            Map(m => m.Spanish, true).Index(7);
            Map(m => m.Swedish, true).Index(12);
        }
    }

    /// <summary>
    /// Layout used by Ntf2Str: id in column 1 and English in 2, so column 0 is not read.
    /// </summary>
    public sealed class Ntf2StrCsvMap : ClassMap<MessageCsv>
    {
        public Ntf2StrCsvMap()
        {
            Map(m => m.Id, true).Index(1);
            Map(m => m.Danish, true).Index(12);
            Map(m => m.Dutch, true).Index(9);
            Map(m => m.English, true).Index(2);
            Map(m => m.Finnish, true).Index(13);
            Map(m => m.French, true).Index(3);
            Map(m => m.Germany, true).Index(4);
            Map(m => m.Italian, true).Index(5);
            Map(m => m.Japanese, true).Index(16);
            Map(m => m.Norwegian, true).Index(10);
            Map(m => m.Polish, true).Index(17);
            Map(m => m.Portuguese, true).Index(7);
            Map(m => m.Brazilian, true).Index(8);
            Map(m => m.Russian, true).Index(14);
            Map(m => m.ChineseSimple, true).Index(15);
            Map(m => m.Spanish, true).Index(6);
            Map(m => m.Swedish, true).Index(11);
        }
    }
}
