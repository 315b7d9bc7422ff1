/*
 * Deployment profile for applying settings to a device; it adds nothing to the base Profile and
 * passes the device, setting file and optional password straight through.
 */
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    public class DeviceSettingProfile
        : Profile
    {
        /// <summary>
        /// ctor
        /// </summary>
        public DeviceSettingProfile(DeviceData device, SettingFileData settingFileData, string edpkPassword = null)
            :base(device, settingFileData, edpkPassword)
        {}
    }
}
