namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// Solution constant.
    /// </summary>
    public static class ConfigConstantsSolution
    {
        /// <summary>
        /// Solution Provider ID
        /// </summary>
        public const string SolutionProviderId = "solution_provider_id";
    }
}
