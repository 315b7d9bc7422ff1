/*
 * Declares BrPhoenixControlImpl with no members, so it adds no state or behaviour.
 */
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Connection.Network.DataControlHttp;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl
{
    public class BrPhoenixControlImpl
    {
    }
}
