/*
 * Carries the outcome of a device log scenario: the status-only constructor leaves Response null,
 * while the constructor taking MIB values sets Success and stores that dictionary.
 */
using System.Collections.Generic;

namespace Umbrella.PF.Control.DeviceLog
{
    public class DeviceLogScenarioResult 
    {
        public DeviceLogScenarioStatus Status;
        public Dictionary<string, string> Response;


        public DeviceLogScenarioResult(DeviceLogScenarioStatus status)
        {
            Status = status;
            Response = null;
        }
        public DeviceLogScenarioResult(Dictionary<string, string> mibVal)
        {
            Status = DeviceLogScenarioStatus.Success;
            Response = mibVal;
        }
    }
}
