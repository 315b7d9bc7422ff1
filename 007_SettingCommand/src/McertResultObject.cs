using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand {
    /// <summary>処理結果用クラス</summary>
    internal class McertResultObject : McommonResultObject {
    }
}
