namespace Umbrella.BackgroundService
{
    /// <summary>Sub ids (ActionTypeSubId) the service gives its scenarios, by action type.</summary>
    public static class SubType
    {
        /// <summary>
        /// An auto configuration run: Default is the scheduled run of an active profile (the
        /// stored scheduled rows carry 1), ManualTask the run a user asks for, active or not.
        /// </summary>
        public enum AutoConfiguration
        {
            Default = 1,
            ManualTask = 2
        }
    }

    /// <summary>
    /// How a client PC treats a task the cloud sent it (InstantTask.ClientTaskDisplay):
    /// an Invocation is only called, not shown, so its scenario row goes when it is done.
    /// </summary>
    public enum AzureTaskType
    {
        Display = 0,
        Invocation = 1
    }
}

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService
    {
        /// <summary>Ends a run that cannot go on: the reason is logged under the run's category.</summary>
        private void Stop(Common.Data.Log.LogCategory category, string message) => Common.Log.Logger.Error(category, message);
    }

    internal static class EnumExtensions
    {
        /// <summary>The number of an enum value, as a scenario's ActionTypeSubId holds it.</summary>
        public static int ToInt(this System.Enum value) => System.Convert.ToInt32(value);
    }
}
