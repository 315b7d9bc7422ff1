namespace Umbrella.Common.Data.Deploy
{
    /// <summary>
    /// A device setting file that a deployment package or task carries.
    /// </summary>
    public class SettingFileData
    {
    }
}
