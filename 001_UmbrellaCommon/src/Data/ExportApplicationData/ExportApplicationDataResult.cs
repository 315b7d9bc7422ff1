namespace Umbrella.Common.Data.ExportApplicationData
{
    /// <summary>
    /// Result codes for data export. 0 is success and every nonzero value is a failure reason.
    /// </summary>
    public enum ExportApplicationDataResult
    {
        /// <summary>
        /// The export ended sucessfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The path of the destination export zip file is invalid.
        /// </summary>
        InvalidZipFilePath = 1,

        /// <summary>
        /// The path of the data folder is invalid.
        /// </summary>
        ApplicationDataPathNotExist = 2,

        /// <summary>
        /// Zip file could not be made.
        /// </summary>
        FailedToCompress = 3,

        /// <summary>
        /// User authority error
        /// </summary>
        PermissionError = 4,
        // used by 010 (the service)
        InvalidData = ApplicationDataPathNotExist, InvalidPath = InvalidZipFilePath, Failed = FailedToCompress, Does_not_have_permission = PermissionError

    }
}
