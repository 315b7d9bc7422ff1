namespace Umbrella.Common.Message
{
    /// <summary>
    /// LanguageId members take implicit values from 0 in declaration order. Inserting or reordering
    /// one changes the number of every language after it, so a value stored or mapped by number
    /// would then point to a different language.
    /// </summary>
    public static class MessageConstants
    {
        #region 系情報 ※言語定義

        /// <summary>
        /// 言語区分（英語、日本語等）
        /// </summary>
        public enum LanguageId
        {
            /// <summary>
            /// デンマーク語
            /// </summary>
            Danish,

            /// <summary>
            /// オランダ語
            /// </summary>
            Dutch,

            /// <summary>
            /// 英語
            /// </summary>
            English,

            /// <summary>
            /// フィンランド語
            /// </summary>
            Finnish,

            /// <summary>
            /// フランス語
            /// </summary>
            French,

            /// <summary>
            /// ドイツ語
            /// </summary>
            Germany,

            /// <summary>
            /// イタリア語
            /// </summary>
            Italian,

            /// <summary>
            /// 日本語
            /// </summary>
            Japanese,

            /// <summary>
            /// ノルウェー語
            /// </summary>
            Norwegian,

            /// <summary>
            /// ポーランド語
            /// </summary>
            Polish,

            /// <summary>
            /// ポルトガル語
            /// </summary>
            Portuguese,

            /// <summary>
            /// ブラジルポルトガル語
            /// </summary>
            Brazilian,

            /// <summary>
            /// ロシア語
            /// </summary>
            Russian,

            /// <summary>
            /// 簡体中国語
            /// </summary>
            ChineseSimple,

            /// <summary>
            /// スペイン語
            /// </summary>
            Spanish,

            /// <summary>
            /// スウェーデン語
            /// </summary>
            Swedish,

            // the name 002's device search uses
            EN = English
        }
        #endregion
    }
}
