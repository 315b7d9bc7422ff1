namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The outcome of one mode's run on one device, as the device list shows it.
    /// </summary>
    public enum ResultType
    {
        Done,
        DoneWithWarnings,
        DoneWithAttention,
        PartiallyComplete,
        AlreadyActivated,
        SolutionNotSupported,
        SolutionNotSupportedOrAlreadyActivated,
        Canceled,
        Error,
    }
}
