namespace MassDeploymentTool.Models
{
    /// <summary>
    /// A device row's progress in the apply window.
    /// </summary>
    public enum UIState
    {
        Waiting,
        Processing,
        Finished,
    }
}
