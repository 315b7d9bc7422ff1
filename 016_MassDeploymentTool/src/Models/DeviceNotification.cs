namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The status a device row shows for the selected mode.
    /// </summary>
    public enum DeviceNotification
    {
        Nothing,
        NotFound,
        NotSupported,
        Completed,
        Attention,
        PartiallyComplete,
        AlreadyActivated,
        SolutionNotSupported,
        SolutionNotSupportedOrAlreadyActivated,
        Canceled,
        Error,
    }
}
