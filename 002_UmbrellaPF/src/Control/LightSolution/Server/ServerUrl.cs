/*
 * Holds the relative endpoint paths that ServerConnect appends directly to the configured server
 * address. No separator is added between them, so the address itself must end where these paths
 * can follow.
 */
namespace Umbrella.PF.Control.LightSolution.Server
{
    public static class ServerUrl
    {
        public static readonly string AccessCheckUrl = "status";
        public static readonly string GetActivatedFunctionListUrl = "devices/status";
        public static readonly string ActivationCodeCheckUrl = "activate/check";
        public static readonly string CancelUrl = "activate/cancel";
        public static readonly string GetActivationDevicesUrl = "activate/decide";
        public static readonly string GetActivateCommandUrl = "devices/command";
        public static readonly string SendActivateFinishUrl = "devices/finish";
        public static readonly string SendActivateResultUrl = "activate/result";
    }
}
