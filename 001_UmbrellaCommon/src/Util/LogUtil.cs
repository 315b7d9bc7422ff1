using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// Extracts the lines of the application log that fall in a time window.
    /// </summary>
    public class LogUtil
    {
        /// <summary>
        /// クラアント指定時間間のログ取得
        /// </summary>
        /// <param name="startTime">開始時刻</param>
        /// <param name="endTime">終了時刻</param>
        /// <param name="clientName">クライアント名</param>
        /// <returns>クラアント指定時間間のログ</returns>
        public static ClientApplicationLog GetSpecificTimeLog(DateTime startTime, DateTime endTime
                                                                    , string clientName)
        {
            // クラアント指定時間間のログ取得結果
            ClientApplicationLog specificTimeLog = new ClientApplicationLog
            {
                // クライアント名 設定
                ClientName = clientName,
                // 取得クライアント指定期間内と思われるログ（初期化）
                ClientLog = new List<string>()
            };

            // 情報取得成功中
            bool getLogResult = false;
            // 日時記載無しのログ（所属する日時付きログの判定待ち）
            List<string> pendingLines = new List<string>();

            // ログ情報取得
            Tuple<FileUtil.FileState, List<string>> applicationLog =
                FileUtil.FileReadThreadSafe(AppInfo.UserFolder + @"\database\ApplicationLog.txt");
            if (applicationLog.Item1 != FileUtil.FileState.Success)
            {
                // 取得できなかった場合

                // 結果返却
                return specificTimeLog;
            }
            // ログ情報を逆順に
            applicationLog.Item2.Reverse();

            // ログの一覧
            foreach (string log in applicationLog.Item2)
            {
                // Lines shorter than a timestamp belong to the dated line above them in the file;
                // they are held until that line is reached and kept only if it is in range.
                if (log.Length < 30)
                {
                    // 日時より短いログの場合
                    // 所属する日時付きログが判明するまで保留する
                    pendingLines.Add(log);
                    continue;
                }
                // 日時が記載されているかの確認
                if (DateTime.TryParse(log.Substring(0, 30), out var applicationTime))
                {
                    // 日時記載あり
                    // 取得期間内か？
                    if (startTime <= applicationTime && applicationTime <= endTime)
                    {
                        // 期間内
                        // 取得できたログに追加する
                        specificTimeLog.ClientLog.AddRange(pendingLines);
                        specificTimeLog.ClientLog.Add(log);

                        // 情報取得成功中設定
                        getLogResult = true;
                    }
                    else
                    {
                        // 期間外
                        // 情報取得成功中は無効にする
                        getLogResult = false;
                    }
                    pendingLines.Clear();
                    // Lines are oldest first in the file, so once a timestamp is at or before the
                    // start nothing older can match; the list is reversed back to file order
                    // before returning.
                    if (applicationTime <= startTime)
                    {
                        // 指定開始日時がログの日時に到達したとき

                        // クラアント指定時間間のログ取得
                        specificTimeLog.ClientLog.Reverse();

                        // 結果返却
                        return specificTimeLog;
                    }
                }
                else
                {
                    // 日時記載無し
                    // 所属する日時付きログが判明するまで保留する
                    {
                        pendingLines.Add(log);
                    }
                }
            }
            // クラアント指定時間間のログ取得
            specificTimeLog.ClientLog.Reverse();

            // 結果返却
            return specificTimeLog;
        }


        /// <summary>
        /// ログ一行がERRORログかどうかを判定します
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static bool CheckErrorLog(string log)
        {
            if(string.IsNullOrEmpty(log)) { return false; }
            string[] logs = log.Split('\t');
            // An error line must have exactly five tab-separated fields with "ERROR" as the third.
            if (logs.Length != 5) { return false; }
            if (logs[2] != "ERROR") { return false; }
            return true;
        }
    }
}
