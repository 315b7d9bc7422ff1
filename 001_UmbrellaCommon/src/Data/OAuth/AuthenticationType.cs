namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// Unknown is zero, so an unset field reads as Unknown.
    /// </summary>
    public enum AuthenticationType
    {
        Unknown = 0,
        OutLook = 1,
        // used by 010 (the service)
        Imprivata = 2,
        // used by 014
        OAuth,
        // The names 007 (SettingCommand) passes.
        Google = 20,
    }
}
