namespace Umbrella.Common.Data.OAuth
{
    /// <summary>
    /// Zero is Success, so a default value reads as success.
    /// </summary>
    public enum RequestTokensResult
    {
        Success = 0,
        Failure = 1,
        Expired = 2,
        // used by 010 (the service)
        RefreshExpired = Expired,
        // The name 007 (SettingCommand) reads.
        RefreshTokenExpiredOrInvalid = Expired
    }
}
