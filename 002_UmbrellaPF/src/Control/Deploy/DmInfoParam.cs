/*
 * Builds and parses the hex-string form of DM get/set messages. A message is a command byte, then
 * an error byte for replies only, then an OID flag byte, a node count and 16-bit nodes, and for
 * sets a typed value block of type byte, length byte and data. ToAsciiHex turns the instance's
 * Command, Oid, TypeName and Value into that string, and FromAsciiHex reads a string back into a
 * new instance, taking the value type from a table keyed by OID. Both directions go through
 * GetTypeConverter, which picks one nested TypeConverter per type name, so each converter's
 * ConvertForward and ConvertBackward must stay mirror images. The parsing helpers recompute
 * offsets from the command byte on every call, because a reply's extra error byte shifts every
 * later field by two hex characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;


namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// SettingConverter.csの内容をコピー。PJLでも使えるように修正を加えたもの
    /// DMのバイナリ操作が非常に複雑で、主要な部分はDMinfo内部に作成して、DMInfoから透過的に呼び出せるように整備した。
    /// </summary>
    public class DmInfoParam
    {
        /// <summary>
        /// エラータイプ
        /// </summary>
        public enum ErrorType : int
        {
            /// <summary>
            /// エラーなし
            /// </summary>
            None = 0,
            /// <summary>
            /// 未知のコマンド要求があった
            /// </summary>
            UnknownCommand = 1,
            /// <summary>
            /// 予定のバッファサイズを格納できない
            /// </summary>
            BufferOverflow = 2,
            /// <summary>
            /// 指示は認められるが、機器は実行できない
            /// </summary>
            ExecutionError = 3,
            /// <summary>
            /// OIDが不正である（getで0もあり得る）
            /// </summary>
            UnknownOid = 4,
            /// <summary>
            /// コマンドは認められるが、機器側が対応していない
            /// </summary>
            UnsupportedOperation = 5,
            /// <summary>
            /// set時の値がおかしい
            /// </summary>
            InvalidValue = 6,
            /// <summary>
            /// 構文エラー
            /// </summary>
            InvalidSyntax = 7
        }

        /// <summary>
        /// 取り得るエラー状態を保持する
        /// </summary>
        public static readonly Dictionary<byte, ErrorType> ErrorDic = new Dictionary<byte, ErrorType>()
            {{0, ErrorType.None},{128, ErrorType.UnknownCommand},{129, ErrorType.BufferOverflow},{130, ErrorType.ExecutionError},{131, ErrorType.UnknownOid},{132, ErrorType.UnsupportedOperation},{133, ErrorType.InvalidValue},{136, ErrorType.InvalidSyntax}};

        /// <summary>
        /// コマンド内容-get
        /// </summary>
        public static readonly byte COMMAND_GET = 0x00;
        /// <summary>
        /// コマンド内容-set
        /// </summary>
        public static readonly byte COMMAND_SET = 0x04;

        /// <summary>
        /// 型情報: 整数
        /// </summary>
        private static readonly byte PML_TYPE_SIGNED_INTEGER = 0x08;
        /// <summary>
        /// 型情報: 文字列
        /// </summary>
        private static readonly byte PML_TYPE_STRING = 0x10;
        /// <summary>
        /// 型情報: バイナリ
        /// </summary>
        private static readonly byte PML_TYPE_BINARY = 0x14;

        /// <summary>
        /// 型文字列を処理部の識別子へ変換する辞書
        /// </summary>
        public static readonly Dictionary<string, byte> TypeDic = new Dictionary<string, byte>()
            { {PjlConversionTableItem.TYPE_BINARY, PML_TYPE_BINARY},
            {PjlConversionTableItem.TYPE_INTEGER,PML_TYPE_SIGNED_INTEGER},
            {PjlConversionTableItem.TYPE_STRING, PML_TYPE_STRING},
            {PjlConversionTableItem.TYPE_CHARSTRING, PML_TYPE_BINARY},
            {PjlConversionTableItem.TYPE_BINARYDATETIME, PML_TYPE_BINARY},
            {PjlConversionTableItem.TYPE_BINARYTIME, PML_TYPE_BINARY},
            {PjlConversionTableItem.TYPE_BINARYHEX, PML_TYPE_BINARY},
                {PjlConversionTableItem.TYPE_BOOL, PML_TYPE_BINARY},
                {PjlConversionTableItem.TYPE_BOOLCUSTOM1, PML_TYPE_BINARY},
                {PjlConversionTableItem.TYPE_BOOLCUSTOM2, PML_TYPE_BINARY}};

        /// <summary>
        /// レスポンス内容-response to get
        /// </summary>
        public static readonly byte REPLY_GET = 0x80;
        /// <summary>
        /// オレスポンス内容-response to set
        /// </summary>
        public static readonly byte REPLY_SET = 0x84;

        /// <summary>
        /// ベンダーMIB
        /// </summary>
        public static readonly byte OIDFLAG_BROTHER_MIB = 0x00;
        /// <summary>
        /// TCP/IP MIB
        /// </summary>
        public static readonly byte OIDFLAG_STANDARD_MIB = 0x01;
        /// <summary>
        /// XCD MIB
        /// </summary>
        public static readonly byte OIDFLAG_XCD_MIB = 0x02;
        /// <summary>
        /// HP MIB
        /// </summary>
        public static readonly byte OIDFLAG_HP_MIB = 0x03;

        /// <summary>
        /// プロバイダー部をベンダーMIBとして解釈して名前情報に合体させる
        /// </summary>
        public static readonly string OID_BROTHER_MIB = "1.3.6.1.4.1.2435.";
        /// <summary>
        /// プロバイダー部をTCP/IP MIBとして解釈して名前情報に合体させる
        /// </summary>
        public static readonly string OID_STANDARD_MIB = "1.3.6.1.2.1.";
        /// <summary>
        /// プロバイダー部をXCD MIBとして合体させる
        /// </summary>
        public static readonly string OID_XCD_MIB = "1.3.6.1.4.1.1240.";
        /// <summary>
        /// プロバイダー部をHP MIBとして合体させる
        /// </summary>
        public static readonly string OID_HP_MIB = "1.3.6.1.4.1.11.";

        /// <summary>
        /// 値
        /// </summary>
        public object Value;

        /// <summary>
        /// コマンド種別
        /// </summary>
        public SettingConverter.CommandType Command { get; set; }

        /// <summary>
        /// エラー状態
        /// </summary>
        public ErrorType Error { get; set; }

        /// <summary>
        /// OID
        /// </summary>
        public string Oid { get; set; }

        /// <summary>
        /// DDAレベルの型名
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// DMのASCII hex表現に変換する
        /// </summary>
        /// <returns>ASCII hex</returns>
        public string ToAsciiHex()
        {
            // A set message must carry a value block, so failing here stops a string that would
            // end right after the OID. A get needs no Value, because its value block is never
            // written.
            if (Command == SettingConverter.CommandType.Set && Value == null)
            {
                throw new Exception("Set request with no parameter!");
            }

            // Order matters: the command byte comes first, then the OID block, then the value
            // block for sets only, matching the offsets FromAsciiHex reads. For example, a get
            // whose Oid is the OID_STANDARD_MIB prefix followed by 25.3 yields 00 + 01 + 02 + 0019
            // + 0003.
            var sb = new StringBuilder().Append(GenerateCommandString()).Append(GenerateOidString());
            if (Command == SettingConverter.CommandType.Set)
            {
                sb.Append(GenerateValueString());
            }
            return sb.ToString();
        }

        internal string GenerateCommandString()
        {
            // Any Command other than Set, including ReplyGet and ReplySet, is written as the get
            // byte, so this method only produces request command bytes.
            if (Command == SettingConverter.CommandType.Set)
            {
                return COMMAND_SET.ToString("X2", CultureInfo.InvariantCulture);
            }
            return COMMAND_GET.ToString("X2", CultureInfo.InvariantCulture);
        }

        internal string GenerateOidString()
        {
            var sb = new StringBuilder();
            string flag;
            string body;
            // Prefixes are tried in a fixed order with ordinal comparison. The first match gives
            // the flag byte, and the rest of the OID becomes the body. An OID under none of the
            // four prefixes cannot be encoded and throws.
            if (Oid.StartsWith(OID_BROTHER_MIB, StringComparison.Ordinal))
            {
                flag = OIDFLAG_BROTHER_MIB.ToString("X2", CultureInfo.InvariantCulture);
                // Replace strips the prefix text and leaves the trailing nodes, for example 25.3.
                body = Oid.Replace(OID_BROTHER_MIB, string.Empty);
            }
            else if (Oid.StartsWith(OID_STANDARD_MIB, StringComparison.Ordinal))
            {
                flag = OIDFLAG_STANDARD_MIB.ToString("X2", CultureInfo.InvariantCulture);
                body = Oid.Replace(OID_STANDARD_MIB, string.Empty);
            }
            else if (Oid.StartsWith(OID_XCD_MIB, StringComparison.Ordinal))
            {
                flag = OIDFLAG_XCD_MIB.ToString("X2", CultureInfo.InvariantCulture);
                body = Oid.Replace(OID_XCD_MIB, string.Empty);
            }
            else if (Oid.StartsWith(OID_HP_MIB, StringComparison.Ordinal))
            {
                flag = OIDFLAG_HP_MIB.ToString("X2", CultureInfo.InvariantCulture);
                body = Oid.Replace(OID_HP_MIB, string.Empty);
            }
            else
            {
                throw new Exception("Invalid OID was specified.");
            }

            // The node count is written as one byte in two hex digits and each node as four hex
            // digits, the widths GetOidLength and GetOid read back. For body 25.3 the count is 02
            // and the nodes are 0019 and 0003. A non-numeric node makes int.Parse throw.
            string[] nodes = body.Split('.');
            string count = nodes.Length.ToString("X2", CultureInfo.InvariantCulture);
            string hexNodes = string.Join(string.Empty, nodes.Select(node => int.Parse(node, CultureInfo.InvariantCulture).ToString("X4", CultureInfo.InvariantCulture)).ToArray());
            sb.Append(flag).Append(count).Append(hexNodes);
            return sb.ToString();
        }

        internal string GenerateValueString()
        {
            // The layout of the value block (type byte, length byte, data) comes entirely from the
            // converter chosen by TypeName, so TypeName must be set before a set request is
            // encoded.
            return GetTypeConverter(TypeName).ConvertForward(Value);
        }

        internal static string ByteArrayToHex(byte[] bytearray)
        {
            string hex = null;
            try
            {
                // BitConverter renders bytes as dash-separated pairs such as 41-42; removing the
                // dashes gives the packed form 4142 used throughout the message. On any exception
                // the error is written to the console and null is returned instead of a string.
                hex = BitConverter.ToString(bytearray).Replace("-", string.Empty);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error occurred.");
                Console.WriteLine(ex.StackTrace);
            }
            return hex;
        }

        internal static string CreateValueLength(string hexValue)
        {
            // The length field counts bytes, not characters, at two hex characters per byte, so
            // 4142 gives 02.
            return (hexValue.Length / 2).ToString("X2", CultureInfo.InvariantCulture);
        }

        internal static Dictionary<string, string> ConvertToDmInfoTypeDic(List<PjlConversionTableItem> pjlTable)
        {
            var dic = new Dictionary<string, string>();
            // Target, and TargetNonRtc when present, are both keyed to the item's Type, so an OID
            // can be found under either name. A later item with the same key overwrites an earlier
            // one.
            foreach (PjlConversionTableItem item in pjlTable)
            {
                dic[item.Target] = item.Type;
                if (item.TargetNonRtc != null)
                {
                    dic[item.TargetNonRtc] = item.Type;
                }
            }
            return dic;
        }

        /// <summary>
        /// DMのASCII hex表現から生成する
        /// </summary>
        public static DmInfoParam FromAsciiHex(string asciihex, List<PjlConversionTableItem> pjlTable)
        {
            // The list form only builds the OID-to-type dictionary and then defers to the
            // dictionary overload.
            return FromAsciiHex(asciihex, ConvertToDmInfoTypeDic(pjlTable));
        }

        /// <summary>
        /// DMのASCII hex表現から生成する
        /// </summary>
        public static DmInfoParam FromAsciiHex(string asciihex, Dictionary<string, string> dmInfoDic)
        {
            // Fewer than four hex characters cannot hold even the command byte and the byte after
            // it, so no instance is built.
            if (asciihex.Length < 4)
            {
                return null;
            }

            var param = new DmInfoParam();
            try
            {
                // Any parse failure below ends in the catch and yields null rather than a partly
                // filled instance. Such failures include an unknown command byte, an error byte
                // missing from ErrorDic, a malformed hex pair or an unknown type name.
                param.Command = GetCommand(asciihex);
                // Only replies carry the error byte after the command; requests get None.
                param.Error = IsReplyCommand(asciihex) ? GetErrorType(asciihex) : ErrorType.None;
                param.Oid = GetOid(asciihex);
                // GetOid returns null for strings under eight characters. In that case TypeName
                // and Value stay unset, and the instance holds only Command and Error.
                if (param.Oid != null)
                {
                    // The type name decides how the value bytes are decoded. When the OID is
                    // neither in the table nor one of the two function-lock OIDs, TypeName stays
                    // null and GetValue throws, so the whole call returns null.
                    if (dmInfoDic.ContainsKey(param.Oid))
                    {
                        param.TypeName = dmInfoDic[param.Oid];
                    }
                    else if (SettingPjlConvertHelper.OID_SFL_FUNCLOCK_INIT.Equals(param.Oid, StringComparison.Ordinal)
                        || SettingPjlConvertHelper.OID_SFL_FUNCLOCK_SETTING.Equals(param.Oid, StringComparison.Ordinal))
                    {
                        // The two function-lock OIDs map to the PJL type, whose converter returns
                        // an empty string, so their value bytes are not decoded here.
                        param.TypeName = PjlConversionTableItem.TYPE_PJL;
                    }
                    param.Value = GetValue(asciihex, param.TypeName);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return param;
        }

        internal static bool IsReplyCommand(string asciihex)
        {
            // Replies are recognised from the first byte alone. The result drives the
            // two-character shift applied by GetOid, GetOidLength and GetValuePartIndex.
            SettingConverter.CommandType command = GetCommand(asciihex);
            return command == SettingConverter.CommandType.ReplyGet || command == SettingConverter.CommandType.ReplySet;
        }

        internal static SettingConverter.CommandType GetCommand(string asciihex)
        {
            // The first two hex characters are the command byte. Only the four listed values are
            // accepted; for example 84 gives ReplySet, and anything else throws.
            byte command = Convert.ToByte(asciihex.Substring(0, 2), 16);
            if (command == REPLY_GET)
            {
                return SettingConverter.CommandType.ReplyGet;
            }
            if (command == REPLY_SET)
            {
                return SettingConverter.CommandType.ReplySet;
            }
            if (command == COMMAND_GET)
            {
                return SettingConverter.CommandType.Get;
            }
            if (command == COMMAND_SET)
            {
                return SettingConverter.CommandType.Set;
            }
            throw new Exception("PML command parse error!");
        }

        internal static ErrorType GetErrorType(string asciihex)
        {
            // In replies the error byte follows the command. A byte value absent from ErrorDic,
            // such as 134, makes the dictionary lookup throw KeyNotFoundException.
            byte error = Convert.ToByte(asciihex.Substring(2, 2), 16);
            return ErrorDic[error];
        }

        internal static string GetOid(string asciihex)
        {
            // Input under eight characters is treated as carrying no OID.
            if (asciihex.Length < 8)
            {
                return null;
            }

            // The flag sits right after the command at offset 2, or after the error byte at offset
            // 4 in a reply.
            int flagIndex = 2;
            if (IsReplyCommand(asciihex))
            {
                flagIndex += 2;
            }
            byte flag = Convert.ToByte(asciihex.Substring(flagIndex, 2), 16);

            var sb = new StringBuilder();
            // The flag selects which prefix text begins the rebuilt OID. A flag outside the four
            // known values adds no prefix, so only the nodes are returned.
            if (flag == OIDFLAG_BROTHER_MIB)
            {
                sb.Append(OID_BROTHER_MIB);
            }
            else if (flag == OIDFLAG_STANDARD_MIB)
            {
                sb.Append(OID_STANDARD_MIB);
            }
            else if (flag == OIDFLAG_XCD_MIB)
            {
                sb.Append(OID_XCD_MIB);
            }
            else if (flag == OIDFLAG_HP_MIB)
            {
                sb.Append(OID_HP_MIB);
            }

            // Nodes start after command, flag and count, at six characters or eight for a reply,
            // and are read as fixed four-digit fields. For example, count 02 followed by 00190003
            // appends 25.3 after the prefix, whose trailing dot already separates it from the
            // first node.
            int length = GetOidLength(asciihex);
            int index = 6;
            if (IsReplyCommand(asciihex))
            {
                index += 2;
            }
            for (int i = 0; i < length; i++)
            {
                int node = Convert.ToInt32(asciihex.Substring(index + 4 * i, 4), 16);
                sb.Append(node);
                if (i < length - 1)
                {
                    sb.Append(".");
                }
            }
            return sb.ToString();
        }

        internal static int GetOidLength(string asciihex)
        {
            // The count byte follows the command and flag bytes, at offset 4, or 6 in a reply.
            int index = 4;
            if (IsReplyCommand(asciihex))
            {
                index += 2;
            }
            return Convert.ToByte(asciihex.Substring(index, 2), 16);
        }

        internal static int GetValuePartIndex(string asciihex)
        {
            // The value block starts right after the last node. For a request with two nodes that
            // is 6 + 4*2 = 14.
            int index = 6;
            if (IsReplyCommand(asciihex))
            {
                index += 2;
            }
            return index + 4 * GetOidLength(asciihex);
        }

        internal static int GetValueLength(string asciihex)
        {
            // The value part begins with the type byte, so the length byte sits two characters
            // further on.
            int index = GetValuePartIndex(asciihex);
            return Convert.ToByte(asciihex.Substring(index + 2, 2), 16);
        }

        internal static object GetValue(string asciihex, string typeName)
        {
            // Skipping four characters passes over the type and length bytes. The rest of the
            // string, to its end, goes to the converter as data, so the length byte is not used to
            // cut the data.
            int index = GetValuePartIndex(asciihex) + 4;
            string valuePart = asciihex.Substring(index);
            return GetTypeConverter(typeName).ConvertBackward(valuePart);
        }

        internal static byte[] ConvertToBinaryDateTime(DateTime dateTime)
        {
            // Eight bytes are produced: the year split into high and low bytes (Year / 256, Year %
            // 256), then month, day, hour, minute and second, and a trailing zero that
            // ConvertFromBinaryDateTime reads as milliseconds.
            return new List<byte>()
            {
                (byte)(dateTime.Year / 256),
                (byte)(dateTime.Year % 256),
                (byte)dateTime.Month,
                (byte)dateTime.Day,
                (byte)dateTime.Hour,
                (byte)dateTime.Minute,
                (byte)dateTime.Second,
                0
            }.ToArray();
        }

        internal static DateTime ConvertFromBinaryDateTime(string binDateTimeStr)
        {
            var bytes = new List<byte>();
            // The loop stops before a lone final character, so an odd-length input drops it. At
            // least eight bytes are needed, or the indexing below throws.
            for (int i = 0; i < binDateTimeStr.Length - 1; i += 2)
            {
                bytes.Add(Convert.ToByte(binDateTimeStr.Substring(i, 2), 16));
            }
            // The year is rebuilt from its high and low bytes; for example, 07 and D0 give 7*256 +
            // 208. The eighth byte is passed as milliseconds, and any out-of-range part makes the
            // DateTime constructor throw.
            int year = bytes[0] * 256 + bytes[1];
            return new DateTime(year, bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
        }

        /// <summary>
        /// 各変換器インスタンスが実装すべきインターフェースを定義する
        /// </summary>
        internal interface TypeConverter
        {
            /// <summary>
            /// DDAの値表現からDMのASCII hex表現に変換する
            /// </summary>
            /// <param name="value">DDAの値</param>
            /// <returns>DMのASCII hex</returns>
            string ConvertForward(object value);
            /// <summary>
            /// DMのASCII hex表現から、DDAの値表現に逆変換する
            /// </summary>
            /// <param name="input">DMのASCII hex</param>
            /// <returns>DDAの値表現を返す</returns>
            object ConvertBackward(string input);
        }

        /// <summary>
        /// Encodes an integer under the signed-integer type byte 08 as a minimal, even-length hex
        /// form. Decoding hands the bytes to SettingUtils.ByteArrayToInteger.
        /// </summary>
        internal class IntegerTypeConverter : TypeConverter
        {
            public string ConvertForward(object input)
            {
                var sb = new StringBuilder();

                //型情報決定
                string _type = TypeDic[PjlConversionTableItem.TYPE_INTEGER].ToString("X2", CultureInfo.InvariantCulture);
                //入力intをHex文字列に変換
                int intValue = Convert.ToInt32(input, CultureInfo.InvariantCulture);
                // X formatting prints the two's-complement bits without a minus sign, so 300 gives
                // 12C and -1 gives FFFFFFFF.
                string hexType = intValue.ToString("X", CultureInfo.InvariantCulture); //unsign intのHex変換

                //Hexが偶数になる様に、左に埋め合わせ
                string value;
                // An odd digit count is padded to whole bytes, so 12C becomes 012C and the block
                // for 300 is 08, 02, 012C, that is 0802012C.
                if (hexType.Length % 2 == 1)
                {
                    value = "0" + hexType;
                }
                else
                {
                    value = hexType;
                }

                //文字列の長さをhex変換
                string length = CreateValueLength(value);
                sb.Append(_type).Append(length).Append(value);

                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                //注意：符号付きのsterで渡されているけれど、上位は切り捨てる．
                var list = new List<byte>();
                // Each two-character pair becomes one byte, kept in message order, before
                // conversion.
                for (int i = 0; i < input.Length; i += 2)
                {
                    byte b = Convert.ToByte(input.Substring(i, 2), 16);
                    list.Add(b);
                }

                return SettingUtils.ByteArrayToInteger(list.ToArray());
            }
        }

        /// <summary>
        /// Carries text as UTF-8 bytes under the TYPE_CHARSTRING type byte from TypeDic, which is
        /// the binary type 14.
        /// </summary>
        internal class CharStringTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                string type = TypeDic[PjlConversionTableItem.TYPE_CHARSTRING].ToString("X2", CultureInfo.InvariantCulture);
                string valueString = value.ToString();
                // For example, AB gives bytes 41 42, length 02 and the block 14024142. A null
                // value throws on ToString.
                string hexValue = ByteArrayToHex(System.Text.Encoding.UTF8.GetBytes(valueString));
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);
                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                var bytes = new List<byte>();
                for (int i = 0; i < input.Length; i += 2)
                {
                    // The bytes are collected and decoded together as UTF-8, as ConvertForward encodes them.
                    bytes.Add(Convert.ToByte(input.Substring(i, 2), 16));
                }
                return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
            }


        }

        /// <summary>
        /// Writes like CharStringTypeConverter, but reads the data back as one character per byte
        /// and parses it as an int, so 3132 decodes to 12.
        /// </summary>
        internal class IntStringTypeConverter : TypeConverter
        {
            /// <summary>
            /// Stringは符号付なので、STRING（０１４２）的に送りつつ、中身は符号付として送る
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                // TypeDic has no entry for TYPE_INTSTRING, so the CHARSTRING type byte is used.
                // The value's decimal text, such as 12, goes out as 3132.
                string type = TypeDic[PjlConversionTableItem.TYPE_CHARSTRING].ToString("X2", CultureInfo.InvariantCulture);
                string valueString = value.ToString();
                string hexValue = ByteArrayToHex(System.Text.Encoding.UTF8.GetBytes(valueString));
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);
                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < input.Length; i += 2)
                {
                    // Each byte is cast straight to a char, one character per byte, which covers
                    // the digits and sign of a number.
                    string asciiChar = ((char)(Convert.ToByte(input.Substring(i, 2), 16))).ToString(CultureInfo.InvariantCulture);
                    sb.Append(asciiChar);
                }
                int value;
                // Non-numeric text throws FormatException, which FromAsciiHex turns into a null
                // result.
                if (int.TryParse(sb.ToString(), out value))
                {
                    return value;
                }
                else
                {
                    throw new System.FormatException();
                }
            }
        }

        /// <summary>
        /// Passes raw byte arrays through as hex under the binary type byte; decoding returns a new
        /// byte array built from the pairs.
        /// </summary>
        internal class BinaryHexTypeConverter : TypeConverter
        {

            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                string type = TypeDic[PjlConversionTableItem.TYPE_BINARYHEX].ToString("X2", CultureInfo.InvariantCulture);
                // The value is expected to be a byte array; for example {0x01, 0xFF} gives 01FF
                // and the block 140201FF.
                string hexValue = ByteArrayToHex(value as byte[]);
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);
                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                var list = new List<byte>();
                for (int i = 0; i < input.Length; i += 2)
                {
                    byte b = Convert.ToByte(input.Substring(i, 2), 16);
                    list.Add(b);
                }

                return list.ToArray();
            }


        }

        /// <summary>
        /// Encodes a DateTime in the eight-byte layout of ConvertToBinaryDateTime, so the length
        /// byte is always 08. A value that is not a DateTime fails the cast.
        /// </summary>
        internal class BinaryDateTimeTypeConverter : TypeConverter
        {


            public string ConvertForward(object value)
            {
                string type = TypeDic[PjlConversionTableItem.TYPE_BINARYDATETIME].ToString("X2", CultureInfo.InvariantCulture);
                var sb = new StringBuilder();
                string hexValue = ByteArrayToHex(ConvertToBinaryDateTime((DateTime)value));
                string length = CreateValueLength(hexValue);
                return sb.Append(type).Append(length).Append(hexValue).ToString();
            }

            public object ConvertBackward(string input)
            {
                return ConvertFromBinaryDateTime(input);
            }
        }

        /// <summary>
        /// Sends an hour:minute string as two bytes, the hour first and then the minute.
        /// </summary>
        internal class BinaryTimeTypeConverter : TypeConverter
        {

            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                string type = TypeDic[PjlConversionTableItem.TYPE_BINARYTIME].ToString("X2", CultureInfo.InvariantCulture);
                //３：１５という入力を３１５とか日本時間で処理してはいけない
                string[] timeString = ((string)value).Split(':');
                // For example, 3:15 splits into 3 and 15, giving 030F and the block 1402030F. A
                // part that is above 255 or not numeric makes byte.Parse throw.
                string hexValue = ByteArrayToHex(new byte[] { byte.Parse(timeString[0], CultureInfo.InvariantCulture), byte.Parse(timeString[1], CultureInfo.InvariantCulture) });
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);

                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                var sb = new StringBuilder();
                // Reading back pads each part to two digits, so 030F becomes 03:15 rather than
                // 3:15.
                int hour = Convert.ToInt32(input.Substring(0, 2), 16);
                int min = Convert.ToInt32(input.Substring(2, 2), 16);
                sb.Append(hour.ToString("D2", CultureInfo.InvariantCulture)).Append(":").Append(min.ToString("D2", CultureInfo.InvariantCulture));
                return sb.ToString();
            }

        }

        /// <summary>
        /// Sends true and false as the ASCII characters 1 and 0, one byte each.
        /// </summary>
        internal class BoolTypeConverter : TypeConverter
        {

            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                string type = TypeDic[PjlConversionTableItem.TYPE_BOOL].ToString("X2", CultureInfo.InvariantCulture);
                // true gives 31 and the block 140131; false gives 30.
                string hexValue = ByteArrayToHex((bool)value ? new byte[] { (byte)'1' } : new byte[] { (byte)'0' });
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);

                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                // The whole data part is read as one number, so it must be a single byte. 31 is
                // 49, the code of '1'; any value other than '1' or '0' throws ArgumentException.
                int value = Convert.ToInt32(input, 16);
                if (value == (byte)'1')
                    return true;
                else if (value == (byte)'0')
                    return false;
                else
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Same shape as BoolTypeConverter, but uses the ASCII characters 2 for true and 1 for
        /// false.
        /// </summary>
        internal class BoolCustom1TypeConverter : TypeConverter
        {

            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                string type = TypeDic[PjlConversionTableItem.TYPE_BOOLCUSTOM1].ToString("X2", CultureInfo.InvariantCulture);
                string hexValue = ByteArrayToHex((bool)value ? new byte[] { (byte)'2' } : new byte[] { (byte)'1' });
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);

                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                // The single data byte 32 decodes to true and 31 to false; anything else throws.
                int value = Convert.ToInt32(input, 16);
                if (value == (byte)'2')
                    return true;
                else if (value == (byte)'1')
                    return false;
                else
                    throw new ArgumentException();
            }
        }


        /// <summary>
        /// The mapping is inverted compared with the other boolean converters: true is the text 0
        /// and false is the text 100.
        /// </summary>
        internal class BoolCustom2TypeConverter : TypeConverter
        {
            /// <summary>
            /// boolから生ASCII序列に変換する
            /// </summary>
            /// <param name="value">bool型値</param>
            /// <returns>ASCII String</returns>
            public string ConvertForward(object value)
            {
                var sb = new StringBuilder();
                string type = TypeDic[PjlConversionTableItem.TYPE_BOOLCUSTOM2].ToString("X2", CultureInfo.InvariantCulture);
                // true gives 30 with length 01, and false gives 313030 with length 03, so the
                // block length depends on the value.
                string hexValue = ByteArrayToHex((bool)value ? new byte[] { (byte)'0' } : new byte[] { (byte)'1', (byte)'0', (byte)'0' });
                string length = CreateValueLength(hexValue);
                sb.Append(type).Append(length).Append(hexValue);

                return sb.ToString();
            }

            /// <summary>
            /// 0または100の形態でHex表現されたstringを、生のbool値に変換する
            /// </summary>
            /// <param name="input"></param>
            /// <returns></returns>
            public object ConvertBackward(string input)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < input.Length; i += 2)
                {
                    string asciiChar = ((char)(Convert.ToByte(input.Substring(i, 2), 16))).ToString(CultureInfo.InvariantCulture);
                    sb.Append(asciiChar);
                }
                int value;
                // The ASCII digits are parsed as a number, so a zero-valued form such as 000 also
                // reads as true. Other numbers throw ArgumentException, and non-numeric text
                // throws FormatException.
                if (int.TryParse(sb.ToString(), out value))
                {
                    if (value == 100)
                    {
                        return false;
                    }
                    else if (value == 0)
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else
                {
                    throw new FormatException();
                }
            }
        }

        /// <summary>
        /// Used for the PJL type. Both directions return an empty string, so nothing is written
        /// into a value block or read from one.
        /// </summary>
        internal class NopeTypeConverter : TypeConverter
        {
            public object ConvertBackward(string input)
            {
                return string.Empty;
            }

            public string ConvertForward(object value)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 各DDAレベルの型から，各変換器へ処理を渡す
        /// </summary>
        /// <param name="typeName">DDAレベルの型</param>
        /// <returns>処理できる変換器インスタンス</returns>
        internal static TypeConverter GetTypeConverter(string typeName)
        {
            // Type names are matched exactly with ordinal comparison, and each call returns a
            // fresh converter. A null typeName throws at the first Equals, and an unlisted name
            // throws NotSupportedException carrying the name.
            if (typeName.Equals(PjlConversionTableItem.TYPE_INTEGER, StringComparison.Ordinal))
            {
                return new IntegerTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_CHARSTRING, StringComparison.Ordinal))
            {
                return new CharStringTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_INTSTRING, StringComparison.Ordinal))
            {
                return new IntStringTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_BINARYHEX, StringComparison.Ordinal))
            {
                return new BinaryHexTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_BINARYDATETIME, StringComparison.Ordinal))
            {
                return new BinaryDateTimeTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_BINARYTIME, StringComparison.Ordinal))
            {
                return new BinaryTimeTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_BOOL, StringComparison.Ordinal))
            {
                return new BoolTypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_BOOLCUSTOM1, StringComparison.Ordinal))
            {
                return new BoolCustom1TypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_BOOLCUSTOM2, StringComparison.Ordinal))
            {
                return new BoolCustom2TypeConverter();
            }
            else if (typeName.Equals(PjlConversionTableItem.TYPE_PJL, StringComparison.Ordinal))
            {
                return new NopeTypeConverter();
            }
            else
            {
                throw new NotSupportedException(typeName);
            }
        }
    }
}
