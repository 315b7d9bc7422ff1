/*
 * Decides from an AppStatus string whether a drum or belt reset may be sent, and holds the PJL
 * command strings for those resets. Each command wraps a single @PJL EXECUTE line between two
 * copies of the PJL universal exit language sequence. The drum strings cover black, cyan, magenta,
 * yellow and a single-colour drum.
 */
namespace Umbrella.PF.BusinessLogic.Notification
{
    /// <summary>
    /// Drum/Belt 交換デバイス用BusinessLogicを提供します。
    /// </summary>
    public static class DrumBeltResetCommon
    {
        /// <summary>
        /// SpecAlertsQueue.IsSend() 用参照メソッドです。
        /// </summary>
        /// <param name="status">AppStatus文字列</param>
        /// <returns>true = Drumの送信が可能</returns>
        public static bool IsDrumSendStatus(string status)
        {
            // Matches whole strings exactly and is case-sensitive, so null or any other value
            // returns false; only these three statuses allow a drum reset.
            return status == "AppStatus.Ended" ||
                   status == "AppStatus.Stopped" ||
                   status == "AppStatus.StoppedThroughEnded";
        }

        /// <summary>
        /// SpecAlertsQueue.IsSend() 用参照メソッドです。
        /// </summary>
        /// <param name="status">AppStatus文字列</param>
        /// <returns>true = Beltの送信が可能</returns>
        public static bool IsBeltSendStatus(string status)
        {
            // Belt resets accept a narrower set than drums: Ended or EndedThroughNearEnded only.
            return status == "AppStatus.Ended" ||
                   status == "AppStatus.EndedThroughNearEnded";
        }

        /// <summary>Drum BK</summary>
        public static readonly string DrumBk =
            "\x1b%-12345X@PJL\r\n@PJL EXECUTE REPLACEKDRUM\r\n\x1b%-12345X";

        /// <summary>Drum C</summary>
        public static readonly string DrumC =
            "\x1b%-12345X@PJL\r\n@PJL EXECUTE REPLACECDRUM\r\n\x1b%-12345X";

        /// <summary>Drum M</summary>
        public static readonly string DrumM =
            "\x1b%-12345X@PJL\r\n@PJL EXECUTE REPLACEMDRUM\r\n\x1b%-12345X";

        /// <summary>Drum Y</summary>
        public static readonly string DrumY =
            "\x1b%-12345X@PJL\r\n@PJL EXECUTE REPLACEYDRUM\r\n\x1b%-12345X";

        /// <summary>Drum単色</summary>
        public static readonly string Drum =
            "\x1b%-12345X@PJL\r\n@PJL EXECUTE REPLACEDRUM\r\n\x1b%-12345X";

        /// <summary>Belt</summary>
        public static readonly string Belt =
            "\x1b%-12345X@PJL\r\n@PJL EXECUTE REPLACEBELT\r\n\x1b%-12345X";
    }
}
