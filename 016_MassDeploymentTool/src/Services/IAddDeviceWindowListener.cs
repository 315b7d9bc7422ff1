using System.Collections.Generic;
using Umbrella.Common.Data.Device;

namespace MassDeploymentTool.Services
{
    /// <summary>
    /// Told by the add-device window how it ends.
    /// </summary>
    public interface IAddDeviceWindowListener
    {
        void DeviceSelected(IEnumerable<DeviceData> deviceDatas);

        void DeviceSelectionCanceled();
    }
}
