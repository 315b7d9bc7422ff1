/*
 * Defines a four-value Status enum, whose default is Unknown, and a four-member MFPBrand enum.
 */
using System.Xml.Serialization;

namespace Braravik.Client.DeploymentManager.Models
{
    public enum Status
    {
        Unknown,
        Installed,
        NotInstalled,
        Failed
    }

    public enum MFPBrand
    {
        Kyocera,
        TA,
        UTAX,
        Brothers
    }
}
