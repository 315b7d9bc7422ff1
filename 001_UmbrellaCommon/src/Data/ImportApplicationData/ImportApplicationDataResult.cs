namespace Umbrella.Common.Data.ImportApplicationData
{
    /// <summary>
    /// Result codes for data import. The codes name the steps in order: check the paths, remove the
    /// old backup, back up the current data folder, extract, then delete the backup or recover the
    /// data folder.
    /// </summary>
    public enum ImportApplicationDataResult
    {
        /// <summary>
        /// The import ended successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The path of the source import zip file is invalid.
        /// </summary>
        ZipFileNotExist = 1,

        /// <summary>
        /// The path of the destination data folder is invalid.
        /// </summary>
        InvalidApplicationDataPath = 2,

        /// <summary>
        /// Failed to remove old backup data folder at first
        /// </summary>
        FailedToRemoveOldBackupDataFolder = 3,

        /// <summary>
        /// Another file exists with the same name of backup data folder.
        /// </summary>
        SameNameToBackupDataFolderFileExist = 4,

        /// <summary>
        /// Failed to backup current data folder
        /// </summary>
        FailedToBackupDataFolder = 5,

        /// <summary>
        /// Failed to extract zip to data folder
        /// </summary>
        FailedToExtract = 6,

        /// <summary>
        /// User authority error
        /// </summary>
        PermissionError = 7,

        /// <summary>
        /// Cannot delete backup data folder.
        /// </summary>
        CannotDeleteBackup = 8,

        /// <summary>
        /// Failed to recover data folder.
        /// </summary>
        RecoveryFailed = 9,
        // used by 010 (the service)
        IOException = 10, InvalidData, InvalidData_restore,
        InvalidPath = InvalidApplicationDataPath, Can_not_remove_backup_folder = FailedToRemoveOldBackupDataFolder,
        DuplicateBackUpFile = SameNameToBackupDataFolderFileExist, CanNotBackUp = FailedToBackupDataFolder,
        Does_not_have_permission = PermissionError, Failed_to_recover = RecoveryFailed



    }
}
