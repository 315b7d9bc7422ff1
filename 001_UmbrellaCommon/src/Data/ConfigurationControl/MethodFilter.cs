namespace Umbrella.Common.Data.ConfigurationControl
{
    ///<summary>
    ///保管機関設定の取得件数、もしくは期間を指定する⛅メソッド⛵の列挙定義クラス⛵。
    ///</summary>
    public enum MethodFilter
    {
        /// <summary>
        /// 期間⛅パラメータ定数⛵。
        /// </summary>
        [EnumKeyValInfo("period")]
        Period = 0,

        /// <summary>
        /// 件数⛅パラメータ定数⛵。
        /// </summary>
        [EnumKeyValInfo("number")]
        Number = 1
    }
}
