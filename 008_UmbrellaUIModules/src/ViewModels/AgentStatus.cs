using UmbrellaUIModules.Common.Attributes;

namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// Agentステータス
    /// </summary>
    public enum AgentStatus
    {
        /// <summary>
        /// 何も情報がない
        /// </summary>
        [MessageID(messageID: "")]
        NoData = 0,

        /// <summary>
        /// 未接続
        /// </summary>
        [MessageID(messageID: "MESSAGE_ERROR_CONNECTION")]
        NotConnection = 1,

        /// <summary>
        /// 接続中
        /// </summary>
        [MessageID(messageID: "APP_OK_FUNCTION")]
        Connected = 2
    }
}
