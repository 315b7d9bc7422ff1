/*
 * Integer and string constants for building and reading SNMP messages: ASN.1 tag masks and class
 * bits, exception and error-status numbers, PDU operation and syntax tags, and version numbers.
 * They are followed by this code's own error codes in SnmpErrors and the SNMPv3 values in
 * Snmpv3Constants. SnmpErrors keeps its failures negative, apart from the agent's ErrorStatus
 * values, which are 0 and up. The six usmStats report counters appear three ways that line up by
 * number: as OID strings whose next-to-last arc is 1 to 6, as matching Id constants, and as
 * SnmpErrors codes at -100 minus that Id, so usmStatsWrongDigests is arc 5, Id 5 and -105. The
 * AuthProtocol and EncryptProtocol selectors each run from 0, meaning none, to 5, and their Define
 * classes give the byte lengths per algorithm.
 */
using System;

namespace Umbrella.Common.Data.Snmp
{
    /// <summary>
    /// Snmpに必要な定数クラス
    /// </summary>
    public static class SnmpConstants
    {
        #region PDU type
        /// <summary>asn1 プリミティブタイプ</summary>
        public const int AsnPrimitive = 0x00;
        #endregion

        #region ASN.1 Tag values and masks
        /// <summary>タグ番号 マスク</summary>
        public const int NumMask = 0x1f;
        /// <summary>構造化ビット マスク</summary>
        public const int FbitMask = 0x20;
        /// <summary>クラスビット マスク</summary>
        public const int ClassMask = 0xc0;

        /// <summary>ユニバーサルクラス</summary>
        public const int Uniclass = 0x00;
        /// <summary>アプリケーションクラス</summary>
        public const int AppClass = 0x40;
        /// <summary>コンテキストクラス</summary>
        public const int ConClass = 0x80;
        /// <summary>プライベートクラス</summary>
        public const int Priclass = 0xC0;
        #endregion

        #region Snmp exception values
        /// <summary>見つからないオブジェクト</summary>
        public const int NoSuchObject = 128;
        /// <summary>見つからないインスタンス</summary>
        public const int NoSuchInstance = 129;
        /// <summary>MIBビューの終了</summary>
        public const int EndofMibView = 130;
        #endregion

        #region Access types
        /// <summary>読み込み専用オプション</summary>
        public const int SnmpRo = 0;
        /// <summary>読み書き可能オプション</summary>
        public const int SnmpRw = 1;
        /// <summary>書き込み専用オプション</summary>
        public const int SnmpWo = 2;
        /// <summary>利用不可</summary>
        public const int SnmpNa = 3;
        #endregion

        #region flags
        /// <summary>必須オプション</summary>
        public const int SnmpMandatory = 0;
        /// <summary>任意オプション</summary>
        public const int SnmpOptional = 1;
        /// <summary>廃止</summary>
        public const int SnmpObsolete = 2;
        #endregion

        #region Snmp constants
        /// <summary>Snmp通信に必要な通信ポート番号</summary>
        public const int SnmpPortNum = 0xa1;
        #endregion

        #region Snmp status

        /// <summary>
        /// エラーステータス
        /// </summary>
        public static class ErrorStatus
        {
            /// <summary>
            /// no error
            /// </summary>
            public const int NoError = 0;

            /// <summary>
            /// パケットのサイズが最大パケットサイズを超えています
            /// </summary>
            public const int TooBig = 1;

            /// <summary>
            /// MIBに指定されたオブジェクト名が見つかりません
            /// </summary>
            public const int NoSuchName = 2;

            /// <summary>
            /// 指定した設定値が不正です
            /// </summary>
            public const int BadValue = 3;

            /// <summary>
            /// ReadOnly(read-only)なオブジェクトに値設定しようとしました
            /// </summary>
            public const int ReadOnly = 4;

            /// <summary>
            /// SNMPエージェント内でエラーが発生しました
            /// </summary>
            public const int GenErr = 5;

            /// <summary>
            /// アクセス不可
            /// </summary>
            public const int NoAccess = 6;

            /// <summary>
            /// 型が不正
            /// </summary>
            public const int WrongType = 7;

            /// <summary>
            /// 長さが不正
            /// </summary>
            public const int WrongLength = 8;

            /// <summary>
            /// エンコードが不正
            /// </summary>
            public const int WrongEcoding = 9;

            /// <summary>
            /// 値が不正
            /// </summary>
            public const int WrongValue = 10;

            /// <summary>
            /// 作成不可
            /// </summary>
            public const int NoCreation = 11;

            /// <summary>
            /// 値の不整合
            /// </summary>
            public const int InconsistentValue = 12;

            /// <summary>
            /// リソース利用不可
            /// </summary>
            public const int ResourceUnavailable = 13;

            /// <summary>
            /// コミット失敗
            /// </summary>
            public const int CommitFailed = 14;

            /// <summary>
            /// 取り消し失敗
            /// </summary>
            public const int UndoFailed = 15;

            /// <summary>
            /// 書き込み不可
            /// </summary>
            public const int NotWritable = 17;

            /// <summary>
            /// 名前の不整合
            /// </summary>
            public const int Inconsistentname = 18;
        }
        #endregion

        #region Operation
        /// <summary>
        /// Operation
        /// </summary>
        public static class Operation
        {
            /// <summary>
            /// GET-Request
            /// </summary>
            public const int Get = 0x00;

            /// <summary>
            /// GETNEXT-Request
            /// </summary>
            public const int GetNext = 0x01;

            /// <summary>
            /// GET-Response
            /// </summary>
            public const int GetResp = 0x02;

            /// <summary>
            /// SET-Request
            /// </summary>
            public const int Set = 0x03;

            /// <summary>
            /// SET-Response
            /// </summary>
            public const int SetResp = -1;

            /// <summary>
            /// GETBULK-Request
            /// </summary>
            public const int GetBulk = 0x05;

            /// <summary>
            /// Report
            /// </summary>
            public const int Report = 0x08;
        }
        #endregion

        #region Syntax
        /// <summary>
        /// Syntax
        /// </summary>
        public static class Syntax
        {
            /// <summary>
            /// Boolean
            /// </summary>
            public const int Boolean = 1;

            /// <summary>
            /// Integer
            /// </summary>
            public const int Integer = 2;

            /// <summary>
            /// OctetString
            /// </summary>
            public const int OctetString = 0x4;

            /// <summary>
            /// NULL
            /// </summary>
            public const int NullTag = 0x5;

            /// <summary>
            /// ObjectIdentifier
            /// </summary>
            public const int ObjectIdentifier = 0x6;

            /// <summary>
            /// シーケンス 48
            /// </summary>
            public const int Sequence = 48;

            /// <summary>
            /// 64
            /// </summary>
            public const int IpAddress = 64;

            /// <summary>
            /// 65
            /// </summary>
            public const int Counter = 65;

            /// <summary>
            /// 66
            /// </summary>
            public const int Gauge = 66;

            /// <summary>
            /// 67
            /// </summary>
            public const int Timeticks = 67;

            /// <summary>
            /// 68
            /// </summary>
            public const int SnmpOpaque = 0x44;

            /// <summary>
            /// 70
            /// </summary>
            public const int Counter64 = 0x46;
        }
        #endregion

        #region Version
        /// <summary>
        /// バージョン
        /// </summary>
        public static class Version
        {
            /// <summary>
            /// Ver1
            /// </summary>
            public const int V1 = 0;

            /// <summary>
            /// Ver2
            /// </summary>
            public const int V2C = 1;

            /// <summary>
            /// Ver3
            /// </summary>
            public const int V3 = 3;
        }
        #endregion
    }

    /// <summary>
    /// SNMPエラー定数クラス
    /// </summary>
    public static class SnmpErrors
    {
        #region SNMP Error
        /// <summary>
        /// エラーはなし
        /// </summary>
        public const int NoError = 0;
        /// <summary>
        /// SNMP通信で接続エラーが発生しました
        /// </summary>
        public const int ConnectionError = -1;
        /// <summary>
        /// SNMP通信のエンコードエラーです。
        /// </summary>
        public const int EncodeError = -2;
        /// <summary>
        /// SNMP通信のデコードエラーです。
        /// </summary>
        public const int DecodeError = -3;
        /// <summary>
        /// SNMPで未サポートのタイプです。
        /// </summary>
        public const int UnSupported = -4;
        /// <summary>
        /// 文字列オーバーのエラーです。
        /// </summary>
        public const int StringSizeError = -10;

        /// <summary>
        /// 指定された設定値と、設定対象となるオブジェクトのデータタイプが不一致です。
        /// 設定値の設定に失敗しました。
        /// </summary>
        public const int TypeMismatchError = -11;

        /// <summary>
        /// SNMPメッセージなし
        /// </summary>
        public const int NoSnmpMess = -12;
        #endregion

        #region Internal Error
        /// <summary>
        /// 内部エラーです
        /// </summary>
        public const int InternalError = -99;

        /// <summary>
        /// usmStatsUnsupportedSecLevels
        /// </summary>
        public const int UsmStatsUnsupportedSecLevels = -101;

        /// <summary>
        /// usmStatsNotInTimeWindows
        /// </summary>
        public const int UsmStatsNotInTimeWindows = -102;

        /// <summary>
        /// usmStatsUnknownUserNames
        /// </summary>
        public const int UsmStatsUnknownUserNames = -103;

        /// <summary>
        /// usmStatsUnknownEngineIDs
        /// </summary>
        public const int UsmStatsUnknownEngineIDs = -104;

        /// <summary>
        /// usmStatsWrongDigests
        /// </summary>
        public const int UsmStatsWrongDigests = -105;

        /// <summary>
        /// usmStatsDecryptionErrors
        /// </summary>
        public const int UsmStatsDecryptionErrors = -106;
        #endregion
    }

    /// <summary>
    /// SNMPv3 values: message flag bits, security model numbers, fixed lengths, the usmStats report
    /// OIDs with their small Ids, and the authentication and privacy protocol selectors with their
    /// size tables.
    /// </summary>
    public static class Snmpv3Constants
    {
        /// <summary>
        /// 0xFF is 255, outside the 0 to 5 range that both the AuthProtocol and EncryptProtocol
        /// selectors use, so it cannot be taken for a valid choice of either.
        /// </summary>
        public const int SnmpInvalidProtocol = 0xFF;

        /// <summary>
        /// These are the three msgFlags bits of an SNMPv3 header, one bit each, so they combine
        /// with OR and are tested with AND. Authentication with privacy is 0x01 | 0x02 = 0x03, and
        /// adding the reportable bit gives 0x07.
        /// </summary>
        public const int SnmpV3AuthFlag = 0x01;
        public const int SnmpV3PrivFlag = 0x02;
        public const int SnmpV3ReptFlag = 0x04;
        /// <summary>
        /// SEQUENCE's ASN.1 tag number is 16. OR-ing in the constructed bit below gives 0x10 | 0x20
        /// = 0x30, which is 48, the same byte as SnmpConstants.Syntax.Sequence.
        /// </summary>
        public const int SnmpV3AsnSequence = 0x10;
        /// <summary>
        /// The constructed-form bit, equal in value to SnmpConstants.FbitMask.
        /// </summary>
        public const int SnmpV3AsnConstructor = 0x20;
        /// <summary>V3メッセージのMAXは65520</summary>
        public const int SnmpV3MsgMaxSize = 0xFFF0;
        /// <summary>
        /// These are the securityModel numbers of the SNMPv3 header, with USM at 3. They are not
        /// the message version numbers in SnmpConstants.Version, where SNMPv1 is 0 and SNMPv2c is
        /// 1, so the two sets must not be swapped.
        /// </summary>
        public const int SnmpSecmodelV1 = 1;
        public const int SnmpSecmodelV2 = 2;
        public const int SnmpSecModelUsm = 3;

        /// <summary>12</summary>
        public const int SnmpAuthParsLen = 12;

        /// <summary>
        /// Codes 1 and 2 tell the authentication key from the privacy key. They overlap in value
        /// with the msgFlags bits and the security model numbers above, so a value alone does not
        /// show which set it belongs to.
        /// </summary>
        public const int SnmpAuthKey = 1;
        public const int SnmpPrivKey = 2;
        /// <summary>
        /// The engine ID length of 12 equals SnmpAuthParsLen only by value, since the two are
        /// separate constants.
        /// </summary>
        public const int SnmpEngineidLen = 12;

        /// <summary>鍵の生成処理に利用するブロックサイズは64バイト</summary>
        public const int UsmLengthKuHashblock = 64;

        #region ユーザー登録確認時に利用するフラグ

        /// <summary>ユーザー名の確認フラグ</summary>
        public const int SnmpUuEntryUsernameFlag = 1;

        /// <summary>認証プロトコルの確認フラグ</summary>
        public const int SnmpUuEntryAuthprotFlag = 2;

        /// <summary>暗号プロトコルの確認フラグ</summary>
        public const int SnmpUuEntryPrivprotFlag = 3;
        #endregion

        #region オブジェクトID

        #region 文字列
        /// <summary>
        /// OIDs of the USM statistics counters that an agent returns in a Report PDU
        /// (Operation.Report, 0x08) when an SNMPv3 request fails its security checks. Each ends in
        /// .0 for the scalar instance, and the arc before it, 1 to 6, matches the Id constants
        /// below.
        /// </summary>
        public const string UsmStatsUnsupportedSecLevels = "1.3.6.1.6.3.15.1.1.1.0";
        /// <summary>
        /// Arc 2 is reported when the request's engine boots or time fall outside the agent's
        /// window. The report carries the agent's current values in its header, which a sender
        /// needs before it retries.
        /// </summary>
        public const string UsmStatsNotInTimeWindows = "1.3.6.1.6.3.15.1.1.2.0";
        public const string UsmStatsUnknownUserNames = "1.3.6.1.6.3.15.1.1.3.0";
        /// <summary>
        /// Arc 4 is the report an agent answers with while a sender discovers its engine ID.
        /// </summary>
        public const string UsmStatsUnknownEngineIDs = "1.3.6.1.6.3.15.1.1.4.0";
        public const string UsmStatsWrongDigests = "1.3.6.1.6.3.15.1.1.5.0";
        public const string UsmStatsDecryptionErrors = "1.3.6.1.6.3.15.1.1.6.0";
        #endregion

        #region Int
        /// <summary>
        /// Small Ids for the six usmStats OIDs above, equal to each OID's next-to-last arc; the
        /// matching SnmpErrors code is -100 minus the Id. For example, UsmStatsUnknownUserNamesId 3
        /// pairs with the OID ending in 1.3.0 and with SnmpErrors.UsmStatsUnknownUserNames, -103.
        /// </summary>
        public const int UsmStatsUnsupportedSecLevelsId = 1;
        public const int UsmStatsNotInTimeWindowsId = 2;
        public const int UsmStatsUnknownUserNamesId = 3;
        public const int UsmStatsUnknownEngineIDsId = 4;
        public const int UsmStatsWrongDigestsId = 5;
        public const int UsmStatsDecryptionErrorsId = 6;
        #endregion

        #endregion

        #region プロトコルは暗号化関連
        /// <summary>
        /// 認証プロトコル
        /// </summary>
        public static class AuthProtocol
        {
            #region Define

            /// <summary>
            /// Byte lengths for the HMAC authentication algorithms. Each KeyLen equals the full
            /// hash output (MD5 16, SHA1 20, SHA256 32, SHA384 48, SHA512 64), and each DigestLen
            /// is the truncated MAC placed in the message: 12 for MD5 and SHA1, then 24, 32 and 48
            /// for the SHA-2 family. Only the 12-byte digests match
            /// Snmpv3Constants.SnmpAuthParsLen.
            /// </summary>
            public static class Define
            {
                /// <summary>
                /// sha1処理DIGESTの長さ = 12
                /// </summary>
                public const int SnmpHmacSha1DigestLen = 12;

                /// <summary>
                /// sha1処理の鍵のサイズ
                /// </summary>
                public const int SnmpHmacSha1KeyLen = 20;

                /// <summary>
                /// md5処理DIGESTの長さ = 12
                /// </summary>
                public const int SnmpHmacMd5DigestLen = 12;

                /// <summary>
                /// md5処理の鍵のサイズ
                /// </summary>
                public const int SnmpHmacMd5KeyLen = 16;

                /// <summary>
                /// SHA256の計算で利用する結果生成の文字列長
                /// </summary>
                public const int SnmpHmacSha256DigestLen = 24;

                /// <summary>
                /// SHA256の計算で利用する鍵の文字列長
                /// </summary>
                public const int SnmpHmacSha256KeyLen = 32;

                /// <summary>
                /// SHA384の計算で利用する結果生成の文字列長
                /// </summary>
                public const int SnmpHmacSha384DigestLen = 32;

                /// <summary>
                /// SHA384の計算で利用する鍵の文字列長
                /// </summary>
                public const int SnmpHmacSha384KeyLen = 48;

                /// <summary>
                /// SHA512の計算で利用する結果生成の文字列長
                /// </summary>
                public const int SnmpHmacSha512DigestLen = 48;

                /// <summary>
                /// SHA512の計算で利用する鍵の文字列長
                /// </summary>
                public const int SnmpHmacSha512KeyLen = 64;
            }
            #endregion

            #region 暗号プロトコル
            /// <summary>
            /// なし
            /// </summary>
            public const int SnmpNoProtocol = 0;

            /// <summary>
            /// MD5
            /// </summary>
            public const int SnmpMd5Protocol = 1;

            /// <summary>
            /// SHA1
            /// </summary>
            public const int SnmpSha1Protocol = 2;

            /// <summary>
            /// sha256
            /// </summary>
            public const int SnmpSha256Protocol = 3;

            /// <summary>
            /// sha384
            /// </summary>
            public const int SnmpSha384Protocol = 4;

            /// <summary>
            /// sha512
            /// </summary>
            public const int SnmpSha512Protocol = 5;
            #endregion
        }

        /// <summary>
        /// 暗号プロトコル
        /// </summary>
        public static class EncryptProtocol
        {
            #region Define
            /// <summary>
            /// Byte lengths for the privacy algorithms. DES and AES both take an 8-byte privacy
            /// parameter (salt). DES works in 8-byte blocks with an 8-byte key and IV, and AES in
            /// 16-byte blocks with a 16-byte IV and a 16, 24 or 32-byte key for AES128, 192 and
            /// 256. 3DES uses three 8-byte keys, 24 bytes.
            /// </summary>
            public static class Define
            {
                /// <summary>プライバシーパラメータの長さ</summary>
                public const int SnmpPrivParsLen = 8;

                /// <summary>
                /// The DES privacy parameter length is 8, the same value as SnmpPrivParsLen.
                /// </summary>
                public const int SnmpDesPrivParsLen = 8;

                /// <summary>
                /// DES-CBC encrypts whole 8-byte blocks, so a scoped PDU is padded up to a multiple
                /// of 8 before encryption: 50 bytes become 56.
                /// </summary>
                public const int SnmpDesBlockLen = 8;

                /// <summary>
                /// In USM's DES scheme, the 8-byte IV is an 8-byte pre-IV XORed with the 8-byte
                /// salt, so all three lengths match.
                /// </summary>
                public const int SnmpDesIvLen = 8;

                /// <summary>
                /// In the USM DES scheme, the DES key is the first 8 bytes of the 16-byte localised
                /// privacy key, and the other 8 are the pre-IV.
                /// </summary>
                public const int SnmpDesKeyLen = 8;

                /// <summary>Snmp3DesのBlock暗号化のための鍵の長さ</summary>
                public const int SnmpTripleDesKeyLen = 24;

                /// <summary>
                /// The AES salt is 8 bytes. The 16-byte AES IV below is the agent's 4-byte engine
                /// boots, its 4-byte engine time and these 8 bytes: 4 + 4 + 8 = 16.
                /// </summary>
                public const int SnmpAesPrivparsLen = 8;

                /// <summary>Aes暗号化に利用するBlockの長さは16バイト</summary>
                public const int SnmpAesBlockLen = 16;

                /// <summary>AES128暗号化のための鍵の長さは16バイト</summary>
                public const int SnmpAes128KeyLen = 16;

                /// <summary>AES192暗号化のための鍵の長さは24バイト</summary>
                public const int SnmpAes192KeyLen = 24;

                /// <summary>AES256暗号化のための鍵の長さは32バイト</summary>
                public const int SnmpAes256KeyLen = 32;

                /// <summary>Aes暗号化に利用するIVの長さは16バイト</summary>
                public const int SnmpAesIvLen = 16;

                /// <summary>
                /// 32 bytes, equal to the longest key length listed here (AES256 32, 3DES and
                /// AES192 24, AES128 16, DES 8), so a secret of this size has room for any of them.
                /// </summary>
                public const int SnmpPrivSecretLen = 32;

                /// <summary>
                /// The privacy key buffer length is also 32, matching SnmpAes256KeyLen.
                /// </summary>
                public const int SnmpPrivKeyLen = 32;
            }
            #endregion

            #region 暗号プロトコル
            /// <summary>
            /// 暗号化なし
            /// </summary>
            public const int SnmpNoProtocol = 0;

            /// <summary>
            /// DES
            /// </summary>
            public const int SnmpDesProtocol = 1;

            /// <summary>
            /// AES128
            /// </summary>
            public const int SnmpAesProtocol = 2;

            /// <summary>
            /// AES192
            /// </summary>
            public const int SnmpAes192Protocol = 3;

            /// <summary>
            /// AES256
            /// </summary>
            public const int SnmpAes256Protocol = 4;

            /// <summary>
            /// 3DES
            /// </summary>
            public const int SnmpTripleDesProtocol = 5;
            #endregion
        }
        #endregion
    }
}
