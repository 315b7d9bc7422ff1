namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// How the deploy engine talks to a device's web API: SecureConnection opens a session per
    /// task, PhoenixSessionManagerMode keeps the sessions of a run in PhoenixSessionManager until
    /// its maintainer is disposed, NOT_OPEN_SESSION uses no session manager run at all.
    /// </summary>
    public enum SettingCommunicationMode
    {
        SecureConnection,
        PhoenixSessionManagerMode,
        NOT_OPEN_SESSION,
        // a trial run: nothing is restarted (FinalizeApplyCommonTask)
        PreTest,
        // the device is only identified: no wait for it to be ready (FinalizeApplyTask)
        Identify,
    }
}
