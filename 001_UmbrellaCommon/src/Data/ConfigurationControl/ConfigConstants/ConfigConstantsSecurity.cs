namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Security constant.
    /// </summary>
    public static class ConfigConstantsSecurity
    {
        /// <summary>
        /// Lock
        /// </summary>
        public const string LockPassword = "lock.password";
    }
}
