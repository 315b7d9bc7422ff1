namespace Umbrella.PF.Control.DeviceListExport
{
    /// <summary>
    /// The status of device list export.
    /// </summary>
    public enum DeviceListExportStatus
    {
        /// <summary>
        /// The Export is successful.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The Export is failure.
        /// </summary>
        Failure,

        /// <summary>
        /// From Address of email Setting is empty.
        /// </summary>
        EmailFromIsEmpty,

        /// <summary>
        /// To Address of email Setting is empty.
        /// </summary>
        EmailToIsEmpty,

        /// <summary>
        /// Folder Directory Path of folder Setting is empty.
        /// </summary>
        FolderIsEmpty,

        /// <summary>
        /// Initial state.
        /// </summary>
        Initial,
        // used by 010 (the service)
        Canceled, Error = Failure, Completed = Success, True = Success,

    }
}
