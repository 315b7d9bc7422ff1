/*
 * Gathers the parameters for every kind of cloud connection action into one type, identified by
 * CloudConnectionActionTypeId. None of the properties has an initializer, so any that an action
 * does not use stay null.
 */
using System.Collections.Generic;

namespace Umbrella.Common.Data.Azure
{
    public class CloudConnectionActionScenario
    {
        public string CloudConnectionActionTypeId { get; set; }

        // Device password
        public string DevicePassword { get; set; }

        // Register/DeRegister
        public string FileInput { get; set; }
        public string FileOutput { get; set; }

        // Configure
        public string ConfigureSettings { get; set; }

        /// <summary>
        /// ExecParam and ExecList offer the execution input as one string or as a list.
        /// </summary>
        public string ExecParam { get; set; }
        public List<string> ExecList { get; set; }

        // Reboot
        public string CheckOnly { get; set; }

        // ChangeLockPassword
        public string LockPassword { get; set; }

        // SearchSecureDevice
        public string Query { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }
    }
}
