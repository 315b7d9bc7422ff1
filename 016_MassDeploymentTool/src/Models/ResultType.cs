namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The outcome of one mode's run on one device, as the device list shows it.
    /// </summary>
    public enum ResultType
    {
        Done,
        // the name the apply window checks for done
        Success = Done,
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
