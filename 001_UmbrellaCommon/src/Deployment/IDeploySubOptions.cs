namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Sub-options that override settings taken from the setting file during a deployment.
    /// </summary>
    public interface IDeploySubOptions
    {
        /// <summary>
        /// By forceHttps = true, BraleNix forces the target device to communicate with HTTPS even if http is set to Enabled in the setting file.
        /// </summary>
        bool ForceHttps { get; set; }

        /// <summary>
        /// BraleNix does not reboot the target device even when the setting file includes rebooting commands.
        /// </summary>
        bool NoReboot { get; set; }

        /// <summary>
        /// Selects IPv6 instead of IPv4 when communicating with devices.
        /// </summary>
        bool UseIpv6 { get; set; }
    }
}
