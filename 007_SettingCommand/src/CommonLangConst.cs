namespace SettingCommand
{
    /// <summary>
    /// Messages the commands print, shared by their handlers.
    /// </summary>
    internal static class CommonLangConst
    {
        /// <summary>
        /// The "State: " prefix matches the per-device state lines the commands log, so progress
        /// output keeps one form.
        /// </summary>
        internal const string StartStateMessage = "State: Started";
        internal const string DoneStateMessage = "State: Done";
        internal const string RequireDevice = "You must specify a target device.";
        internal const string RequireDevicePassword = "You must specify the device password by --password.";
        internal const string RequireOutputDirectory = "You must specify an output directory by --outputdir.";
        /// <summary>
        /// Shown when the entry index given on the command line is not accepted.
        /// </summary>
        internal const string ExportDevCert_InvalidEntryIdxMessage = "Invalid entryidx option value.";
        internal const string ExportDevCert_NoEntries = "No certificate entries are registered on the device.";
    }
}
