/*
 * Checks Azure interval settings against a range of 1 to 3600, swapping in a default when a value
 * falls outside it. The normalized values are then copied onto the existing profile only when at
 * least one of them differs, and the method returns true when that happens.
 */
using System.ComponentModel.DataAnnotations;
using Umbrella.Common.Data;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;

namespace Umbrella.Common.Util.Azure
{
    public class AzureSettingsUtil
    {
        /// <summary>
        /// Zero, negative values and values above 3600 each return defaultValue and log a warning.
        /// </summary>
        private static int CheckAndGetValue(int value, int defaultValue)
        {
            if ((value > 0) && (value <= 3600))
            {
                return value;
            }
            else
            {
                Log.Logger.Warn(LogCategory.Azure, "CheckAndGetValue(): Azure setting value out of range. Use default value.");
                return defaultValue;
            }
        }

        /// <summary>
        /// The polling interval is converted from seconds to minutes only when it divides evenly by
        /// 60. For example, 120 gives 2 and 90 becomes 1 with no warning. A value of 0 passes the
        /// modulo test and divides to 0, so CheckAndGetValue returns 1 and logs a warning.
        /// </summary>
        public static bool UpdateSettingIfModified(ConfigurationSectionAzureProfile oldSetting, AzureSettings newSetting)
        {
            // Apply default value if invalid

            // Controller/ClientMonitorService
            int pollingInterval = (newSetting.ConnectionPollingInterval % 60 == 0) ? CheckAndGetValue(newSetting.ConnectionPollingInterval / 60, 1) : 1;   // [1, 60] minute

            // ClientMonitorService only
            int clientNetworkInterval = CheckAndGetValue(newSetting.ClientNetworkInterval, 5);                  // [1, 3600] seconds
            int clientUsbInterval = CheckAndGetValue(newSetting.ClientUsbInterval, 60);                         // [1, 3600] seconds

            int loggingInterval = CheckAndGetValue(newSetting.ConnectionLogInterval, 300);                      // [1, 3600] seconds

            // Check each item to see if it's really changed
            if ((oldSetting.ConnectionPollingInterval != pollingInterval) ||
                (oldSetting.ClientNetworkInterval != clientNetworkInterval) ||
                (oldSetting.ClientUsbInterval != clientUsbInterval) ||
                (oldSetting.ConnectionLogInterval != loggingInterval))
            {
                // Changes happen, replace current configuration manager settings with new settings
                oldSetting.ConnectionPollingInterval = pollingInterval;
                // All four fields are written together, so fields that did not change receive
                // their same normalized value.
                oldSetting.ClientNetworkInterval = clientNetworkInterval;
                oldSetting.ClientUsbInterval = clientUsbInterval;
                oldSetting.ConnectionLogInterval = loggingInterval;
                Log.Logger.Debug(LogCategory.Azure, "UpdateSettingIfModified(): Azure setting change detected.");

                // At this point oldSetting has already been changed in place.
                return true;
            }

            return false;
        }
    }
}
