/*
 * Result record for a device status scenario: one constructor records a status with no response,
 * the other wraps a successful key/value response and derives the device id from it.
 */
using System;
using System.Collections.Generic;

namespace Umbrella.Common.Data.Notification
{
    public class DeviceStatusScenarioResult
    {
        public DeviceStatusScenarioStatus Status;
        public Dictionary<string, string> Response;
        public string DeviceId;
        public DateTimeOffset LastUpdateDate;

        public DeviceStatusScenarioResult() { }

        public DeviceStatusScenarioResult(DeviceStatusScenarioStatus status)
        {
            Status = status;
            Response = null;
            DeviceId = string.Empty;
            LastUpdateDate = DateTimeOffset.Now;
        }

        public DeviceStatusScenarioResult(Dictionary<string, string> mibVal)
        {
            Status = DeviceStatusScenarioStatus.Success;
            Response = mibVal;
            // DeviceId is built only when both "sys_modelname" and "serial_number" are present,
            // otherwise it stays empty; mibVal must not be null because ContainsKey is called on
            // it.
            DeviceId = Response.ContainsKey("sys_modelname") && Response.ContainsKey("serial_number") ?
                Umbrella.Common.Util.DeviceDataUtil.MakeMachineId(Response["serial_number"], Response["sys_modelname"]) : string.Empty;
            LastUpdateDate = DateTimeOffset.Now;
        }
    }
}
