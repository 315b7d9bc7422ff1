namespace Umbrella.Common.Data.ConfigurationControl
{
    public enum EmailServerAuthenticationMethod
    {
        /// <summary>
        /// The attribute strings are the persisted names, so renaming the members does not change
        /// stored values.
        /// </summary>
        [EnumKeyValInfo("smtp_method")]
        Smtp,

        [EnumKeyValInfo("oauth_method")]
        OAuth,
        // used by 010 (the service)
        // used by 014
        BASIC_AUTH,
        OAuth2,
        SMTP,
        SMTPAuth,
    }
}
