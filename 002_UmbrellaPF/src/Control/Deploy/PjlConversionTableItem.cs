namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// One row of the PJL conversion table (PjlTableCsvMapper): the JSON path of a setting, the
    /// PJL/PML target it is sent to, the value's type, and how it is checked after an apply.
    /// </summary>
    public class PjlConversionTableItem
    {
        public const string TYPE_STRING = "String";
        public const string TYPE_CHARSTRING = "CharString";
        public const string TYPE_INTEGER = "Integer";
        public const string TYPE_INTSTRING = "IntString";
        public const string TYPE_BINARY = "Binary";
        public const string TYPE_BINARYHEX = "BinaryHex";
        public const string TYPE_BINARYTIME = "BinaryTime";
        public const string TYPE_BINARYDATETIME = "BinaryDateTime";
        public const string TYPE_BOOL = "Bool";
        public const string TYPE_BOOLCUSTOM1 = "BoolCustom1";
        public const string TYPE_BOOLCUSTOM2 = "BoolCustom2";
        public const string TYPE_PJL = "PJL";

        public string JsonPath { get; set; }

        public string Target { get; set; }

        public string Type { get; set; } = TYPE_STRING;

        public bool NoVerify { get; set; }

        public bool NeedReboot { get; set; }

        public string TargetNonRtc { get; set; }

        public string CheckTypeStr { get; set; }
    }
}
