using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand {
    /// <summary>sendコマンドの処理結果用クラス</summary>
    internal class MsendResultObject : McommonResultObject {
    }
}
