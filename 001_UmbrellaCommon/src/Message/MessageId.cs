/*
 * Message identifiers with no explicit values, so each takes its position: MAIL_MES0001 to
 * MAIL_MES0014 are 0 to 13, NTFID_MES0001 to NTFID_MES0047 are 14 to 60, and None is 61.
 * default(MessageId) is therefore MAIL_MES0001, not None.
 */
namespace Umbrella.Common.Message
{
    /// <summary>
    /// メッセージID
    /// </summary>
    public enum MessageId
    {
        #region メール

        /// <summary>
        /// The number in a name is not its value: MAIL_MES0001 is 0 and MAIL_MES0014 is 13. Adding
        /// a member anywhere above None shifts every later value.
        /// </summary>
        MAIL_MES0001,

        MAIL_MES0002,

        MAIL_MES0003,

        MAIL_MES0004,

        MAIL_MES0005,

        MAIL_MES0006,

        MAIL_MES0007,

        MAIL_MES0008,

        MAIL_MES0009,

        MAIL_MES0010,

        MAIL_MES0011,

        MAIL_MES0012,

        MAIL_MES0013,

        MAIL_MES0014,
        #endregion

        #region 通知ID

        /// <summary>
        /// NTFID_MES0001 follows MAIL_MES0014, so it is 14 and NTFID_MES0047 is 60.
        /// </summary>
        NTFID_MES0001,

        NTFID_MES0002,

        NTFID_MES0003,

        NTFID_MES0004,

        NTFID_MES0005,

        NTFID_MES0006,

        NTFID_MES0007,

        NTFID_MES0008,

        NTFID_MES0009,

        NTFID_MES0010,

        NTFID_MES0011,

        NTFID_MES0012,

        NTFID_MES0013,

        NTFID_MES0014,

        NTFID_MES0015,

        NTFID_MES0016,

        NTFID_MES0017,

        NTFID_MES0018,

        NTFID_MES0019,

        NTFID_MES0020,

        NTFID_MES0021,

        NTFID_MES0022,

        NTFID_MES0023,

        NTFID_MES0024,

        NTFID_MES0025,

        NTFID_MES0026,

        NTFID_MES0027,

        NTFID_MES0028,

        NTFID_MES0029,

        NTFID_MES0030,

        NTFID_MES0031,

        NTFID_MES0032,

        NTFID_MES0033,

        NTFID_MES0034,

        NTFID_MES0035,

        NTFID_MES0036,

        NTFID_MES0037,

        NTFID_MES0038,

        NTFID_MES0039,

        NTFID_MES0040,

        NTFID_MES0041,

        NTFID_MES0042,

        NTFID_MES0043,

        NTFID_MES0044,

        NTFID_MES0045,

        NTFID_MES0046,

        NTFID_MES0047,

        #endregion

        /// <summary>
        /// 何もないときのデフォルト
        /// </summary>
        None,
    }
}
