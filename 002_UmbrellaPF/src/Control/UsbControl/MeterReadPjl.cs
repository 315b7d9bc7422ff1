/*
 * Parses a printer's PJL meter-read reply into typed properties on the instance.
 * AnalysisBrMeterRead is the entry point. It first calls ConvertPjltags, which splits the reply
 * text into tag=value tokens keyed by MrTag. When a hex string is also supplied, ConvertPjltags
 * decodes it to take ERRORHISTORYUSER from it, either through MibUtil using the reply's CHARASET
 * or through ConvertHexStringFromDevice when the default encoding is not one of four listed code
 * pages. The switch in AnalysisBrMeterRead then turns each tag value into a string, list or
 * index-to-value dictionary, and any exception on the way becomes ParseError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;

namespace Umbrella.PF.Control.UsbControl
{
    /// <summary>
    /// MeterRead情報のPJL
    /// </summary>
    public class MeterReadPjl
    {
        /// <summary>
        /// 解析結果
        /// </summary>
        public enum PjlParseResult
        {
            /// <summary>
            /// Tells the caller how AnalysisBrMeterRead ended: NotSupport when no known tag was
            /// found, ParseError when any step threw, and Success otherwise.
            /// </summary>
            Success, ParseError, NotSupport,
            /// <summary>
            /// OK is an alias with the same underlying value as Success, so the two compare equal.
            /// </summary>
            OK = Success
        }

        /// <summary>
        /// プリンタからの応答を格納するタグ
        /// </summary>
        public enum MrTag
        {
            /// <summary>
            /// Member names must match the tag names in the reply exactly, since ConvertPjltags
            /// checks them with Enum.IsDefined on the raw string, which is case-sensitive and
            /// matches names only. A tag added here is also kept in the tag dictionary, but it has
            /// no effect until AnalysisBrMeterRead gets a case for it.
            /// </summary>
            MODEL,  //MODEL
            SERIAL, //SERIAL
            MAINVERSION, //MAINVERSION
            CODE, //CODE
            GROUPID,    //GROUPID
            BRINFOCOUNTER,  //BRINFOCOUNTER
            BRINFOMAINTENANCE,  //BRINFOMAINTENANCE
            BRINFOMAINTENANCE2,  //BRINFOMAINTENANCE2
            BRINFONEXTCARE,  //BRINFONEXTCARE
            BRINFOCOVERAGE, //BRINFOCOVERAGE
            BRINFOREPLACECOUNT, //BRINFOREPLACECOUNT
            BRINFOJAMCOUNT, //BRINFOJAMCOUNT
            /// <summary>
            /// These three classified page tags are parsed into int-keyed dictionaries, unlike the
            /// uint-keyed BRPRINTPAGES family.
            /// </summary>
            BRPRINTPAGESCLASSIFIEDSXDX,
            BRPRINTPAGESCLASSIFIEDSX,
            BRPRINTPAGESCLASSIFIEDDX,

            BRPRINTPAGESFUNCCOUNT,  //BRPRINTPAGESFUNCCOUNT
            BRSCANCOUNT,    //BRSCANCOUNT
            BRPRINTPAGES,    //SEAR03246で追加。db0のCSS出力で利用するため
            ERRORHISTORYUSER,   //ERRORHISTORYUSER
            BRINFOFINISHINGCOUNT,   //BRINFOFINISHINGCOUNT
            BRINFOCOVERAGEDETAIL,   //BRINFOCOVERAGEDETAIL
            /// <summary>
            /// The reply's tag must use this exact spelling, and its value must be a CharsetRfc3808
            /// member name or Enum.Parse throws.
            /// </summary>
            CHARASET   //CHARASET
        }

        /// <summary>
        /// プリンタからの応答文字列のタグと値
        /// </summary>
        /// <param name="org">string</param>
        /// <returns>タグと値</returns>
        private static Dictionary<MrTag, string> ConvertPjltags(string org, string hexString)
        {
            // MeterReadのタグ応答値
            Dictionary<MrTag, string> pjltags = new Dictionary<MrTag, string>();
            // Stays empty unless one of the two decoding branches below fills it.
            string convErrorHistory = "";
            string charset = "";
            // First pass over the plain reply: tokens with no '=' and tags not in MrTag are
            // dropped, and a tag seen twice keeps its last value.
            foreach (string str in org.Split(PjlUtil.DelimiterChars, StringSplitOptions.RemoveEmptyEntries))
            {
                if (str.Contains("="))
                {
                    // Splits at the first '=' only, so a value that itself contains '=' stays
                    // whole.
                    string[] tmp = str.Split(new char[] { '=' }, 2);
                    if (Enum.IsDefined(typeof(MrTag), tmp[0]))
                    {
                        string v = tmp[1];
                        // 値がダブルクォートくくりの場合は、トリム処理した値をタグに紐づける
                        if (tmp[1].IndexOf("\"", StringComparison.Ordinal) == 0
                            && tmp[1].LastIndexOf("\"", StringComparison.Ordinal) == tmp[1].Length - 1)
                        {
                            // Exactly one quote is removed from each end, so "ABC" becomes ABC,
                            // while a value quoted on one side only is stored unchanged.
                            v = tmp[1].Remove(0, 1);
                            v = v.Remove(v.Length - 1, 1);
                        }
                        pjltags[(MrTag)Enum.Parse(typeof(MrTag), tmp[0])] = v;
                    }
                }
            }
            // BRのバイナリデータ文字列が取れないのは
            // 通信異常もしくは、MeterReadに未対応
            if (hexString == null)
            {
                // Without a hex string, ERRORHISTORYUSER, if present at all, comes only from the
                // plain reply.
                return pjltags;
            }
            //キャラセット情報によってデコードとする
            if (pjltags.TryGetValue(MrTag.CHARASET, out charset))
            {
                // The reply's own charset decides the decoding; an unknown charset name makes
                // Enum.Parse throw, which AnalysisBrMeterRead turns into ParseError.
                convErrorHistory = MibUtil.ConvErrorHistoryString(org, hexString, (CharsetRfc3808)Enum.Parse(typeof(CharsetRfc3808), charset));
            }
            else if (IsSpecialEncodingNeeded())
            {
                // With no charset tag, the hex string is decoded here only when
                // IsSpecialEncodingNeeded reports that the default encoding is outside the four
                // listed code pages.
                convErrorHistory = ConvertHexStringFromDevice(hexString);
            }
            else
            {
                // Otherwise the hex string is ignored and the plain-reply tags are returned as
                // they are.
                return pjltags;
            }
            // Second pass over the decoded text: only ERRORHISTORYUSER is taken from it, and it
            // overwrites any value the first pass stored for that tag.
            foreach (string str in convErrorHistory.Split(PjlUtil.DelimiterChars, StringSplitOptions.RemoveEmptyEntries))
            {
                if (str.Contains("="))
                {
                    string[] tmp = str.Split(new char[] { '=' }, 2);
                    if (Enum.IsDefined(typeof(MrTag), tmp[0]) &&
                        Enum.Parse(typeof(MrTag), tmp[0]).Equals(MrTag.ERRORHISTORYUSER))
                    {
                        // Trim removes every leading and trailing quote, not just one pair as in
                        // the first pass.
                        pjltags[(MrTag)Enum.Parse(typeof(MrTag), tmp[0])] = tmp[1].Trim(new char[] { '"' });
                    }
                }
            }
            return pjltags;
        }

        /// <summary>
        /// Set only by the CHARASET case; until then it holds the enum's default value.
        /// </summary>
        public CharsetRfc3808 Charset { get; set; }

        /// <summary> プリンタからの応答result </summary>
        public string Model { get; set; } = string.Empty;
        public string Serial { get; set; } = string.Empty;
        public string MainVersion { get; set; } = string.Empty;
        /// <summary>
        /// int.MinValue marks that no count was derived. Only the pair-form branch of
        /// ERRORHISTORYUSER sets it, so it keeps this value when the tag is absent, holds ten
        /// zeros, or falls to the flat-list branch.
        /// </summary>
        public int ErrorHistoryCount { get; set; } = int.MinValue;
        /// <summary>
        /// Each list and dictionary starts empty, so a tag missing from the reply leaves an empty
        /// collection rather than null.
        /// </summary>
        public List<string> Code { get; set; } = new List<string>();
        public List<string> GroupId { get; set; } = new List<string>();
        public Dictionary<int, string> BrInfoCounter { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoMaintenance { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoMaintenance2 { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoNextCare { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoCoverage { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoCoverageDetail { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoReplaceCount { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoJamCount { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrInfoFinishingCount { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrPrintPagesClassifiedsxdx { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrPrintPagesClassifiedsx { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> BrPrintPagesClassifieddx { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by uint like BrScanCount and BrPrintPages, since those three tags are parsed with
        /// uint keys.
        /// </summary>
        public Dictionary<uint, string> BrPrintPnagesFuncCount { get; set; } = new Dictionary<uint, string>();
        public Dictionary<uint, string> BrScanCount { get; set; } = new Dictionary<uint, string>();
        public Dictionary<uint, string> BrPrintPages { get; set; } = new Dictionary<uint, string>();//SEAR03246で追加
        /// <summary>
        /// Both error history dictionaries use the pair index as key, so entry i of one matches
        /// entry i of the other; the flat-list branch fills only the description.
        /// </summary>
        public Dictionary<int, string> ErrorHistoryDescription { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> ErrorHistoryDescriptionPageCount { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// MeterReadの応答データのBR系データに対するpjlタグ対応表
        /// </summary>
        /// <param name="org">string</param>
        /// <returns>PjlParseResult</returns>
        public PjlParseResult AnalysisBrMeterRead(string org, string hexString = null)
        {
            try
            {
                // Exceptions thrown inside ConvertPjltags, such as one from a bad charset name,
                // are caught below as well.
                var pjltags = ConvertPjltags(org, hexString);
                // An empty dictionary means the reply held no recognised tag, which is treated as
                // a device without meter-read support.
                if (pjltags.Count == 0)
                {
                    return PjlParseResult.NotSupport;
                }
                // Each tag is handled on its own; properties for tags absent from the reply keep
                // their current values.
                foreach (KeyValuePair<MrTag, string> pair in pjltags)
                {
                    switch (pair.Key)
                    {
                        case MrTag.BRINFOCOUNTER:
                            // Commas are stripped before ValParser, so it receives one continuous
                            // string. The second argument is true for the counter, maintenance and
                            // next-care tags and false for the others.
                            var b1 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), true);
                            BrInfoCounter = LogMibParser.ConvertCounter(b1);
                            break;
                        case MrTag.BRINFOMAINTENANCE:
                            var b2 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), true);
                            BrInfoMaintenance = LogMibParser.ConvertCounter(b2);
                            break;
                        case MrTag.BRINFOMAINTENANCE2:
                            var b3 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), true);
                            BrInfoMaintenance2 = LogMibParser.ConvertCounter(b3);
                            break;
                        case MrTag.BRINFONEXTCARE:
                            var b4 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), true);
                            BrInfoNextCare = LogMibParser.ConvertCounter(b4);
                            break;
                        case MrTag.BRINFOCOVERAGE:
                            var b5 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), false);
                            // Coverage and coverage detail go through ConvertCoverage; the other
                            // BRINFO tags go through ConvertCounter.
                            BrInfoCoverage = LogMibParser.ConvertCoverage(b5);
                            break;
                        case MrTag.BRINFOCOVERAGEDETAIL:
                            var b52 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), false);
                            BrInfoCoverageDetail = LogMibParser.ConvertCoverage(b52);
                            break;
                        case MrTag.BRINFOREPLACECOUNT:
                            var b6 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), false);
                            BrInfoReplaceCount = LogMibParser.ConvertCounter(b6);
                            break;
                        case MrTag.BRINFOJAMCOUNT:
                            var b7 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), false);
                            BrInfoJamCount = LogMibParser.ConvertCounter(b7);
                            break;
                        case MrTag.BRSCANCOUNT:
                            // The value is read as key,value pairs. Consecutive items are grouped
                            // two by two and a trailing odd item is dropped. Pairs with an empty
                            // part or a key that is not a uint are also dropped, and a repeated
                            // key keeps its last value. For example, 5,10,5,20,7, gives pairs
                            // (5,10), (5,20) and (7,empty), and yields {5: 20}.
                            BrScanCount = pair.Value.Split(',').Select((v, i) => new { v = v, i = i })
                                .GroupBy(v => v.i / 2)
                                .Select(g => g.Select(v => v.v).ToList())
                                .Where(x => x.Count == 2)
                                .Where(x => !string.IsNullOrEmpty(x[0]) && !string.IsNullOrEmpty(x[1]))
                                .Where(x => uint.TryParse(x[0], out _))
                                .GroupBy(x => x[0])
                                .Select(g => g.Last())
                                .ToDictionary(x => uint.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture), x => x[1]);
                            break;
                        case MrTag.BRPRINTPAGES:
                            // Same pair parsing as BRSCANCOUNT.
                            BrPrintPages = pair.Value.Split(',').Select((v, i) => new { v = v, i = i })
                                .GroupBy(v => v.i / 2)
                                .Select(g => g.Select(v => v.v).ToList())
                                .Where(x => x.Count == 2)
                                .Where(x => !string.IsNullOrEmpty(x[0]) && !string.IsNullOrEmpty(x[1]))
                                .Where(x => uint.TryParse(x[0], out _))
                                .GroupBy(x => x[0])
                                .Select(g => g.Last())
                                .ToDictionary(x => uint.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture), x => x[1]);
                            break;
                        case MrTag.BRPRINTPAGESFUNCCOUNT:
                            // Same pair parsing as BRSCANCOUNT, stored under the property spelled
                            // BrPrintPnagesFuncCount.
                            BrPrintPnagesFuncCount = pair.Value.Split(',').Select((v, i) => new { v = v, i = i })
                                .GroupBy(v => v.i / 2)
                                .Select(g => g.Select(v => v.v).ToList())
                                .Where(x => x.Count == 2)
                                .Where(x => !string.IsNullOrEmpty(x[0]) && !string.IsNullOrEmpty(x[1]))
                                .Where(x => uint.TryParse(x[0], out _))
                                .GroupBy(x => x[0])
                                .Select(g => g.Last())
                                .ToDictionary(x => uint.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture), x => x[1]);
                            break;
                        case MrTag.CODE:
                            // Empty items from doubled or trailing commas are dropped, so A,,B,
                            // gives [A, B].
                            Code = pair.Value.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToList();
                            break;
                        case MrTag.GROUPID:
                            GroupId = pair.Value.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToList();
                            break;
                        case MrTag.MODEL:
                            Model = pair.Value;
                            break;
                        case MrTag.SERIAL:
                            Serial = pair.Value;
                            break;
                        case MrTag.MAINVERSION:
                            MainVersion = pair.Value;
                            break;
                        case MrTag.ERRORHISTORYUSER:
                            // Exactly ten items equal to 0 anywhere in the list mean nothing is
                            // set. Otherwise, if every complete pair has an int second item (also
                            // true when there are no pairs), the value is read as
                            // description,page-count pairs. If any second item is not an int, the
                            // value is read as a flat list.
                            var value = pair.Value;
                            // 2024/11時点でFW40型番以降は標準でMeterReadが定義しているため、マスタデータに基づき、Errorhistoryが正しく判定されることを前提とする
                            // 定義されているMasterDataの項目が10件であるか判定
                            if (value.Split(',').Count(x => x == "0") != 10)
                            {
                                // Descriptionコードが表すmsgコードであるか判定
                                if (value.Split(',').Select((v, i) => new { v = v, i = i })
                                        .GroupBy(v => v.i / 2)
                                        .Select(g => g.Select(v => v.v).ToList())
                                        .Where(x => x.Count == 2)
                                        .Select(x => int.TryParse(x[1], out _))
                                        .All(x => x))
                                {
                                    // Descriptionコードそれぞれが空白かつ0以外かを判定
                                    foreach (var item in value.Split(',').Select((v, i) => new { v = v, i = i })
                                        .GroupBy(v => v.i / 2)
                                        .Select(g => g.Select(v => v.v).ToList())
                                        .Where(x => x.Count == 2)
                                        .Select((v, i) => new { v = v, i = i }))
                                    {
                                        // Pairs are indexed by position, so a pair whose
                                        // description is 0 is skipped and leaves a gap in the
                                        // keys. Example: E1,12,0,0,,5 gives pairs E1/12, 0/0 and
                                        // empty/5. Index 0 gets E1 with 12, index 1 is skipped,
                                        // and index 2 gets an empty description with page count 0.
                                        if (item.v.Count == 2 && !string.IsNullOrEmpty(item.v[0]) && item.v[0] != "0")
                                        {
                                            ErrorHistoryDescription.Add(item.i, item.v[0]);
                                            ErrorHistoryDescriptionPageCount.Add(item.i, item.v[1]);
                                        }
                                        // An empty description keeps its slot with page count 0,
                                        // whatever count the reply carried.
                                        if (string.IsNullOrEmpty(item.v[0]))
                                        {
                                            ErrorHistoryDescription.Add(item.i, string.Empty);
                                            ErrorHistoryDescriptionPageCount.Add(item.i, "0");
                                        }
                                    }
                                    // Counts stored entries only, so in the E1,12,0,0,,5 example
                                    // it becomes 2.
                                    ErrorHistoryCount = ErrorHistoryDescription.Count;
                                }
                                else
                                {
                                    // Flat-list form: non-empty items are renumbered from 0, so
                                    // A,B,,C gives {0: A, 1: B, 2: C}. ErrorHistoryCount and the
                                    // page-count dictionary are left unchanged here.
                                    ErrorHistoryDescription = value.Split(',').Where(x => !string.IsNullOrEmpty(x)).Select((v, i) => new { v = v, i = i })
                                        .ToDictionary(x => x.i, x => x.v);
                                }
                            }
                            break;
                        case MrTag.BRPRINTPAGESCLASSIFIEDSXDX:
                            // Same pair parsing as BRSCANCOUNT but with int keys, so a key such as
                            // -1 is kept here while the uint tags would drop it.
                            BrPrintPagesClassifiedsxdx = pair.Value.Split(',').Select((v, i) => new { v = v, i = i })
                                .GroupBy(v => v.i / 2)
                                .Select(g => g.Select(v => v.v).ToList())
                                .Where(x => x.Count == 2)
                                .Where(x => !string.IsNullOrEmpty(x[0]) && !string.IsNullOrEmpty(x[1]))
                                .Where(x => int.TryParse(x[0], out _))
                                .GroupBy(x => x[0])
                                .Select(g => g.Last())
                                .ToDictionary(x => int.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture), x => x[1]);
                            break;
                        case MrTag.BRPRINTPAGESCLASSIFIEDSX:
                            BrPrintPagesClassifiedsx = pair.Value.Split(',').Select((v, i) => new { v = v, i = i })
                                .GroupBy(v => v.i / 2)
                                .Select(g => g.Select(v => v.v).ToList())
                                .Where(x => x.Count == 2)
                                .Where(x => !string.IsNullOrEmpty(x[0]) && !string.IsNullOrEmpty(x[1]))
                                .Where(x => int.TryParse(x[0], out _))
                                .GroupBy(x => x[0])
                                .Select(g => g.Last())
                                .ToDictionary(x => int.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture), x => x[1]);
                            break;
                        case MrTag.BRPRINTPAGESCLASSIFIEDDX:
                            BrPrintPagesClassifieddx = pair.Value.Split(',').Select((v, i) => new { v = v, i = i })
                                .GroupBy(v => v.i / 2)
                                .Select(g => g.Select(v => v.v).ToList())
                                .Where(x => x.Count == 2)
                                .Where(x => !string.IsNullOrEmpty(x[0]) && !string.IsNullOrEmpty(x[1]))
                                .Where(x => int.TryParse(x[0], out _))
                                .GroupBy(x => x[0])
                                .Select(g => g.Last())
                                .ToDictionary(x => int.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture), x => x[1]);
                            break;
                        case MrTag.BRINFOFINISHINGCOUNT:
                            var b15 = LogMibParser.ValParser(pair.Value.Replace(",", string.Empty), false);
                            BrInfoFinishingCount = LogMibParser.ConvertCounter(b15);
                            break;
                        case MrTag.CHARASET:
                            // Parsed again from the value ConvertPjltags may already have used; a
                            // name not in CharsetRfc3808 throws and the whole call returns
                            // ParseError.
                            Charset = (CharsetRfc3808)Enum.Parse(typeof(CharsetRfc3808), pair.Value);
                            break;
                    }
                }
                // A single recognised tag is enough for Success.
                return PjlParseResult.Success;
            }
            catch (Exception)
            {
                // Properties filled by earlier tags in the loop stay as assigned, and the caller
                // gets no detail on which tag failed.
                return PjlParseResult.ParseError;
            }
        }

        /// <summary>
        /// Returns false when Encoding.Default equals code page 932, 936, 950 or 949, and true for
        /// any other default encoding. ConvertPjltags uses it to decide whether to decode the hex
        /// string itself when the reply has no charset tag.
        /// </summary>
        public static bool IsSpecialEncodingNeeded()
        {
            if (Encoding.Default.Equals(Encoding.GetEncoding(932)) ||
                Encoding.Default.Equals(Encoding.GetEncoding(936)) ||
                Encoding.Default.Equals(Encoding.GetEncoding(950)) ||
                Encoding.Default.Equals(Encoding.GetEncoding(949)))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Returns null for null input. Otherwise StringUtil.ConvBytes turns the hex string into
        /// bytes, each byte passes through MibUtil.ConvertCharacter with the default
        /// CharsetRfc3808, and the result is decoded with Encoding.Default, so the output depends
        /// on the machine's default encoding.
        /// </summary>
        public static string ConvertHexStringFromDevice(string hexString)
        {
            // 変換して返却する文字列
            string result = null;
            if (hexString != null)
            {
                byte[] conv = StringUtil.ConvBytes(hexString).ToList()
                    .Select(x => MibUtil.ConvertCharacter(x, false, default(CharsetRfc3808))).ToArray();
                result = Encoding.Default.GetString(conv);
            }

            return result;
        }
    }
}
