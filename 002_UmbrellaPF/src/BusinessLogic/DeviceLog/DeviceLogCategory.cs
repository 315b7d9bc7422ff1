/*
 * Turns a device log profile into the set of short category codes used for log collection.
 */
using Umbrella.Common.Data.ConfigurationControl;
using System.Collections.Generic;
using Umbrella.PF.Control.DeviceLog;


namespace Umbrella.PF.BusinessLogic.DeviceLog
{
    /// <summary>
    /// Category of Log
    /// </summary>
    internal class DeviceLogCategory
    {
        /// <summary>
        /// A HashSet is used, so adding a code that is already present leaves the set unchanged.
        /// </summary>
        public HashSet<string> LogCategories = new HashSet<string>();
        internal DeviceLogCategory(ConfigurationSectionDeviceLogProfile profile)
        {
            // required category
            LogCategories.Add("CM");
            // CM and PC are added whatever the profile says.
            LogCategories.Add("PC");

            // Required if included in log list
            if (profile.LogitemStatus) { LogCategories.Add("ST"); }
            // Each enabled profile flag adds exactly one code; for example, a profile with only
            // the status and coverage flags set yields CM, PC, ST and CCV.
            if (profile.LogitemConsumableMeter) { LogCategories.Add("CRD"); }
            if (profile.LogitemConsumableReplace){LogCategories.Add("CRC"); }
            if (profile.LogitemJamCount) { LogCategories.Add("JC"); } 
            if (profile.LogitemErrorHistories) { LogCategories.Add("EH"); } 
            if (profile.LogItemInkTonerRemainingLife) { LogCategories.Add("ITRL"); }
            if (profile.LogItemCoverage) { LogCategories.Add("CCV"); }
        }
    }
}
