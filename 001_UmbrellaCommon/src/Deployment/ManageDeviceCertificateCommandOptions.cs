/*
 * Declares the managedevcertificate verb with exactly the options of the CA certificate command.
 */
using CommandLine;

namespace Umbrella.Common.Deployment
{
    [Verb("managedevcertificate", HelpText = "Manage device certificates of the specified devices.")]
    public class ManageDeviceCertificateCommandOptions : ManageCertificateCommandOptions
    {
    }
}
