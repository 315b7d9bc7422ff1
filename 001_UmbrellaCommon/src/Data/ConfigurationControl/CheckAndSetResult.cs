namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Result codes of ConfigurationPropertySetHelper.CheckAndSet, which returns 0 when the value
    /// was accepted.
    /// </summary>
    public static class CheckAndSetResult
    {
        public const int Success = 0;
    }
}
