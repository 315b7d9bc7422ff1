namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// Unknown is zero, so an unset field reads as Unknown.
    /// </summary>
    public enum AuthenticationType
    {
        Unknown = 0,
        OutLook = 1,
        // The names 007 (SettingCommand) passes.
        Outlook = OutLook,
        Google = 2,
    }
}
