using System;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
    /// <summary>
    /// Finalize apply task with device wait
    /// </summary>
    public class FinalizeApplyTaskWithDeviceWait4OdmScanner : FinalizeApplyTask4OdmScanner
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Device profile</param>
        /// <param name="data">Setting data set by user</param>
        /// <param name="port">Communication port to use</param>
        /// <param name="options">Application option</param>
        /// <param name="stateCallback">State change notification callback</param>
        /// <param name="needUserDataProcess">Process to confirm that UserData has been reflected in the device for ODM device. False when dealing with StandardUtility's model.</param>
        public FinalizeApplyTaskWithDeviceWait4OdmScanner(DeviceProfile device, SettingData data, SettingCommunicationPort port, ApplyOptions options, Action<ApplyProgress> stateCallback, bool needUserDataProcess = false) 
            : base(device, data, port, options, stateCallback, false)
        {
        }

        /// <summary>
        /// Need to wait for device
        /// </summary>
        /// <returns>True: need to wait for device to be ready, False: otherwise</returns>
        protected override bool NeedToWaitForDeviceReady()
        {
            // Always waits for the device. The constructor passes false for needUserDataProcess
            // whatever the caller gives.
            return true;
        }
    }
}
