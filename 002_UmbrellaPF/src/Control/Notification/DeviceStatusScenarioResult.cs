/*
 * Carries the outcome of one device status run: either a bare status with null values and an empty
 * id, or Success with the value dictionary and a device id derived from it.
 */
using System;
using System.Collections.Generic;
using Umbrella.Common.Util;


namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// 試行結果
    /// </summary>
    public class DeviceStatusScenarioResult
    {
        /// <summary>
        /// 試行結果・ステータス
        /// </summary>
        public DeviceStatusScenarioStatus Status;

        /// <summary>
        /// 試行結果・値
        /// </summary>
        public Dictionary<string, string> Response;

        public string DeviceId;

        public DeviceStatusScenarioResult(DeviceStatusScenarioStatus status)
        {
            this.Status = status;
            this.Response = null;
            this.DeviceId = String.Empty;
        }

        public DeviceStatusScenarioResult(Dictionary<string, string> mibVal)
        {
            this.Status = DeviceStatusScenarioStatus.Success;
            this.Response = mibVal;
            // The id is built from serial_number and sys_modelname only when both keys exist;
            // otherwise it stays empty. mibVal must not be null, because ContainsKey is called on
            // it.
            this.DeviceId = Response.ContainsKey("sys_modelname") && Response.ContainsKey("serial_number") ?
                DeviceDataUtil.MakeMachineId(Response["serial_number"], Response["sys_modelname"]) : string.Empty;
        }
    }
}
