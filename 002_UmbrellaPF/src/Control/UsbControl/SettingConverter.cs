/*
 * Its only member is a nested enum pairing Get and Set with their reply kinds.
 */
namespace Umbrella.PF.Control.UsbControl
{
    /// <summary>
    /// Json String => 設定項目クラスリストへ変換
    /// </summary>
    public static class SettingConverter
    {
        public enum CommandType
        {
            Get,

            Set,

            ReplyGet,

            ReplySet,
        }
    }
}
