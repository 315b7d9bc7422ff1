namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// How a setting file is turned into device data: the schema, PJL and enum tables to use
    /// (full paths, null for the defaults), a forced format, and whether PJL conversion errors
    /// are ignored.
    /// </summary>
    public class ConvertOptions
    {
        public string Schema { get; set; }

        public string PjlTable { get; set; }

        public string EnumTable { get; set; }

        public bool ForceNative { get; set; }

        public bool ForcePjl { get; set; }

        public bool IgnorePjlError { get; set; }
    }
}
