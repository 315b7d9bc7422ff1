namespace Umbrella.PF.Control.DeviceLog
{
    /// <summary>
    /// An error of a device log run that is no single device's. Undefined (nothing to report) is
    /// the same value as Success: the service only lets a value other than Undefined overwrite.
    /// </summary>
    public enum DeviceLogOtherError
    {
        Success = 0,
        Undefined = Success,
        // used by the export of the device log job (DeviceLogMain)
        ProfileNotFound,
        FileSaveError,
    }
}
