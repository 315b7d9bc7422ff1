namespace Umbrella.PF.Control.LightSolution
{
    /// <summary>
    /// Light-solution device search values.
    /// </summary>
    public static class SearchLsDevice
    {
        /// <summary>
        /// The serial number a device reports before its own is written; such a device cannot
        /// take a light solution.
        /// </summary>
        public const string DefaultSerialNumber = "000000000000000";
    }
}
