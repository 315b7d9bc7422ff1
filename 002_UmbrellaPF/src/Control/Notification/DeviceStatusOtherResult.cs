namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// An error of a device status run that is no single device's. None (nothing to report) is the
    /// same value as Success: the service only lets a value other than None overwrite.
    /// </summary>
    public enum DeviceStatusOtherResult
    {
        Success = 0,
        None = Success,
        InternalError,
    }
}
