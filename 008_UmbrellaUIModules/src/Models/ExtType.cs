namespace UmbrellaUIModules.Models
{
    /// <summary>
    /// 拡張子リスト
    /// </summary>
    public enum ExtType
    {
        /// <summary>
        /// json
        /// </summary>
        [StringValue("json")]
        Json,

        /// <summary>
        /// pjl
        /// </summary>
        [StringValue("pjl")]
        Pjl,

        /// <summary>
        /// prn
        /// </summary>
        [StringValue("prn")]
        Prn,

        /// <summary>
        /// djf
        /// </summary>
        [StringValue("djf")]
        Djf,

        /// <summary>
        /// dpk
        /// </summary>
        [StringValue("dpk")]
        Dpk,

        /// <summary>
        /// edpk
        /// </summary>
        [StringValue("edpk")]
        Edpk,

        /// <summary>
        /// csv
        /// </summary>
        [StringValue("csv")]
        Csv,

        /// <summary>
        /// zip
        /// </summary>
        [StringValue("zip")]
        Zip,


        /// <summary>
        /// txt
        /// </summary>
        [StringValue("txt")]
        Txt,

        // used by 016 (mass deployment): encrypted PJL and licence files
        [StringValue("cpjl")]
        Cpjl,

        [StringValue("lic")]
        Lic,
    }
}
