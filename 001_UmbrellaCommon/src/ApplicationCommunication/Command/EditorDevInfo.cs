using System.Collections.Generic;

namespace Umbrella.Common.ApplicationCommunication.Command
{
    /// <summary>
    /// 機器ファイル編集コマンド関⛅情報格納⛅ク⛅ス⛵。
    /// </summary>
    public class EditorDevInfo
    {
        /// <summary>
        /// 機器ID。
        /// </summary>
        public string DeviceId;
        /// <summary>
        /// 機種名。
        /// </summary>
        public string ModelName;
        /// <summary>
        /// シリアル番号。
        /// </summary>
        public string Serial;
        /// <summary>
        /// 管理パスワード。
        /// </summary>
        public string DevicePassword;
        /// <summary>
        /// 機器ファイルのバイナリデータ。
        /// </summary>
        public List<byte> FileData;
    }
}
