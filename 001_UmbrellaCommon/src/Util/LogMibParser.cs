/*
 * Decodes a hex-string LogMib payload into Logmib records through ValParser, then reduces them to
 * a dictionary keyed by id through ConvertStatus, ConvertCounter or ConvertCoverage, keeping the
 * last record for each id. The four ConvLike wrappers fix the pairing: flag bytes are read for
 * InfoCounter and MaintenanceInfo but not for ReplaceCount and Coverage. GetIndexValue and
 * GetTonerInkLife read int values back out of such a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.Common.Util
{
    public static class LogMibParser
    {
        // 関連するLogMibのIDの集合
        public static readonly HashSet<int> StatusSet = new HashSet<int>
        {
            // アプリで共通で使うものだけ記入, 
            // 種類ごとにID取得が必要なものは全アプリ共通では定義しない
            49, 50, 51, 52, 99, 127, 118, 119, 120, 104, 85, 84, 103, 53, 54, 55, 100, 145, 102,
        };

        /// <summary>
        /// LogMibのステータスのintからstringへ変換する表
        ///   使用用途は↑定義までに記載
        /// </summary>
        public static readonly Dictionary<uint, string> StatusInt2String = new Dictionary<uint, string>
        {
            { 1u, "AppStatus.Stable" },
            { 2u, "AppStatus.NearEnded" },
            { 3u, "AppStatus.Ended" },
            { 4u, "AppStatus.NoUnit" },
            { 5u, "AppStatus.EmptyWarning" },
            { 6u, "AppStatus.Stopped" },
            { 7u, "AppStatus.RemainingLifeErrorWarning" },
        };

        /// <summary>
        /// 指定したインデックスに該当する int? 型の値を取得する
        /// </summary>
        public static int? GetIndexValue(Dictionary<int, string> brInfoDic, int index)
        {
            // A null dictionary, a missing key and a value that is not an int all give null, so
            // callers handle a single null case.
            if (brInfoDic is null || !brInfoDic.ContainsKey(index) || !int.TryParse(brInfoDic[index], out var _))
            {
                return null;
            }

            return int.Parse(brInfoDic[index], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// インク・トナーの寿命値を取得する
        ///   MIBの仕様書には型は記載されていないけど、トナーアプリのExcelに定義されている
        ///   残量は int で定義されているそうだ、 "%": "Integer32", 
        ///   残量を 0～100のintに入れる、0=ない、1～100あり
        /// </summary>
        public static ( int? Black, int? Cyan, int? Magenta, int? Yellow ) GetTonerInkLife(Dictionary<int, string> brInfoDic)
        {
            if (brInfoDic is null)
            {
                return (null, null, null, null);
            }

            int? lifeLink;

            // MIB が定義している id 調べ方はシートで表示している有効な残量

            if ((lifeLink = GetIndexValue(brInfoDic,  129)) != null)
            {
                // The id block is chosen only by whether its first id (129, then 111) holds an
                // int; the other three values come from that same block even when missing there,
                // so 111="80" with 112 absent gives (80, null, ...).
                return (lifeLink, GetIndexValue(brInfoDic, 130), GetIndexValue(brInfoDic, 131), GetIndexValue(brInfoDic, 132));
            }
            else if ((lifeLink = GetIndexValue(brInfoDic, 111)) != null)
            {
                return (lifeLink, GetIndexValue(brInfoDic, 112), GetIndexValue(brInfoDic, 113), GetIndexValue(brInfoDic, 114));
            }
            {
                // Reached when neither 129 nor 111 holds an int; ids 161 to 164 are read without a
                // check, so all four values may be null.
                lifeLink = GetIndexValue(brInfoDic, 161);
                return (lifeLink, GetIndexValue(brInfoDic, 162), GetIndexValue(brInfoDic, 163), GetIndexValue(brInfoDic, 164));
            }
        }

        /// <summary>
        /// Logmibの状態のintをstringへ変換する
        /// 複数ログがある場合、最新のログへ
        /// </summary>
        /// <param name="logMib"></param>
        /// <returns> <IDと直近のステータス> </returns>
        public static Dictionary<int, string> ConvertStatus(List<Logmib> logMib)
        {
            // Repeated ids keep the last record in payload order; a SmartIntConverter value
            // outside 1 to 7 has no entry in StatusInt2String and throws KeyNotFoundException,
            // which the ConvLike wrappers turn into null.
            return logMib
                .FindAll(x => StatusSet.Contains(x.Id))
                .GroupBy(x => x.Id)
                .Select(g => g.Last()) // 未来ログの最新ステータス
                .ToDictionary(x => x.Id, x => StatusInt2String[x.SmartIntConverter()]);
        }

        /// <summary>
        /// Logmibのカバー率のintをstringに変換する
        /// </summary>
        /// <param name="logMib"></param>
        /// <returns> <IDとカバー率> </returns>
        public static Dictionary<int, string> ConvertCoverage(List<Logmib> logMib)
        {
            // Every id is kept. Data[0] is the whole part and Data[1] the hundredths, padded to
            // two digits, so Data {12, 5} reads as 12.05; a record with fewer than two data bytes
            // throws.
            return logMib
                .GroupBy(x => x.Id)
                .Select(g => g.Last())
                .ToDictionary(x => x.Id, x => decimal.Parse(
                        x.Data[0].ToString(System.Globalization.CultureInfo.InvariantCulture)
                        + "."
                        + x.Data[1].ToString("D2", System.Globalization.CultureInfo.InvariantCulture),
                        System.Globalization.CultureInfo.InvariantCulture
                    ).ToString("G0", System.Globalization.CultureInfo.InvariantCulture)
                );
        }

        /// <summary>
        /// Logmibのカウンターのintをstringに変換する
        /// </summary>
        /// <param name="logMib"></param>
        /// <returns> <IDとカウンター> </returns>
        public static Dictionary<int, string> ConvertCounter(List<Logmib> logMib)
        {
            // Unlike ConvertStatus, no id filtering is applied; repeated ids still keep their last
            // record.
            return logMib
                .GroupBy(x => x.Id)
                .Select(g => g.Last())
                .ToDictionary(x => x.Id, x => x.SmartIntConverter().ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// いいrint LogMibバイナリから、指定したIDの状態の解析を行い、<string, string>にする
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns>
        ///   正常変換時：id と 変換した値
        ///   nullを渡された時：空
        ///   変換失敗時：null
        /// </returns>
        public static Dictionary<int, string> ConvLikeInfoCounter(string hexString)
        {
            try
            {
                if (hexString is null)
                {
                    return new Dictionary<int, string>();
                }
                // Records are parsed with a flag byte each, unlike ConvLikeReplaceCount; the flags
                // are read but do not affect the counters.
                return ConvertCounter(ValParser(hexString, true));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// いいrint LogMibバイナリから、指定したIDの状態の解析を行い、<string, string>にする
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns>
        ///   正常変換時：id と 変換した値
        ///   nullを渡された時：空
        ///   変換失敗時：null
        /// </returns>
        public static Dictionary<int, string> ConvLikeMaintenanceInfo(string hexString)
        {
            try
            {
                if (hexString is null)
                {
                    return new Dictionary<int, string>();
                }
                return ConvertStatus(ValParser(hexString, true));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// いいrint LogMibバイナリ(16進文字列)から、指定したIDの状態の解析を行い、<string, string>にする
        /// </summary>
        /// <param name="hexString">16進文字列形式のLogMib</param>
        /// <returns>
        ///   正常変換時：id と 変換した値
        ///   nullを渡された時：空
        ///   変換失敗時：null
        /// </returns>
        public static Dictionary<int, string> ConvLikeReplaceCount(string hexString)
        {
            try
            {
                if (hexString is null)
                {
                    return new Dictionary<int, string>();
                }
                // Records have no flag byte here, so each one is id, length, then data.
                return ConvertCounter(ValParser(hexString, false));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// いいrint LogMibバイナリ(16進文字列)から、指定したIDの状態の解析を行い、<string, string>にする
        /// </summary>
        /// <param name="hexString">16進文字列形式のLogMib</param>
        /// <returns>
        ///   正常変換時：id と 変換した値
        ///   nullを渡された時：空
        ///   変換失敗時：null
        /// </returns>
        public static Dictionary<int, string> ConvLikeCoverage(string hexString)
        {
            try
            {
                if (hexString is null)
                {
                    return new Dictionary<int, string>();
                }
                return ConvertCoverage(ValParser(hexString, false));
            }
            catch
            {
                return null;
            }
        }

        // コードの例
        // 00 02 00 03 31 31 36
        // いいrint LogMibバイナリをLogmibクラスのリストへ変換する
        // hasFlag: true=状態系(1byte読み飛ばし), false=それ以外
        public static List<Logmib> ValParser(string hexString, bool hasFlag)
        {
            List<Logmib> logMib = new List<Logmib>();
            // Record layout is an id byte, a flag byte only when hasFlag is set, a length byte,
            // then that many data bytes; for example, bytes 05 02 0A 0B with hasFlag false give
            // one record with id 5 and data {0A, 0B}.
            var bytes = StringUtil.ConvBytes(hexString).ToList();

            int count = 0;
            while (count < bytes.Count)
            {
                // A single trailing byte is ignored, while other truncation, such as a length that
                // runs past the end, throws ArgumentOutOfRangeException from the list indexer.
                if (bytes.Count == count + 1)
                {
                    break;
                }

                var id = bytes[count++];
                // Flag stays 0 when hasFlag is false.
                byte flag = 0;
                if (hasFlag)
                {
                    flag = bytes[count++];
                }
                var byteAry = bytes[count++];

                List<byte> dataAry = new List<byte>();
                // A length of 0 gives an empty Data array.
                for (int i = 0; i < byteAry; ++i)
                {
                    dataAry.Add(bytes[count++]);
                }
                logMib.Add(new Logmib { Id = id, Flag = flag, Data = dataAry.ToArray() });
            }
            return logMib;

        }
    }
}
