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

        // Other names the view models use for the same two methods.
        [EnumKeyValInfo("smtp_method")]
        BASIC_AUTH = Smtp,

        [EnumKeyValInfo("oauth_method")]
        OAuth2 = OAuth,

        [EnumKeyValInfo("smtp_method")]
        SMTP = Smtp,

        [EnumKeyValInfo("smtp_method")]
        SMTPAuth = Smtp,
    }
}
