namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Marks the command options of a verb that runs only after the EULA has been agreed to.
    /// </summary>
    public interface INeedEulaAgreed
    {
    }
}
