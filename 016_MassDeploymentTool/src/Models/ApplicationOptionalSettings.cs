/*
 * Holds optional switches loaded from configuration: whether deployment skips verification, and
 * which device fields may be sent as empty strings.
 */
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    public class ApplicationOptionalSettings
    {
        public DeploySettings DeploySettings { get; set; }
        public SendingEmptyStringToDeviceSettings SendingEmptyStringToDeviceSettings { get; set; }
    }

    public class DeploySettings
    {
        public bool SkipVerify { get; set; }
    }
}
