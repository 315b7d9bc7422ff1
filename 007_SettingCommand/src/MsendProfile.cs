using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand {
    /// <summary>sendコマンドのプロパティ解析クラス</summary>
    internal class MsendProfile : McommonProfile {
        /// <summary>送信ファイルのファイルパス</summary>
        internal string FilePath { get; set; } = "";
        /// <summary>デバイスのパスワード</summary>
        internal string Password { get; set; } = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="values"></param>
        internal MsendProfile(string[] values = null) : base(values) { }
    }
}
