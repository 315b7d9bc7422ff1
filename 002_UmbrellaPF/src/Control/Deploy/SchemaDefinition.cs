namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Revisions of the setting file schema (Schema/setting_schema_rev{n}.json).
    /// </summary>
    public static class SchemaDefinition
    {
        public enum RevisionNumber
        {
            Unchecked = 0,
            MFP_Rev1 = 1,
            MFP_Rev2 = 2,
            MFP_Rev3 = 3,
            MFP_Rev4 = 4,
        }
    }
}
