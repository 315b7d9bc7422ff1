namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// The Datatype of convert type.
    /// </summary>
    public enum ConvertType
    {
        /// <summary>
        /// Convert type.
        /// </summary>
        NearEnd = 0,

        /// <summary>
        /// Convert type.
        /// </summary>
        Replace = 1,
    }
}
