using Umbrella.Common.Data.Snmp;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// The SNMP settings the deploy engine talks to devices with; the programs set them from their
    /// configuration (UpdateSnmpConfig) before a run.
    /// </summary>
    public static class SnmpApplicationSettings
    {
        public static SnmpConfig SnmpConfig { get; private set; } = new SnmpConfig();

        public static void UpdateSnmpConfig(SnmpConfig config)
        {
            SnmpConfig = config ?? new SnmpConfig();
        }
    }
}
