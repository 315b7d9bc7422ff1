namespace Umbrella.Common.Data.Update.Device
{
    /// <summary>
    /// Currently used firmware
    /// </summary>
    public class Firmware
    {
        /// <summary>
        /// Firmware update ID
        /// </summary>
        public string FirmId { get; }

        /// <summary>
        /// Version number
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Firmware update information
        /// </summary>
        public UpdateInformation UpdateInformation { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="firmId">FirmId</param>
        /// <param name="firmVersion">Version number</param>
        public Firmware(string firmId, string firmVersion)
        {
            // Both values are fixed at construction; only UpdateInformation is filled in later,
            // after an update check.
            FirmId = firmId;
            // UpdateInformation stays null until a check result is assigned, so readers must allow
            // for null.
            Version = firmVersion;
        }
    }
}
