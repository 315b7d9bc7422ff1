namespace Umbrella.Common.Data.Device
{
    /// <summary>
    /// Device maker. 
    /// The index will be used for management.
    /// </summary>
    public enum DeviceMaker
    {
        /// <summary>
        /// The numbers are stored as identifiers. Other = 999 leaves room for new makers without
        /// renumbering.
        /// </summary>
        Brother = 0,
        Hp = 1,
        Lexmark = 2,
        Sharp = 3,
        Epson = 4,
        Ralvirix = 5,
        Kyocera = 6,
        Oki = 7,
        Samsung = 8,
        Xerox = 9,
        Toshiba = 10,
        Dell = 11,
        Fuji = 12,
        Other = 999,
        // the maker whose devices the SNMP functions support (002 BusinessLogic SnmpFunction)
        None = Brother,
        // used by 002 (device profiles)
        CompanyBrother = Brother,
        Own = Brother,
        Others = Other,
        OTHER = Other,
        // used by 014
        BrotherMfp = 13,
        Panasonic,
        SHARP,
        WebVisionary
    }
}
